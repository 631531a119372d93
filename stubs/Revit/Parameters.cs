// Stand-in for Autodesk Revit API (RevitAPI.dll): the shared parameter file and the project's parameter bindings.
//
// Shared parameter file: text, one record a line, fields separated by tabs; other lines (# comments, *headers, META)
// are skipped. "GROUP  id  name" and "PARAM  guid  name  type  groupId  visible", type being the ParameterType name in
// capitals (TEXT, URL, INTEGER, NUMBER, LENGTH, YESNO) and visible 1 or 0. Revit's own PARAM line, with a data
// category field before groupId, is read too. New groups and definitions are appended to the file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
    /// <summary>A shared parameter file, read when opened.</summary>
    public class DefinitionFile
    {
        internal DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
            foreach (string[] f in File.ReadAllLines(filename).Select(l => l.Split('\t')))
            {
                if (f[0] == "GROUP" && f.Length >= 3)
                {
                    Groups.Items.Add(new DefinitionGroup(this, int.Parse(f[1]), f[2]));
                }
                else if (f[0] == "PARAM" && f.Length >= 6)
                {
                    ParameterType type;
                    Enum.TryParse(f[3], true, out type);
                    int groupId = int.Parse(f[f.Length >= 7 ? 5 : 4]);
                    DefinitionGroup group = Groups.Items.First(g => g.Id == groupId);
                    group.Definitions.Items.Add(new ExternalDefinition(new Guid(f[1]), f[2], type));
                }
            }
        }

        public string Filename { get; }

        public DefinitionGroups Groups { get; }

        internal void Append(string line)
        {
            string header = new FileInfo(Filename).Length == 0 ? "# This is a Revit shared parameter file.\r\n" : string.Empty;
            File.AppendAllText(Filename, header + line + "\r\n");
        }
    }

    /// <summary>The groups of a shared parameter file.</summary>
    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile m_file;
        internal readonly List<DefinitionGroup> Items = new List<DefinitionGroup>();

        internal DefinitionGroups(DefinitionFile file) => m_file = file;

        [IndexerName("Group")]
        public DefinitionGroup this[string name] => get_Item(name);

        public DefinitionGroup get_Item(string name) => Items.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            if (get_Item(name) != null)
            {
                throw new ArgumentException("The group " + name + " already exists.");
            }
            DefinitionGroup group = new DefinitionGroup(m_file, Items.Select(g => g.Id).DefaultIfEmpty(0).Max() + 1, name);
            m_file.Append("GROUP\t" + group.Id + "\t" + name);
            Items.Add(group);
            return group;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A group of shared parameter definitions.</summary>
    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, int id, string name)
        {
            File = file;
            Id = id;
            Name = name;
            Definitions = new Definitions(this);
        }

        internal DefinitionFile File { get; }

        internal int Id { get; }

        public string Name { get; }

        public Definitions Definitions { get; }
    }

    /// <summary>The definitions of a group.</summary>
    public class Definitions : IEnumerable<Definition>
    {
        private readonly DefinitionGroup m_group;
        internal readonly List<ExternalDefinition> Items = new List<ExternalDefinition>();

        internal Definitions(DefinitionGroup group) => m_group = group;

        [IndexerName("Definition")]
        public Definition this[string name] => get_Item(name);

        public Definition get_Item(string name) => Items.FirstOrDefault(d => d.Name == name);

        /// <summary>Adds a definition to the group and the file; its name must be new in the group and its guid in the file.</summary>
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            ExternalDefinitionCreationOptions o = options;
            Guid guid = o.GUID == Guid.Empty ? Guid.NewGuid() : o.GUID;
            if (get_Item(o.Name) != null || m_group.File.Groups.SelectMany(g => g.Definitions.Items).Any(d => d.GUID == guid))
            {
                throw new ArgumentException("A definition named " + o.Name + " or with the guid " + guid + " already exists.");
            }
            ExternalDefinition definition = new ExternalDefinition(guid, o.Name, o.Type);
            m_group.File.Append(string.Join("\t", "PARAM", guid, o.Name, o.Type.ToString().ToUpperInvariant(), m_group.Id, o.Visible ? 1 : 0));
            Items.Add(definition);
            return definition;
        }

        public IEnumerator<Definition> GetEnumerator() => Items.Cast<Definition>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A definition in a shared parameter file.</summary>
    public class ExternalDefinition : Definition
    {
        private readonly string m_name;
        private readonly ParameterType m_type;

        internal ExternalDefinition(Guid guid, string name, ParameterType type)
        {
            GUID = guid;
            m_name = name;
            m_type = type;
        }

        public override string Name => m_name;

        public override ParameterType ParameterType => m_type;

        /// <summary>A shared parameter file keeps no parameter group.</summary>
        public override BuiltInParameterGroup ParameterGroup => BuiltInParameterGroup.INVALID;

        public Guid GUID { get; }
    }

    /// <summary>Name, type, guid and visibility of a new shared parameter definition.</summary>
    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; set; }

        public ParameterType Type { get; set; }

        public Guid GUID { get; set; }

        public bool Visible { get; set; } = true;
    }

    /// <summary>How a parameter is bound to categories.</summary>
    public abstract class Binding
    {
    }

    /// <summary>A binding to the elements of some categories.</summary>
    public abstract class ElementBinding : Binding
    {
        internal ElementBinding(CategorySet categories) => Categories = categories;

        public CategorySet Categories { get; set; }
    }

    /// <summary>Binds a parameter to the instances of the categories.</summary>
    public class InstanceBinding : ElementBinding
    {
        internal InstanceBinding(CategorySet categories)
            : base(categories)
        {
        }
    }

    /// <summary>Binds a parameter to the types of the categories.</summary>
    public class TypeBinding : ElementBinding
    {
        internal TypeBinding(CategorySet categories)
            : base(categories)
        {
        }
    }

    /// <summary>The project parameters of a document: binding a definition gives the elements of its categories the parameter.</summary>
    public class BindingMap
    {
        private readonly Document m_document;

        internal BindingMap(Document document) => m_document = document;

        public Binding this[Definition key]
        {
            get
            {
                BindingData data = Find(key);
                if (data == null)
                {
                    return null;
                }
                CategorySet categories = new CategorySet();
                foreach (BuiltInCategory category in data.Categories)
                {
                    categories.Insert(m_document.Settings.Categories[category]);
                }
                return data.Instance ? (Binding)new InstanceBinding(categories) : new TypeBinding(categories);
            }
        }

        public bool Contains(Definition key) => Find(key) != null;

        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            if (Contains(key))
            {
                return false;
            }
            m_document.Project.Bindings.Add(new BindingData
            {
                Name = key.Name,
                Type = key.ParameterType,
                Group = parameterGroup,
                Guid = (key as ExternalDefinition)?.GUID,
                Instance = item is InstanceBinding,
                Categories = ((ElementBinding)item).Categories.Cast<Category>().Select(c => c.BuiltIn).ToList()
            });
            return true;
        }

        public bool ReInsert(Definition key, Binding item)
        {
            BindingData data = Find(key);
            if (data == null)
            {
                return false;
            }
            Remove(key);
            return Insert(key, item, data.Group);
        }

        public bool Remove(Definition key) => m_document.Project.Bindings.RemoveAll(b => b.Name == key.Name) > 0;

        private BindingData Find(Definition key) => m_document.Project.Bindings.FirstOrDefault(b => b.Name == key.Name);
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    /// <summary>Makes the objects the application's API asks for.</summary>
    public class Application
    {
        internal Application()
        {
        }

        public CategorySet NewCategorySet() => new CategorySet();

        public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);

        public TypeBinding NewTypeBinding(CategorySet categories) => new TypeBinding(categories);
    }
}
