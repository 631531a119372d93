// Stand-in for Autodesk Revit API (RevitAPI.dll): element ids, elements, categories and parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    /// <summary>Identifies an element in a document; prints as its number.</summary>
    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id) => IntegerValue = id;

        public int IntegerValue { get; }

        public bool Equals(ElementId other) => !ReferenceEquals(other, null) && other.IntegerValue == IntegerValue;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => IntegerValue;

        public override string ToString() => IntegerValue.ToString();

        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    /// <summary>An element of a project: its data lives in the document, so a rolled-back change shows here too.</summary>
    public class Element
    {
        internal Document Doc;
        internal int IdValue;

        internal Element()
        {
        }

        internal ElementData Data => Doc.Find(IdValue);

        internal FamilyData FamilyData => Doc.FamilyOf(Data);

        internal Dictionary<string, object> Values => (Data as TypeData)?.Values ?? (Data as InstanceData)?.Values;

        public Document Document => Doc;

        public ElementId Id => new ElementId(IdValue);

        /// <summary>The family's or type's name; an instance is named after its type.</summary>
        public string Name => Data is InstanceData ? Doc.GetElement(GetTypeId()).Name : (Data as TypeData)?.Name ?? ((FamilyData)Data).Name;

        public Category Category => Data is FamilyData ? null : Doc.Settings.Categories[FamilyData.Category];

        public ParameterSet Parameters => new ParameterSet(Definitions().Select(d => new Parameter(this, d)));

        public Parameter LookupParameter(string name) => GetParameters(name).FirstOrDefault();

        public IList<Parameter> GetParameters(string name) => Definitions().Where(d => d.Name == name).Select(d => new Parameter(this, d)).ToList();

        /// <summary>The parameter stored under the built-in's name; an instance also shows its family and type.</summary>
        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            if (Data is InstanceData && parameterId.ToString().StartsWith("ELEM_"))
            {
                Element type = Doc.GetElement(GetTypeId());
                string text = parameterId == BuiltInParameter.ELEM_FAMILY_PARAM ? FamilyData.Name
                    : parameterId == BuiltInParameter.ELEM_TYPE_PARAM ? type.Name : FamilyData.Name + ": " + type.Name;
                return new Parameter(this, new ParamDef { Name = parameterId.ToString() }, type.Id, text);
            }
            return LookupParameter(parameterId.ToString());
        }

        public ElementId GetTypeId() => Data is InstanceData instance ? new ElementId(instance.Type) : ElementId.InvalidElementId;

        /// <summary>The element's entity of the schema, or an invalid entity (Schema null) when it has none.</summary>
        public Entity GetEntity(Schema schema)
        {
            EntityData entity = Data.Entities?.FirstOrDefault(e => e.Schema == schema.GUID);
            return entity == null ? new Entity() : new Entity(schema, entity.Fields);
        }

        /// <summary>Stores the entity on the element, replacing one of the same schema.</summary>
        public void SetEntity(Entity entity)
        {
            ElementData data = Data;
            data.Entities = data.Entities ?? new List<EntityData>();
            data.Entities.RemoveAll(e => e.Schema == entity.Schema.GUID);
            data.Entities.Add(new EntityData { Schema = entity.Schema.GUID, Name = entity.Schema.SchemaName, Fields = new Dictionary<string, object>(entity.Values) });
        }

        public bool IsHidden(View view) => false;

        /// <summary>Family type or instance parameters, then the project parameters bound to the category.</summary>
        private IEnumerable<ParamDef> Definitions()
        {
            ElementData data = Data;
            if (data is FamilyData)
            {
                return Enumerable.Empty<ParamDef>();
            }
            bool instance = data is InstanceData;
            FamilyData family = FamilyData;
            return family.Parameters.Where(p => p.Instance == instance)
                .Concat(Doc.Project.Bindings.Where(b => b.Instance == instance && b.Categories.Contains(family.Category)));
        }
    }

    /// <summary>A type of a system family (a wall type, a floor type, ...).</summary>
    public class ElementType : Element
    {
        internal ElementType()
        {
        }
    }

    /// <summary>A type of a loadable family.</summary>
    public class FamilySymbol : ElementType
    {
        internal FamilySymbol()
        {
        }

        public Family Family => (Family)Doc.GetElement(new ElementId(FamilyData.Id));
    }

    /// <summary>A loadable family in a project.</summary>
    public class Family : Element
    {
        internal Family()
        {
        }

        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(((FamilyData)Data).Types.Select(t => new ElementId(t.Id)));
    }

    /// <summary>A placed instance of a family type.</summary>
    public class FamilyInstance : Element
    {
        internal FamilyInstance()
        {
        }

        public FamilySymbol Symbol => (FamilySymbol)Doc.GetElement(GetTypeId());
    }

    /// <summary>A view; the stand-in's documents hold none, so a view's collector sees the whole model.</summary>
    public class View : Element
    {
        internal View()
        {
        }
    }

    /// <summary>A category; its id is the built-in category's number, which GetHashCode also returns.</summary>
    public class Category
    {
        internal Category(BuiltInCategory category) => BuiltIn = category;

        internal BuiltInCategory BuiltIn { get; }

        public ElementId Id => new ElementId((int)BuiltIn);

        public string Name => Regex.Replace(BuiltIn.ToString().Replace("OST_", string.Empty), "(?<=[a-z])(?=[A-Z])", " ");

        public override bool Equals(object obj) => (obj as Category)?.BuiltIn == BuiltIn;

        public override int GetHashCode() => (int)BuiltIn;
    }

    /// <summary>A set of categories.</summary>
    public class CategorySet : IEnumerable
    {
        private readonly List<Category> m_categories = new List<Category>();

        internal CategorySet()
        {
        }

        public bool Insert(Category item)
        {
            if (Contains(item))
            {
                return false;
            }
            m_categories.Add(item);
            return true;
        }

        public bool Contains(Category item) => m_categories.Contains(item);

        public IEnumerator GetEnumerator() => m_categories.GetEnumerator();
    }

    /// <summary>The name and data type of a parameter.</summary>
    public abstract class Definition
    {
        public abstract string Name { get; }

        public abstract ParameterType ParameterType { get; }

        public abstract BuiltInParameterGroup ParameterGroup { get; }
    }

    /// <summary>The definition of a parameter in a document.</summary>
    public class InternalDefinition : Definition
    {
        private readonly ParamDef m_def;

        internal InternalDefinition(ParamDef def) => m_def = def;

        public override string Name => m_def.Name;

        public override ParameterType ParameterType => m_def.Type;

        public override BuiltInParameterGroup ParameterGroup => m_def.Group;
    }

    /// <summary>A parameter of an element; it reads and writes the element's value in the document.</summary>
    public class Parameter
    {
        private readonly Element m_element;
        private readonly ParamDef m_def;
        private readonly ElementId m_idValue;
        private readonly string m_text;

        internal Parameter(Element element, ParamDef def)
        {
            m_element = element;
            m_def = def;
        }

        internal Parameter(Element element, ParamDef def, ElementId idValue, string text)
            : this(element, def)
        {
            m_idValue = idValue;
            m_text = text;
        }

        private object Value
        {
            get
            {
                object value;
                return m_element.Values.TryGetValue(m_def.Name, out value) ? value : null;
            }
        }

        public Definition Definition => new InternalDefinition(m_def);

        public StorageType StorageType => m_idValue != null ? StorageType.ElementId : Units.StorageOf(m_def.Type);

        public bool IsReadOnly => m_idValue != null;

        public string AsString() => StorageType == StorageType.String ? Value?.ToString() : null;

        public int AsInteger() => StorageType == StorageType.Integer && Value != null ? Convert.ToInt32(Value) : 0;

        public double AsDouble() => StorageType == StorageType.Double && Value != null ? Convert.ToDouble(Value) : 0;

        public string AsValueString() => m_idValue != null ? m_text : Units.Format(m_def.Type, Value);

        public bool Set(string value) => Store(value);

        public bool Set(int value) => Store(value);

        public bool Set(double value) => Store(value);

        public bool Set(ElementId value) => Store(value);

        /// <summary>Reads text as Revit shows it; lengths without a unit are in feet.</summary>
        public bool SetValueString(string text)
        {
            object value;
            return Units.TryParse(text, m_def.Type, "ft", out value) && Store(value);
        }

        private bool Store(object value)
        {
            object stored;
            if (IsReadOnly || !Units.TryStore(m_def.Type, value, out stored))
            {
                return false;
            }
            m_element.Values[m_def.Name] = stored;
            return true;
        }
    }

    /// <summary>The parameters of an element.</summary>
    public class ParameterSet : ReadOnlyCollection<Parameter>
    {
        internal ParameterSet(IEnumerable<Parameter> parameters)
            : base(parameters.ToList())
        {
        }

        public ParameterSetIterator ForwardIterator() => new ParameterSetIterator(GetEnumerator());
    }

    /// <summary>Walks a parameter set.</summary>
    public class ParameterSetIterator
    {
        private IEnumerator<Parameter> m_parameters;

        internal ParameterSetIterator(IEnumerator<Parameter> parameters) => m_parameters = parameters;

        public object Current => m_parameters.Current;

        public bool MoveNext() => m_parameters.MoveNext();
    }

    /// <summary>A set of elements, as handed to a command.</summary>
    public class ElementSet : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            yield break;
        }
    }
}
