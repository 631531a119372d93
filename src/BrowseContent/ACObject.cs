using System;
using System.Collections.Generic;

namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// One catalogue parameter of a product or property cloud, as the add-in writes it to Revit.
    /// </summary>
    public class ACParameter
    {
        public string BIMParameterName { get; set; }
        public string BIMParameterValue { get; set; }
        public string Value { get; set; }
        public string Modifier { get; set; }
        public bool Obsolete { get; set; }
        public string RevitGroup { get; set; }
        public string RevitName { get; set; }
        public string VariableDescription { get; set; }
        public string VariableModifier { get; set; }
        public string VariableName { get; set; }
        public string VariableGuid { get; set; }
        public string VariableStyle { get; set; }
        public string VariableType { get; set; }

        /// <summary>
        /// The shared parameter guid; Guid.Empty when VariableGuid is empty.
        /// </summary>
        public Guid GetGuid()
        {
            return string.IsNullOrEmpty(VariableGuid) ? Guid.Empty : new Guid(VariableGuid);
        }
    }

    public class ACParameters : List<ACParameter>
    {
    }

    /// <summary>
    /// A product of the catalogue with its parameters.
    /// </summary>
    public class ACObject
    {
        public string ProductId { get; set; }
        public string ModifyType { get; set; }
        public ACParameters Parameters { get; set; }
    }

    public class ACObjects : List<ACObject>
    {
    }

    /// <summary>
    /// A product URL and the product guid the catalogue gives for it.
    /// </summary>
    public class ACUrl2GuidObject
    {
        public string ProdatUrl { get; set; }
        public string ProductGuid { get; set; }
    }

    public class ACUrl2GuidObjects : List<ACUrl2GuidObject>
    {
    }
}
