// Stand-in for Autodesk Revit API (RevitAPI.dll): the enumerations and the command attributes the add-in uses.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>Built-in categories; the number is the category's element id.</summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Windows = -2000014,
        OST_Doors = -2000023,
        OST_Floors = -2000032,
        OST_Roofs = -2000035,
        OST_Ceilings = -2000038,
        OST_Furniture = -2000080,
        OST_Stairs = -2000120,
        OST_StairsRailing = -2000126,
        OST_RailingSystem = -2000127,
        OST_GenericModel = -2000151,
        OST_DecalType = -2000301,
        OST_Materials = -2000700,
        OST_Casework = -2001000,
        OST_ElectricalEquipment = -2001040,
        OST_ElectricalFixtures = -2001060,
        OST_FurnitureSystems = -2001100,
        OST_LightingFixtures = -2001120,
        OST_MechanicalEquipment = -2001140,
        OST_PlumbingFixtures = -2001160,
        OST_SpecialityEquipment = -2001350
    }

    /// <summary>Built-in parameters; each is stored as a parameter named after its member.</summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_COST,
        ALL_MODEL_DESCRIPTION,
        ALL_MODEL_URL,
        ELEM_FAMILY_AND_TYPE_PARAM,
        ELEM_FAMILY_PARAM,
        ELEM_TYPE_PARAM,
        FAMILY_CONTENT_URL
    }

    /// <summary>Groups that parameters are shown under.</summary>
    public enum BuiltInParameterGroup
    {
        INVALID = -1,
        PG_DATA,
        PG_GEOMETRY,
        PG_IDENTITY_DATA,
        PG_MATERIALS,
        PG_TEXT
    }

    /// <summary>Data types of parameters (Text/URL are stored as String, Integer/YesNo as Integer, the rest as Double).</summary>
    public enum ParameterType
    {
        Invalid,
        Text,
        Integer,
        Number,
        Length,
        URL,
        YesNo
    }

    /// <summary>How a parameter keeps its value.</summary>
    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId
    }

    /// <summary>Which copy of a shared family a load keeps.</summary>
    public enum FamilySource
    {
        Project,
        Family
    }

    /// <summary>State of a transaction.</summary>
    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed
    }
}

namespace Autodesk.Revit.Attributes
{
    /// <summary>Transaction mode of an external command.</summary>
    public enum TransactionMode
    {
        Manual,
        ReadOnly
    }

    /// <summary>Regeneration option of an external command.</summary>
    public enum RegenerationOption
    {
        Manual
    }

    /// <summary>Journaling mode of an external command.</summary>
    public enum JournalingMode
    {
        UsingCommandData,
        NoCommandData
    }

    /// <summary>Declares how Revit runs a command's transactions.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }

    /// <summary>Declares the command's regeneration option.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
        }
    }

    /// <summary>Declares the command's journaling mode.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode)
        {
        }
    }
}
