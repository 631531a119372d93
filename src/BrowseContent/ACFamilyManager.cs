/*
 * Copies parameter definitions and values from the first entry of the server data onto Revit
 * content, in one of two ways. The family overload works inside the family document under its own
 * transaction, resolving a shared-parameter definition for each entry and then adding, replacing
 * or removing family parameters through the FamilyManager. The element-type overload works in the
 * project document and delegates creation, removal and value setting to ParameterUtils. Both walk
 * the parameters sorted by BIMParameterName, skip invalid names, check Stop before each one,
 * swallow per-parameter exceptions and report progress through the BackgroundWorker.
 */
using TaltaTor.BrowseContent.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;

namespace TaltaTor.BrowseContent
{
 public class ACFamilyManager
    {
        #region properies
        /// <summary>
        /// Parameter source for both overloads; only its first entry's Parameters collection is
        /// ever read.
        /// </summary>
        private ACObjects ObjectsServerData
        {
            get; set;
        }

        public double ProgressIncrementValue { get; set; }
        public int ProgressValue { get; set; }
        /// <summary>
        /// Checked before each parameter; setting it ends the loop, and in the family overload the
        /// work done so far is still committed.
        /// </summary>
        public bool Stop { get; set; }
      
        #endregion

        public ACFamilyManager(ACObjects p_objects)
        {
            ObjectsServerData = p_objects;
        }

