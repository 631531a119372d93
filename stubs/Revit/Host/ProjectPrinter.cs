// Stand-in for the Revit program's view of a project: prints its families, types, instances, their parameters
// (name = value as Revit shows it) and their extensible-storage fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.Host
{
    /// <summary>Writes a project to the console.</summary>
    internal static class ProjectPrinter
    {
        /// <summary>Loadable families with their types, then system types; each type with its instances.</summary>
        internal static void Print(Document document)
        {
            Console.WriteLine("project " + document.Title);
            List<Element> types = new FilteredElementCollector(document).WhereElementIsElementType().ToList();
            List<Element> instances = new FilteredElementCollector(document).WhereElementIsNotElementType().Where(e => !(e is Family)).ToList();
            foreach (Element family in new FilteredElementCollector(document).OfClass(typeof(Family)))
            {
                Console.WriteLine("family " + family.Id + " " + family.Name);
                foreach (Element type in types.Where(t => (t as FamilySymbol)?.Family.Id == family.Id))
                {
                    PrintType(type, instances, "  ");
                }
            }
            foreach (Element type in types.Where(t => !(t is FamilySymbol)))
            {
                PrintType(type, instances, string.Empty);
            }
        }

        private static void PrintType(Element type, List<Element> instances, string indent)
        {
            Console.WriteLine(indent + "type " + type.Id + " " + type.Name + " (" + type.Category?.Name + ")");
            PrintValues(type, indent + "    ");
            foreach (Element instance in instances.Where(i => i.GetTypeId() == type.Id))
            {
                Console.WriteLine(indent + "  instance " + instance.Id);
                PrintValues(instance, indent + "      ");
            }
        }

        private static void PrintValues(Element element, string indent)
        {
            foreach (Parameter parameter in element.Parameters)
            {
                Console.WriteLine(indent + parameter.Definition.Name + " = " + parameter.AsValueString());
            }
            foreach (Schema schema in Schema.ListSchemas())
            {
                Entity entity = element.GetEntity(schema);
                foreach (Field field in entity.Schema == null ? new List<Field>() : schema.ListFields())
                {
                    string value = Convert.ToString(entity.Get<object>(field));
                    Console.WriteLine(indent + "[" + schema.SchemaName + "] " + field.FieldName + " = " + Shorten(value));
                }
            }
        }

        /// <summary>One line without the XML declaration, namespace attributes and white space between tags.</summary>
        private static string Shorten(string value)
        {
            value = Regex.Replace(value ?? string.Empty, @"<\?xml[^>]*\?>|\s+xmlns:\w+=""[^""]*""", string.Empty);
            return Regex.Replace(value, @">\s+<", "><").Trim('\uFEFF', ' ', '\r', '\n');
        }
    }
}
