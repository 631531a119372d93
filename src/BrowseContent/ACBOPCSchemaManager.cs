using System;
using Autodesk.Revit.DB;
using TaltaTor.Library;

namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// Keeps the property clouds of an element in its extensible storage, as ACBOPCClouds XML.
    /// </summary>
    public class ACBOPCSchemaManager
    {
        private const string _kFieldName = "BOPCInfoList";

        private static readonly Guid _kSchemaGuid = new Guid("28362243-ed5b-44da-9ebf-55fe47438252");

        /// <summary>
        /// The clouds stored on the element, or null when it holds none.
        /// </summary>
        public ACBOPCClouds getBOPCClouds(Element p_element)
        {
            string xml = ExtensibleStorageUtils.GetDataFromElement(p_element, _kFieldName, _kSchemaGuid);
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            return ACBOPCClouds.DeserializeFromXml(xml);
        }

        /// <summary>
        /// Replaces the clouds stored on the element; needs an open transaction.
        /// </summary>
        public void setBOPCInfoList(Element p_element, ACBOPCClouds p_clouds)
        {
            ExtensibleStorageUtils.SetDataToElement(p_element, _kFieldName, ACBOPCClouds.SerializeToXml(p_clouds), _kSchemaGuid, "Property clouds added to the object");
        }
    }
}
