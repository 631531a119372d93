/*
 * Writes text values into Revit parameters, and binds or unbinds shared parameters on the active
 * document. CreateParameter and RemoveTypeParameter share one path. GetParameterDefinition finds
 * or creates the definition, reopening the file when needed. The binding map is then changed, and
 * SetPreviousSharedParameterFile points the application back at the recorded file. The cached
 * DefinitionFile and previous file are static, so every caller shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

using TaltaTor.Models;

using TaltaTor.BrowseContent;

namespace TaltaTor.Library
{

  public static class ParameterUtils
  {
    /// <summary>
    /// Compared case-insensitively with only the file-name part of the cached file, but tested with
    /// File.Exists as a path.
    /// </summary>
    public static string _sharedParameterFileName = string.Empty;
    private static DefinitionFile _sharedParamDefinition = null;
    private static string _previousFile = null;

    public static bool SetParameter(this Parameter param, string value)
    {
      if (param.IsReadOnly)
      {
        return false;
      }

      if (value == null)
      {
        value = string.Empty;
      }

      if (param.Definition.ParameterType == ParameterType.URL
        && !string.IsNullOrEmpty(value)
        && !value.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase)
        && !value.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
      {
        value = Defined.protocol + value;
      }

      // Unparsable Double, ElementId or Integer text breaks out to the SetValueString fallback.
      // For example, "12.5" on an Integer parameter fails int.TryParse and goes there.
      var stType = param.StorageType;
      switch (stType)
      {
        case StorageType.Double:
          double val = 0;
          if (double.TryParse(value, out val))
          {
            return param.Set(val);
          }
          break;
        case StorageType.ElementId:
          int pId;
          if (int.TryParse(value, out pId))
          {
            var el = new ElementId(pId);
            if (el != null)
            {
              return param.Set(el);
            }
          }
          break;
        case StorageType.Integer:
          int num = 0;
          if (int.TryParse(value, out num))
          {
            return param.Set(num);
          }
          break;
        case StorageType.None:
          return param.Set(value);
        case StorageType.String:
          return param.Set(value);
        default:
          // This call is outside the try, so an exception here reaches the caller.
          return param.SetValueString(value);
      }

      try
      {
        return param.SetValueString(value);
      }
      catch (Exception)
      {
      }

      return false;
    }

    #region add shared parameter
    /// <summary>
    /// Group and definition are looked up by name and created when absent, so a lookup can also add
    /// them to the shared file.
    /// </summary>
    private static Definition GetParameterDefinition(UIApplication app, BoParameterModel param, bool userdir, bool loadSharedParameterFile)
    {
      if (_sharedParamDefinition == null || string.Compare(Path.GetFileName(_sharedParamDefinition.Filename), _sharedParameterFileName, true) != 0)
      {
        SetAndOpenExternalSharedParamFile(app, userdir, loadSharedParameterFile);
      }

      var groups = _sharedParamDefinition.Groups;
      var grp = groups[param.SharedParameterGroup];
      if (grp == null)
      {
        grp = groups.Create(param.SharedParameterGroup);
      }

      var definition = grp.Definitions[param.Name];
      if (definition == null)
      {
        // parameter does not exist, create a new External Definition in the Temporary Shared Parameter File
        var options = new ExternalDefinitionCreationOptions(param.Name, param.Type);
        if (param.HasGuid)
        {
          options.GUID = param.Guid;
        }
        options.Visible = param.Visible;
        definition = grp.Definitions.Create(options);
      }

      return definition;
    }

    /// <summary>
    /// Returns true only if this call inserted a binding or added the category to an existing one.
    /// Editing ParameterBindings needs an open transaction from the caller.
    /// </summary>
    public static bool CreateParameter(UIApplication app, BoParameterModel param, bool loadSharedParameterFile)
    {
      var categoryUserDir = false;
      CategorySet set;

      var cat = app.ActiveUIDocument.Document.Settings.Categories[param.Category];

      set = app.Application.Create.NewCategorySet();

      #region Attach element parameter to category

      set.Insert(cat);

      #endregion

      var instBinding = app.Application.Create.NewInstanceBinding(set);
      var typeBinding = app.Application.Create.NewTypeBinding(set);

      var bindingMap = app.ActiveUIDocument.Document.ParameterBindings;

      // A null definition leads to one retry with the flag set; the flag also makes the file
      // reopen after binding.
      var definition = GetParameterDefinition(app, param, categoryUserDir, loadSharedParameterFile);
      if (definition == null)
      {
        // definition not found yet
        categoryUserDir = true;

        definition = GetParameterDefinition(app, param, categoryUserDir, loadSharedParameterFile);
      }

      var added = false;

      #region Add if parameter does not already exist

      var doc = app.ActiveUIDocument.Document;
      // An existing binding keeps its instance or type kind and only gains categories; ReInsert
      // stores the changed set.
      if (doc.ParameterBindings.Contains(definition))
      {
        var ebind = (ElementBinding)doc.ParameterBindings[definition];
        foreach (Category item in set)
        {
          if (!ebind.Categories.Contains(item))
          {
            ebind.Categories.Insert(item);
            added = true;
          }
        }

        if (added)
        {
          doc.ParameterBindings.ReInsert(definition, ebind);
        }
      }
      else
      {
        if (param.IsInstanceParameter)
        {
          added = bindingMap.Insert(definition, instBinding, param.Group);
        }
        else
        {
          added = bindingMap.Insert(definition, typeBinding, param.Group);
        }
      }

      #endregion

      if (categoryUserDir == true)
      {
        // parameter created, reset external shared parameters
        SetAndOpenExternalSharedParamFile(app, false, loadSharedParameterFile);
      }

      // This runs on every path, so the application's file setting is restored after each call.
      SetPreviousSharedParameterFile(app);

      return added;
    }

    /// <summary>
    /// Removes the binding for all of its categories, not only param.Category.
    /// </summary>
    internal static void RemoveTypeParameter(UIApplication app, BoParameterModel param, bool instanceParameter, bool loadSharedParameterFile)
    {
      var userDir = false;
      var definition = GetParameterDefinition(app, param, userDir, loadSharedParameterFile);
      if (definition == null)
      {
        // definition not found yet
        userDir = true;

        definition = GetParameterDefinition(app, param, userDir, loadSharedParameterFile);
      }

      var doc = app.ActiveUIDocument.Document;
      if (doc.ParameterBindings.Contains(definition))
      {
        doc.ParameterBindings.Remove(definition);
      }

      if (userDir == true)
      {
        // parameter removed, reset external shared parameters
        SetAndOpenExternalSharedParamFile(app, false, loadSharedParameterFile);
      }

      SetPreviousSharedParameterFile(app);
    }

    /// <summary>
    /// Sets the shared parameter file and opens it.
    /// </summary>
    /// <param name="app">Revit UIApplication</param>
    private static void SetAndOpenExternalSharedParamFile(UIApplication app, bool userdir, bool loadSharedParameterFile)
    {
      string sharedParamPath;

      // A fresh file is used when asked for or when _sharedParameterFileName is not an existing
      // path. An empty file is created at the application's path if absent, so
      // OpenSharedParameterFile has something to open.
      if (loadSharedParameterFile || !File.Exists(_sharedParameterFileName))
      {
        if (userdir)
        {
          sharedParamPath = app.Application.SharedParametersFilename;
        }
        else
        {
          sharedParamPath = app.Application.SharedParametersFilename;
        }


        if (!new FileInfo(sharedParamPath).Exists)
        {
          // create dummy file just to make sure we have a code file to work with
          File.Create(sharedParamPath).Close();
        }
      }
      else
      {
        sharedParamPath = app.Application.SharedParametersFilename;
      }

      _previousFile = app.Application.SharedParametersFilename;
      app.Application.SharedParametersFilename = sharedParamPath;

      //now open up the file
      _sharedParamDefinition = app.Application.OpenSharedParameterFile();
    }

    /// <summary>
    /// Requires _sharedParamDefinition to be set, which GetParameterDefinition does. The previous
    /// file is reopened only when its path differs from the open one.
    /// </summary>
    private static void SetPreviousSharedParameterFile(UIApplication app)
    {
      if (_previousFile != null && !_previousFile.IsEqualTo(_sharedParamDefinition.Filename))
      {
        app.Application.SharedParametersFilename = _previousFile;
        _sharedParamDefinition = app.Application.OpenSharedParameterFile();
      }
    }
    #endregion

    /// <summary>
    /// The guid goes unescaped into a regex matching any whole line that contains it.
    /// </summary>
    public static void DeleteSharedParameter(string file, string guid)
    {
      FileUtils.RemoveLine(file, string.Format("^.*{0}.*$", guid));
    }
  }

}
