// Stand-in for Autodesk Revit API (RevitAPI.dll): extensible storage; entities are kept per element and saved with the project.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>Who may read or write a schema's entities.</summary>
    public enum AccessLevel
    {
        Public,
        Vendor,
        Application
    }

    /// <summary>Builds a schema under a guid the session has no schema of yet (as in Revit, else it throws); Finish registers it for the session.</summary>
    public class SchemaBuilder
    {
        private readonly Guid m_guid;
        private readonly Dictionary<string, Type> m_fields = new Dictionary<string, Type>();
        private string m_name;

        public SchemaBuilder(Guid guid)
        {
            if (Schema.Lookup(guid) != null)
            {
                throw new ArgumentException("A schema with the guid " + guid + " already exists.");
            }
            m_guid = guid;
        }

        public SchemaBuilder SetReadAccessLevel(AccessLevel readAccessLevel) => this;

        public SchemaBuilder SetWriteAccessLevel(AccessLevel writeAccessLevel) => this;

        public SchemaBuilder SetVendorId(string vendorId) => this;

        public SchemaBuilder SetSchemaName(string schemaName)
        {
            m_name = schemaName;
            return this;
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            m_fields.Add(fieldName, fieldType);
            return new FieldBuilder();
        }

        public Schema Finish() => Schema.Register(m_guid, m_name, m_fields);
    }

    /// <summary>Describes a field being built.</summary>
    public class FieldBuilder
    {
        internal FieldBuilder()
        {
        }

        public FieldBuilder SetDocumentation(string documentation) => this;
    }

    /// <summary>A registered schema: a guid, a name and named fields.</summary>
    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> s_schemas = new Dictionary<Guid, Schema>();
        private readonly List<Field> m_fields;

        private Schema(Guid guid, string name, IDictionary<string, Type> fields)
        {
            GUID = guid;
            SchemaName = name;
            m_fields = fields.Select(f => new Field(f.Key, f.Value)).ToList();
        }

        public Guid GUID { get; }

        public string SchemaName { get; }

        internal static Schema Register(Guid guid, string name, IDictionary<string, Type> fields) => s_schemas[guid] = new Schema(guid, name, fields);

        public static Schema Lookup(Guid guid)
        {
            Schema schema;
            return s_schemas.TryGetValue(guid, out schema) ? schema : null;
        }

        public static IList<Schema> ListSchemas() => s_schemas.Values.ToList();

        public Field GetField(string fieldName) => m_fields.FirstOrDefault(f => f.FieldName == fieldName);

        public IList<Field> ListFields() => m_fields.ToList();

        /// <summary>The stand-in knows no vendors or applications: every schema is readable.</summary>
        public bool ReadAccessGranted() => true;
    }

    /// <summary>A field of a schema.</summary>
    public class Field
    {
        internal Field(string name, Type valueType)
        {
            FieldName = name;
            ValueType = valueType;
        }

        public string FieldName { get; }

        public Type ValueType { get; }
    }

    /// <summary>Values of a schema's fields, as stored on an element; an invalid entity has no schema.</summary>
    public class Entity
    {
        internal readonly Dictionary<string, object> Values;

        internal Entity()
        {
        }

        internal Entity(Schema schema, Dictionary<string, object> values)
        {
            Schema = schema;
            Values = new Dictionary<string, object>(values);
        }

        public Entity(Schema schema)
            : this(schema, new Dictionary<string, object>())
        {
        }

        public Schema Schema { get; }

        public bool WriteAccessGranted() => true;

        public void Set<FieldType>(Field field, FieldType value) => Values[field.FieldName] = value;

        public FieldType Get<FieldType>(Field field) => Get<FieldType>(field.FieldName);

        public FieldType Get<FieldType>(string fieldName)
        {
            object value;
            return Values.TryGetValue(fieldName, out value) ? (FieldType)value : default(FieldType);
        }
    }
}
