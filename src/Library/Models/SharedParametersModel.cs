/*
 * Wraps the Revit application's shared parameter file for the active document. The constructor
 * opens whatever file the application points at, and LoadFile switches the application-wide
 * SharedParametersFilename, updating DefFile and FileExists together. Lookups, group listing and
 * definition creation go through DefFile. UpdateDefinition and Delete edit the text file by lines,
 * and ReloadFile reopens the current path.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Collections.Generic;
using TaltaTor.BrowseContent;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.IO;
using Microsoft.Win32;
using TaltaTor.Library.Extensions;

namespace TaltaTor.Library.Models
{
  public class SharedParametersModel : IDisposable
  {
    private UIApplication _uiapp;
    private Document _doc;
    private string _defaultFile = string.Empty;
    /// <summary>
    /// _oldFile holds the application's file at construction; _defaultFile is set by each LoadFile
    /// call on an existing path.
    /// </summary>
    private string _oldFile = string.Empty;

    public DefinitionFile DefFile { get; set; }
    /// <summary>
    /// Only a successful LoadFile sets this, to true, and each member here that reads DefFile
    /// checks it first.
    /// </summary>
    public bool FileExists { get; set; }
    public bool ResetSharedParameterFile { get; set; }

    public SharedParametersModel(UIApplication uiapp)
    {
      ResetSharedParameterFile = false;
      _uiapp = uiapp;
      _doc = _uiapp.ActiveUIDocument.Document;

      // Captured before LoadFile so Dispose can compare against it; if this path does not exist,
      // nothing is loaded and FileExists stays false.
      _defaultFile = _uiapp.Application.SharedParametersFilename;
      _oldFile = _defaultFile;

      LoadFile(_defaultFile);
    }

    /// <summary>
    /// Loads the application's former shared parameter file back when ResetSharedParameterFile asks
    /// for it; called on the Revit thread when the model is done with.
    /// </summary>
    public void Dispose()
    {
      if (!_defaultFile.IsEqual(_oldFile) && ResetSharedParameterFile)
      {
        LoadFile(_oldFile);
      }
    }

    public void LoadFile(string fname)
    {
      // A missing path leaves DefFile, FileExists and the application's setting unchanged.
      if (File.Exists(fname))
      {
        try
        {
          _defaultFile = fname;
          _uiapp.Application.SharedParametersFilename = fname;
          DefFile = _uiapp.Application.OpenSharedParameterFile();
          FileExists = true;
        }
        catch (Exception x)
        {
          Messages.ShowError("Exception", x.Message);
        }
      }
    }

    internal void ReloadFile()
    {
      LoadFile(_defaultFile);
    }

    public bool Exists(string name)
    {
      DefinitionGroup group;
      Definition definition;
      return Exists(name, string.Empty, out group, out definition);
    }

    /// <summary>
    /// Matching is case-insensitive. On a miss, group holds the last group whose name matched
    /// groupName, which is the last group in the file when groupName is empty, or null if none
    /// matched; AddToFile reuses it.
    /// </summary>
    public bool Exists(string name, string groupName, out DefinitionGroup group, out Definition definition)
    {
      group = null;
      definition = null;

      if (FileExists)
      {
        foreach (var g in DefFile.Groups)
        {
          if (groupName.IsEqual(g.Name) || groupName.IsEmpty())
          {
            group = g;
            foreach (var d in g.Definitions)
            {
              if (d.Name.IsEqual(name))
              {
                group = g;
                definition = d;
                return true;
              }
            }
          }
        }
      }
      return false;
    }

    public Definition AddToFile(string paramName, string groupName, ParameterType type, bool visible)
    {
      if (FileExists)
      {
        DefinitionGroup group;
        Definition definition;
        if (Exists(paramName, groupName, out group, out definition))
        {
          return definition;
        }

        // The read-only test runs only when a new definition is needed, so an existing one is
        // returned even from a read-only file.
        if (IsFileReadOnly())
        {
          Messages.ShowInfo("Read only", "File is read only, please choose different shared parameter file.");
        }
        else
        {
          // Null means no group named groupName was found, so one is created.
          if (group == null)
          {
            group = DefFile.Groups.Create(groupName);
          }

          if (group != null)
          {
            var option = new ExternalDefinitionCreationOptions(paramName, type);
            option.Visible = visible;
            return group.Definitions.Create(option);
          }
        }
      }

      return null;
    }

    public void Delete(Definition def, string guid)
    {
      FileUtils.RemoveLine(_defaultFile, string.Format("^.*{0}.*$", guid));
    }

    public List<string> GetGroups()
    {
      var result = new List<string>();

      if (FileExists)
      {
        foreach (var g in DefFile.Groups)
        {
          result.Add(g.Name);
        }
      }

      return result;
    }

    internal DefinitionGroup GetGroup(string paramGroup)
    {
      if (FileExists)
      {
        foreach (var g in DefFile.Groups)
        {
          if (g.Name.IsEqual(paramGroup))
          {
            return g;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Finds the definition by its old group and old name. If no GROUP line matches groupName,
    /// groupId is null and string.Format writes that field empty.
    /// </summary>
    internal void UpdateDefinition(string oldGroupName, string oldParameterName, string groupName, string guid, string parameterName, string parameterType, bool visible)
    {
      if (FileExists)
      {
        // The group field is the id on the GROUP line of groupName in the file.
        string groupId = File.ReadAllLines(_defaultFile).Select(l => l.Split('\t')).Where(f => f[0] == "GROUP" && f.Length >= 3 && groupName.IsEqual(f[2])).Select(f => f[1]).FirstOrDefault();
        foreach (var g in DefFile.Groups)
        {
          if (oldGroupName.IsEqual(g.Name))
          {
            foreach (var d in g.Definitions)
            {
              if (oldParameterName.IsEqual(d.Name))
              {
                // Rewrites the PARAM line directly as tab-separated fields, with an empty data
                // category field before the group field.
                string newLine = string.Format("PARAM\t{0}\t{1}\t{2}\t\t{3}\t{4}", guid, parameterName, parameterType, groupId, visible ? 1 : 0);
                // The pattern selects by guid, not by the old name, so guid must already appear on
                // the definition's line for it to be replaced.
                FileUtils.ReplaceLine(_defaultFile, string.Format("^.*{0}.*$", guid), newLine);
              }
            }
          }
        }
      }
    }

    internal bool IsFileReadOnly()
    {
      return !WriteAccess(_defaultFile);
    }

    /// <summary>
    /// Returns false if the ReadOnly attribute is set, or if any rule for the current user or one
    /// of their groups denies WriteData. Otherwise it returns true only when such a rule allows
    /// WriteData.
    /// </summary>
    public static bool WriteAccess(string fileName)
    {
      if ((File.GetAttributes(fileName) & FileAttributes.ReadOnly) != 0)
        return false;

      var rules = File.GetAccessControl(fileName).GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
      var groups = WindowsIdentity.GetCurrent().Groups;
      var sidCurrentUser = WindowsIdentity.GetCurrent().User.Value;
      // Deny rules are checked first because Windows lets a deny entry outweigh an allow entry for
      // the same right.
      if (rules.OfType<System.Security.AccessControl.FileSystemAccessRule>().Any((r => { if (groups.Contains(r.IdentityReference) || r.IdentityReference.Value == sidCurrentUser) if (r.AccessControlType == System.Security.AccessControl.AccessControlType.Deny) return (r.FileSystemRights & System.Security.AccessControl.FileSystemRights.WriteData) == System.Security.AccessControl.FileSystemRights.WriteData; return false; })))
        return false;
      return rules.OfType<System.Security.AccessControl.FileSystemAccessRule>().Any((r => { if (groups.Contains(r.IdentityReference) || r.IdentityReference.Value == sidCurrentUser) if (r.AccessControlType == System.Security.AccessControl.AccessControlType.Allow) return (r.FileSystemRights & System.Security.AccessControl.FileSystemRights.WriteData) == System.Security.AccessControl.FileSystemRights.WriteData; return false; }));

    }

  }
}