        public void UpdateParameters(Document p_doc, Family p_family, Document p_familyDocument, BackgroundWorker p_backgroundworker, double p_paramUpdateStart, double p_paramUpdateStep)
        {
            // Empty server data returns at once, so no transaction is opened and no progress is
            // reported.
            if (ObjectsServerData.Count == 0)
            {
                return;
            }
            try
            {
                ParametersModel parameterSettings = TaltaTor.Config.Instance.GetParameterSettings();
                var sharedparametergroup = ACHelper.SetSharedParametersFileAndCreateGroupIfDoesNotExist(p_familyDocument);
                var sharedparameterdefinitions = sharedparametergroup.Definitions;
                FamilyManager familymanager = p_familyDocument.FamilyManager;
                ACParameters taltatorparameters = ObjectsServerData.FirstOrDefault().Parameters;

                // If an exception escapes to the outer catch before Commit, disposing the
                // uncommitted transaction rolls back every change made in it.
                using (Transaction transaction = new Transaction(p_familyDocument, "Add parameters"))
                {
                    transaction.Start();
                    List<ACParameter> ListParameters=taltatorparameters.OrderBy<ACParameter, string>(p => p.BIMParameterName).ToList();
                    var i = 0;
                    FamilyManager pFamMgr = p_familyDocument.FamilyManager;
                    // The starting family type is remembered so it can be restored before commit.
                    FamilyType famTypeOrg = pFamMgr.CurrentType;
                    FamilyType famType = pFamMgr.CurrentType;
                    if (!pFamMgr.CurrentType.Name.Equals(famType.Name))
                        pFamMgr.CurrentType = famType;
                    foreach (ACParameter parameter in ListParameters)
                    {
                        if (Stop) { break; }
                        if (ACHelper.IsValidParameters(parameter.RevitName))
                        {
                            try
                            {
                                // An exact name match against the shared-parameter group;
                                // SingleOrDefault throws on duplicate names, and the inner catch
                                // then skips this parameter.
                                ExternalDefinition definition = (ExternalDefinition)sharedparameterdefinitions.Where(d => d.Name == parameter.RevitName).SingleOrDefault();
                                if (definition == null)
                                {
                                    // Falls back to creating the definition in the
                                    // shared-parameters file; a null result skips the parameter
                                    // without counting it toward progress.
                                    definition = (ExternalDefinition)ACHelper.CreateSharedParametersDefinitionIfDoesNotExist(p_familyDocument.Application.SharedParametersFilename, parameter, sharedparametergroup, parameterSettings);
                                }
                                if (definition == null) { continue; }
                                FamilyParameter famParameter = null;
                                foreach (FamilyParameter familyParameter in familymanager.Parameters)
                                {
                                    // Unlike the definition lookup, the match against existing
                                    // family parameters ignores case.
                                    if (parameter.RevitName.Equals(familyParameter.Definition.Name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        famParameter = familyParameter;
                                        break;
                                    }
                                }
                                if (famParameter == null)
                                {
                                    famParameter = familymanager.AddParameter(definition, ACHelper.GetParameterGroup(parameter), false);
                                }
                                else if ((famParameter.Definition.ParameterType != ACHelper.GetParameterType(parameter)) || (famParameter.Definition.ParameterGroup != ACHelper.GetParameterGroup(parameter)))
                                {
                                    // A mismatch in either parameter type or group replaces the
                                    // parameter with a fresh one built from the shared definition,
                                    // rather than changing it in place.
                                    familymanager.RemoveParameter(famParameter);
                                    famParameter = familymanager.AddParameter(definition, ACHelper.GetParameterGroup(parameter), false);
                                }
                                // Obsolete entries are resolved and possibly added first, then
                                // removed, so the net effect is that the family no longer has
                                // them.
                                if (parameter.Obsolete)
                                {
                                    if (famParameter != null)
                                    {
                                        familymanager.RemoveParameter(famParameter);
                                    }
                                    famParameter = null;
                                }

                                // Values are written only for a surviving parameter and only when
                                // the helper decides the project document and family need it.
                                if ((famParameter != null) && (ACHelper.IsNeededToSetParameterValue(p_doc, p_family, parameter)))
                                {
                                    ACHelper.SetParameterValue(familymanager, famParameter, parameter, parameterSettings);
                                }
                              
                            }
                            catch (Exception)
                            {
                            }
                            // Counted even when the try block threw, but not for names rejected by
                            // IsValidParameters, so the final value can stay below start + step.
                            i++;
                            // Progress runs linearly from start over step; with start 10, step 40
                            // and 8 parameters, the third counted parameter gives 10 + 3 * 5 = 25.
                            this.ProgressValue = (int)(p_paramUpdateStart + i * (p_paramUpdateStep / ListParameters.Count));
                            p_backgroundworker.ReportProgress(ProgressValue);
                        }
                    }
                    // Restores the type recorded at the start if the current type differs on exit.
                    if (!pFamMgr.CurrentType.Name.Equals(famTypeOrg.Name))
                        pFamMgr.CurrentType = famTypeOrg;

                    transaction.Commit();
                }
              
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Type-parameter variant working directly in p_doc. It opens no transaction of its own, so
        /// the caller or the ParameterUtils calls must supply one.
        /// </summary>
        internal void UpdateParameters(Document p_doc, ElementType p_elementType, BackgroundWorker p_backgroundworker, double p_paramUpdateStart, double p_paramUpdateStep)
        {
            if (ObjectsServerData.Count == 0)
            {
                return;
            }
            try
            {
                ParametersModel parameterSettings = TaltaTor.Config.Instance.GetParameterSettings();
                // Only the side effect of preparing the shared-parameters file and group is used
                // here; the returned group is discarded.
                ACHelper.SetSharedParametersFileAndCreateGroupIfDoesNotExist(p_doc);
                List<ACParameter> parameters
                    = (from p in ObjectsServerData.FirstOrDefault().Parameters
                       orderby p.BIMParameterName
                       select p).ToList();
                int count = 0;
                // Iterates with an explicit enumerator, which behaves like the foreach in the
                // family overload.
                using (List<ACParameter>.Enumerator enumerator = parameters.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        if (Stop)
                        {
                            break;
                        }
                        ACParameter parameter = enumerator.Current;
                        if (!ACHelper.IsValidParameters(parameter.RevitName))
                        {
                            continue;
                        }
                        try
                        {
                            // Text is only a default; it is always overwritten by the configured
                            // type when the settings name this parameter, or by the helper's type
                            // otherwise.
                            ParameterType parameterType = ParameterType.Text;
                            TaltaTorParameterModel taltaTorParameterModel = parameterSettings.TaltaTorParameters
                                .Where(o => o.Name.IsEqualTo(parameter.RevitName))
                                .FirstOrDefault();
                            if (taltaTorParameterModel != null)
                            {
                                parameterType = taltaTorParameterModel.GetParameterType();
                            }
                            else
                            {
                                parameterType = ACHelper.GetParameterType(parameter);
                            }
                            // Describes a type parameter, not an instance one, in the fixed shared
                            // group and bound to the element type's category.
                            TaltaTor.Models.BoParameterModel parameterModel = new TaltaTor.Models.BoParameterModel(parameter.RevitName, Constants.TALTATOR_SP_GROUP_NAME, parameterType, p_elementType.Category.ToBuiltinCategory(), ACHelper.GetParameterGroup(parameter), true, isInstance: false);
                            if (taltaTorParameterModel != null)
                            {
                                // Reusing the configured GUID keeps the created shared parameter
                                // tied to the definition the settings expect.
                                parameterModel.SetGuid(taltaTorParameterModel.GetGuid());
                            }
                            Parameter parameterByName = p_elementType.GetParameterByName(parameter.RevitName);
                            // Missing, non-obsolete parameters are created; present, obsolete ones
                            // are removed; other combinations leave the parameter as it is.
                            if (parameterByName == null && !parameter.Obsolete)
                            {
                                TaltaTor.Library.ParameterUtils.CreateParameter(p_doc.GetUiApplication(), parameterModel, false);
                            }
                            else if (parameterByName != null && parameter.Obsolete)
                            {
                                TaltaTor.Library.ParameterUtils.RemoveTypeParameter(p_doc.GetUiApplication(), parameterModel, false, false);
                            }
                            // Looked up again because the create or remove call above can change
                            // whether the parameter now exists on the type.
                            parameterByName = p_elementType.GetParameterByName(parameter.RevitName);
                            if (parameterByName != null)
                            {
                                // A value from the settings takes precedence; only a null result
                                // falls back to the server's BIMParameterValue.
                                string value = parameterSettings.GetValue(parameter);
                                if (value == null)
                                {
                                    value = parameter.BIMParameterValue;
                                }
                                TaltaTor.Library.ParameterUtils.SetParameter(parameterByName, value);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        count++;
                        // Same linear progress formula as the family overload, using this
                        // overload's own count.
                        ProgressValue = (int)(p_paramUpdateStart + count * (p_paramUpdateStep / parameters.Count));
                        p_backgroundworker.ReportProgress(ProgressValue);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
