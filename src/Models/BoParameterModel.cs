/*
 * Describes one Revit parameter, either as a BuiltInParameter or by name, with optional
 * shared-parameter details such as type, category, group and visibility. The three constructors
 * fill different subsets, and properties a constructor skips keep their type defaults. SetGuid
 * sets Guid and HasGuid together, so HasGuid shows whether Guid holds a real value.
 */
using System;
using Autodesk.Revit.DB;

namespace TaltaTor.Models
{
	public class BoParameterModel
	{
		public bool IsBuiltin { get; private set; }
		public string Name { get; private set; }
		public BuiltInParameter Parameter { get; private set; }
		public ParameterType Type { get; private set; }
		public BuiltInCategory Category { get; private set; }
		public BuiltInParameterGroup Group { get; private set; }
		public bool Visible { get; private set; }
		public string SharedParameterGroup { get; private set; }
		public bool HasGuid { get; set; }
		public Guid Guid { get; set; }
		public bool IsInstanceParameter { get; set; }

		/// <summary>
		/// Name-only form: Type, Category, Group and SharedParameterGroup stay at their defaults.
		/// </summary>
		internal BoParameterModel(string name, bool isInstance)
		{
			IsBuiltin = false;
			Name = name;
			IsInstanceParameter = isInstance;
		}

		public BoParameterModel(BuiltInParameter builtinParam, bool isInstance)
		{
			IsBuiltin = true;
			// Name is the enum member's name as text.
			Name = builtinParam.ToString();
			Parameter = builtinParam;
			IsInstanceParameter = isInstance;
		}

		public BoParameterModel(string name, string parameterGroup, ParameterType type, BuiltInCategory cat, BuiltInParameterGroup grp, bool visible, bool isInstance)
		{
			IsBuiltin = false;
			Name = name;
			Type = type;
			Category = cat;
			Group = grp;
			SharedParameterGroup = parameterGroup;
			Visible = visible;
			IsInstanceParameter = isInstance;
		}

		public void SetGuid(Guid guid)
		{
			this.Guid = guid;
			this.HasGuid = true;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
