using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace TaltaTor.Library
{
    internal class ExtensibleStorageUtils
    {
        /// <summary>
        /// Builds a public one-field string schema, named after the field and tagged with
        /// Config.Vendor, unless the session already has the schema of that guid, and stores value
        /// on elem. Changing an element needs an open Revit transaction, and the entity replaces
        /// any earlier one of the same schema.
        /// </summary>
        public static void SetDataToElement(Element elem, string fieldName, string value, Guid guid, string documentation)
        {
            Schema schema = Schema.Lookup(guid);
            if (schema == null)
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(guid);
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                schemaBuilder.SetVendorId(Config.Vendor);
                schemaBuilder.AddSimpleField(fieldName, typeof(string)).SetDocumentation(documentation);
                schemaBuilder.SetSchemaName(fieldName);
                schema = schemaBuilder.Finish();
            }

            Entity entity = new Entity(schema);
            if (entity.WriteAccessGranted())
            {
                Field field = schema.GetField(fieldName);
                entity.Set<string>(field, value);
                elem.SetEntity(entity);
            }
        }

        /// <summary>
        /// Returns an empty string when the schema is not loaded, the element holds no entity of
        /// it, or the field is absent.
        /// </summary>
        public static string GetDataFromElement(Element elem, string fieldName, Guid guid)
        {
            string value = string.Empty;
            Schema schema = Schema.Lookup(guid);
            if (schema != null)
            {
                Entity entity = elem.GetEntity(schema);
                if (entity != null)
                {
                    Field field = schema.GetField(fieldName);
                    if (field != null && entity.Schema != null)
                        value = entity.Get<string>(field);
                }
            }

            return value;
        }

	    /// <summary>
	    /// Collects every string field of every schema found on the element and readable, in schema
	    /// order and then field order.
	    /// </summary>
	    public static List<object> GetDataFromElement(Element elem)
	    {
		    List<object> data = new List<object>();
		    IList<Schema> schemaList = Schema.ListSchemas();
		    foreach (Schema schema in schemaList)
		    {
			    Entity entity = elem.GetEntity(schema);
			    if (entity != null && entity.Schema != null && schema.ReadAccessGranted())
			    {
				    IList<Field> fieldList = entity.Schema.ListFields();
				    foreach (Field field in fieldList)
				    {
					    if (field.ValueType == typeof(string))
					    {
						    data.Add(entity.Get<string>(field.FieldName));
					    }
				    }
			    }
		    }

		    return data;
	    }
	}
}
