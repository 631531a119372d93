using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TaltaTor.Service.AppApi.Dto;
using global::TaltaTor.BrowseContent.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Input;

namespace TaltaTor.BrowseContent
{
    class ACBOPCManager
    {
        public static bool m_update;

        public static UIDocument m_activeUIDoc { private get; set; }

        public static FamilyInstance m_firstSelFInst { private get; set; }

        public static ElementType m_firstSelElemType { private get; set; }

        public static string getBOPCUrl()
        {
            string cmdUrl = Defined.protocol + Defined.portal + "/BOPC/Product?productguid=";

            if (m_firstSelFInst == null && m_firstSelElemType == null) return null;

            string prodguid = string.Empty;

            if (m_firstSelFInst != null)
            {
                prodguid = ACHelper.GetProductGuid(m_firstSelFInst.Symbol);
                cmdUrl += prodguid;

                ACBOPCClouds clouds = getBOPCClouds(m_firstSelFInst.Symbol.Family);
                if (clouds == null) return string.IsNullOrEmpty(prodguid) ? null : cmdUrl;
                for (int i = 0; i < clouds.Items.Count; i++)
                {
                    ACBOPCCloud cloud = clouds.Items[i];
                    cmdUrl += string.Format("&addedClouds[{0}].Id={1}&addedClouds[{0}].IsLinked={2}", i, cloud.CloudId, cloud.IsLinked);
                }
            }

            if (m_firstSelElemType != null)
            {
                prodguid = ACHelper.GetProductGuid(m_firstSelElemType);
                cmdUrl += prodguid;

                ACBOPCClouds clouds = getBOPCClouds(m_firstSelElemType);
                if (clouds == null) return string.IsNullOrEmpty(prodguid) ? null : cmdUrl;
                for (int i = 0; i < clouds.Items.Count; i++)
                {
                    ACBOPCCloud cloud = clouds.Items[i];
                    cmdUrl += string.Format("&addedClouds[{0}].Id={1}&addedClouds[{0}].IsLinked={2}", i, cloud.CloudId, cloud.IsLinked);
                }
            }

            if (string.IsNullOrEmpty(prodguid)) return null;

            return cmdUrl;
        }

        private static void setBOPCList(ACBOPCClouds p_bopcClouds)
        {
            if (m_firstSelFInst == null && m_firstSelElemType == null) return;

            ACBOPCSchemaManager BOPCSchemaMgr = new ACBOPCSchemaManager();

            if (m_firstSelFInst != null)
            {
                ICollection<FamilyInstance> familyInstances = ACHelper.GetFamilyInstances(m_activeUIDoc, m_firstSelFInst.Symbol.Family);
                foreach (FamilyInstance familyInstance in familyInstances)
                    BOPCSchemaMgr.setBOPCInfoList(familyInstance, p_bopcClouds);
            }
            else if (m_firstSelElemType != null)
            {
                ICollection<Element> instances = ACHelper.GetInstances(m_activeUIDoc.Document, m_firstSelElemType);
                foreach (Element instance in instances)
                    BOPCSchemaMgr.setBOPCInfoList(instance, p_bopcClouds);
            }
        }

        public static ACBOPCClouds getBOPCClouds(Family p_family)
        {
            ACBOPCClouds bopcClouds = null;
            ACBOPCSchemaManager BOPCSchemaMgr = new ACBOPCSchemaManager();
            ICollection<FamilyInstance> familyInstances = ACHelper.GetFamilyInstances(m_activeUIDoc, p_family);
            foreach (FamilyInstance familyInstance in familyInstances)
            {
                bopcClouds = BOPCSchemaMgr.getBOPCClouds(familyInstance);
                if (bopcClouds != null) break;
            }

            return bopcClouds;
        }

        public static ACBOPCClouds getBOPCClouds(ElementType p_elemType)
        {
            ACBOPCClouds bopcClouds = null;
            ACBOPCSchemaManager BOPCSchemaMgr = new ACBOPCSchemaManager();
            ICollection<Element> instances = ACHelper.GetInstances(m_activeUIDoc.Document, p_elemType);
            foreach (Element instance in instances)
            {
                bopcClouds = BOPCSchemaMgr.getBOPCClouds(instance);
                if (bopcClouds != null) break;
            }

            return bopcClouds;
        }

        public static uint addBOPC(int p_bopcId)
        {
            m_update = false;

            uint ret = 1;

            if (m_firstSelFInst == null && m_firstSelElemType == null) return ret;

            ACBOPCProperties CloudProperties = GetCloudPropertesBOPC(null, p_bopcId);

            if (CloudProperties == null) return ret;

            ACBOPCCloud cloud = new ACBOPCCloud();
            cloud.CloudId = p_bopcId;
            try
            {
                cloud.LastModified = DateTime.Parse(CloudProperties.LastModified);
            }
            catch
            {
                cloud.LastModified = DateTime.Now;
            }
            try
            {
                cloud.EditionNumber = int.Parse(CloudProperties.EditionNumber);
            }
            catch
            {
                cloud.EditionNumber = 0;
            }

            ACBOPCClouds bopcclouds = null;
            if (m_firstSelFInst != null)
            {
                bopcclouds = getBOPCClouds(m_firstSelFInst.Symbol.Family);
            }
            else if (m_firstSelElemType != null)
            {
                bopcclouds = getBOPCClouds(m_firstSelElemType);
            }
            if (bopcclouds == null)
            {
                bopcclouds = new ACBOPCClouds();
            }

            // show progessbar dialog
            ProgressBar progressbar = new ProgressBar();
            progressbar.LoadingText = "Downloading Properties";
            progressbar.FinishText = "Download complete";
            progressbar.LoadingIcon = "icon-cloud-download";
            progressbar.Caption = "TaltaTor® Update";
            progressbar.ShowProgressbar();

            if (m_firstSelFInst != null)
            {
                Document famDoc = m_activeUIDoc.Document.EditFamily(m_firstSelFInst.Symbol.Family);

                progressbar.SetProgress(10);

                using (Transaction trans = new Transaction(m_activeUIDoc.Document, "addProperties"))
                {
                    trans.Start();

                    double progressBase = 10;
                    double progressDelta = 80.0 / CloudProperties.BOPCPropertyList.Count();
                    double finalprogressValue;

                    uint setResult = SetorUpdateCloudPropertiesBOPC(m_firstSelFInst.Symbol.Family, famDoc, CloudProperties, progressbar, progressBase, progressDelta, out finalprogressValue);

                    if (progressbar.IsClosed() || setResult != 0)
                    {
                        famDoc.Close(false);
                        trans.RollBack();
                    }
                    else
                    {
                        ReloadLibrary(famDoc);

                        cloud.Name = CloudProperties.VariableName;
                        bopcclouds.Items.Add(cloud);
                        setBOPCList(bopcclouds);

                        trans.Commit();

                        ret = 0;
                    }
                }

                progressbar.Finish();
            }
            else if (m_firstSelElemType != null)
            {
                progressbar.SetProgress(10);

                double progressBase = 10;
                double progressDelta = 80.0 / CloudProperties.BOPCPropertyList.Count();
                double finalprogressValue;

                using (Transaction trans = new Transaction(m_firstSelElemType.Document))
                {
                    trans.Start("Set or update Properties");

                    uint setResult = SetorUpdateCloudPropertiesBOPC(m_firstSelElemType, CloudProperties, progressbar, progressBase, progressDelta, out finalprogressValue);

                    if (progressbar.IsClosed() || setResult != 0)
                    {
                        trans.RollBack();
                    }
                    else
                    {
                        cloud.Name = CloudProperties.VariableName;
                        bopcclouds.Items.Add(cloud);
                        setBOPCList(bopcclouds);

                        trans.Commit();

                        ret = 0;
                    }
                }

                progressbar.Finish();
            }

            return ret;
        }

        public static uint linkBOPC(int p_bopcId, bool p_link)
        {
            m_update = false;

            using (Transaction trans = new Transaction(m_activeUIDoc.Document, "linkProperties"))
            {
                trans.Start();

                if (m_firstSelFInst == null)
                {
                    return 1;
                }
                else
                {
                    ACBOPCClouds clouds = getBOPCClouds(m_firstSelFInst.Symbol.Family);
                    foreach (ACBOPCCloud cloud in clouds.Items)
                    {
                        if (cloud.CloudId == p_bopcId)
                        {
                            cloud.IsLinked = p_link;
                        }
                    }
                    setBOPCList(clouds);
                }

                trans.Commit();
            }

            return 0;
        }

        public static uint UpdateCloudPropertiesBOPC(Family p_family, Document p_famDoc, string p_prodGuid, IList<int> p_cloudIdsToUpdate, IProgressBar p_progressBar)
        {
            m_update = true;

            using (Transaction trans = new Transaction(m_activeUIDoc.Document, "UpdateCloudPropertiesProperties"))
            {
                trans.Start();

                IList<ACBOPCProperties> ACBOPCPropsList = GetBOPCPropsToUpdate(p_family, p_prodGuid, p_cloudIdsToUpdate);
                if (ACBOPCPropsList == null || ACBOPCPropsList.Count == 0) return 0;

                IList<ACBOPCInstanceParameters> ACBOPCList = new List<ACBOPCInstanceParameters>();
                SavePropertiesBOPC(ACBOPCList, p_family, ACBOPCPropsList);

                IList<ACBOPCFamilyTypeParameters> ACBOPCTypeList = new List<ACBOPCFamilyTypeParameters>();
                SavePropertiesBOPC(ACBOPCTypeList, p_family, ACBOPCPropsList);

                p_progressBar.SetProgress(10);

                int paramCount = 0;
                foreach (ACBOPCProperties ACBOPCProps in ACBOPCPropsList)
                {
                    paramCount += ACBOPCProps.BOPCPropertyList.Count();
                }
                if (paramCount == 0) return 0;

                double progressBase = 10;
                double progressDelta = 80.0 / paramCount;
                double finalprogressValue = 0;

                foreach (ACBOPCProperties ACBOPCProps in ACBOPCPropsList)
                {
                    SetorUpdateCloudPropertiesBOPC(p_family, p_famDoc, ACBOPCProps, p_progressBar, progressBase, progressDelta, out finalprogressValue);
                    progressBase = finalprogressValue;
                }

                trans.Commit();
            }

            return 0;
        }

        internal static uint UpdateCloudPropertiesBOPC(ElementType p_elmty, string p_prodGuid, List<int> p_cloudIdsToUpdate, UpdateProgressBar p_progressBar)
        {
            m_update = true;

            using (Transaction trans = new Transaction(p_elmty.Document, "UpdateCloudPropertiesProperties"))
            {
                trans.Start();

                IList<ACBOPCProperties> ACBOPCPropsList = GetBOPCPropsToUpdate(p_elmty, p_prodGuid, p_cloudIdsToUpdate);
                if (ACBOPCPropsList == null || ACBOPCPropsList.Count == 0) return 0;

                IList<ACBOPCInstanceParameters> ACBOPCList = new List<ACBOPCInstanceParameters>();
                SavePropertiesBOPC(ACBOPCList, p_elmty, ACBOPCPropsList);

                IList<ACBOPCFamilyTypeParameters> ACBOPCTypeList = new List<ACBOPCFamilyTypeParameters>();
                SavePropertiesBOPC(ACBOPCTypeList, p_elmty, ACBOPCPropsList);

                p_progressBar.SetProgress(10);

                int paramCount = 0;
                foreach (ACBOPCProperties ACBOPCProps in ACBOPCPropsList)
                {
                    paramCount += ACBOPCProps.BOPCPropertyList.Count();
                }
                if (paramCount == 0) return 0;

                double progressBase = 10;
                double progressDelta = 80.0 / paramCount;
                double finalprogressValue = 0;

                foreach (ACBOPCProperties ACBOPCProps in ACBOPCPropsList)
                {
                    SetorUpdateCloudPropertiesBOPC(p_elmty, ACBOPCProps, p_progressBar, progressBase, progressDelta, out finalprogressValue);
                    progressBase = finalprogressValue;
                }

                trans.Commit();
            }

            return 0;
        }

        private static ACBOPCProperties GetCloudPropertesBOPC(string p_prodGuid, int p_bopcId)
        {
            ACBOPCProperties CloudProperties = null;

            string controller = Defined.API_POST_BOPC_INFO;
            string url = Defined.protocol + Defined.webapi + controller;
            string productguid;
            if (string.IsNullOrEmpty(p_prodGuid))
            {
                productguid = ACHelper.GetSelectedProductGuid(m_activeUIDoc);
            }
            else
            {
                productguid = p_prodGuid;
            }

            using (WebClient ws = new WebClient())
            {
                try
                {
                    ws.Encoding = System.Text.Encoding.UTF8;
                    ws.Headers.Add(System.Net.HttpRequestHeader.Authorization, Auth.GetBearer());
                    ws.Headers.Add(System.Net.HttpRequestHeader.ContentType, "application/json");

                    BOPCInfoRequest bopcInfoRequest = new BOPCInfoRequest();
                    bopcInfoRequest.CloudId = p_bopcId;
                    bopcInfoRequest.ProductGuid = productguid;

                    Uri address = new Uri(url);
                    BOPCInfoResponse bopcInfoResponse = JsonConvert.DeserializeObject<BOPCInfoResponse>(ws.UploadString(address, "POST", bopcInfoRequest.GetJson()));

                    CloudProperties = new ACBOPCProperties();

                    CloudProperties.EditionNumber = bopcInfoResponse.EditionNumber.ToString();
                    CloudProperties.LastModified = bopcInfoResponse.LastModified;
                    CloudProperties.Name = bopcInfoResponse.Name;
                    CloudProperties.VariableName = bopcInfoResponse.VariableName;
                    CloudProperties.VariableGuid = bopcInfoResponse.VariableGuid;
                    CloudProperties.BOPCPropertyList = new List<BOPCProperty>();
                    foreach (TaltaTor.Service.AppApi.Dto.BOPCProperty bopcProperty in bopcInfoResponse.Properties)
                    {
                        CloudProperties.BOPCPropertyList.Add(new BOPCProperty()
                        {
                            Editable = bopcProperty.Editable.ToString(),
                            IsRevitParameterInstance = bopcProperty.IsRevitParameterInstance.ToString(),
                            Name = bopcProperty.Name,
                            Type = bopcProperty.Type,
                            Value = bopcProperty.Value,
                            VariableName = bopcProperty.VariableName,
                            VariableGuid = bopcProperty.VariableGuid,
                            Visible = bopcProperty.Visible.ToString()
                        });
                    }
                }
                catch
                {
                    ErrorDialog errorDialog = new ErrorDialog();
                    errorDialog.Message = Config.NO_CONNECTION;
                    errorDialog.Display();
                    return null;
                }
            }

            return CloudProperties;
        }

        public class ACBOPCInstanceParameters
        {
            public Element Instance { get; set; }
            public Dictionary<string, string> ParamValues { get; set; }

            public ACBOPCInstanceParameters()
            {
                ParamValues = new Dictionary<string, string>();
            }
        }

        public class ACBOPCStoredParameter
        {
            public string Name;
            public string Value;
            public string Type;

            public ACBOPCStoredParameter()
            {
            }
        }

        public class ACBOPCFamilyTypeParameters
        {
            public string FamilyTypeName { get; set; }
            public Dictionary<string, ACBOPCStoredParameter> ParamValues { get; set; }

            public ACBOPCFamilyTypeParameters()
            {
                ParamValues = new Dictionary<string, ACBOPCStoredParameter>();
            }
        }

        private static void SavePropertiesBOPC(IList<ACBOPCInstanceParameters> p_params, Family p_family, IList<ACBOPCProperties> p_bopcPropertiesList)
        {
            ICollection<FamilyInstance> familyInstances = ACHelper.GetFamilyInstances(m_activeUIDoc, p_family);
            foreach (FamilyInstance familyInstance in familyInstances)
            {
                ACBOPCInstanceParameters para = new ACBOPCInstanceParameters();
                para.Instance = familyInstance;
                foreach (Parameter p in familyInstance.Parameters)
                {
                    bool success = false;
                    foreach (ACBOPCProperties ACBOPCPropertiesItem in p_bopcPropertiesList)
                    {
                        if (ACBOPCPropertiesItem != null)
                        {
                            foreach (BOPCProperty bopcProperty in ACBOPCPropertiesItem.BOPCPropertyList)
                            {
                                if (bopcProperty.Editable.IsEqualTo("false")) continue;

                                if (p.Definition.Name.Equals(bopcProperty.VariableName))
                                {
                                    success = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (success)
                    {
                        para.ParamValues.Add(p.Definition.Name, p.AsString());
                    }
                }
                if (para.ParamValues.Count != 0)
                {
                    p_params.Add(para);
                }
            }
        }

        private static void SavePropertiesBOPC(IList<ACBOPCInstanceParameters> p_params, ElementType p_type, IList<ACBOPCProperties> p_bopcPropertiesList)
        {
            ICollection<Element> instances = ACHelper.GetInstances(m_activeUIDoc.Document, p_type);
            foreach (Element instance in instances)
            {
                ACBOPCInstanceParameters para = new ACBOPCInstanceParameters();
                para.Instance = instance;
                foreach (Parameter p in instance.Parameters)
                {
                    bool success = false;
                    foreach (ACBOPCProperties ACBOPCPropertiesItem in p_bopcPropertiesList)
                    {
                        if (ACBOPCPropertiesItem != null)
                        {
                            foreach (BOPCProperty bopcProperty in ACBOPCPropertiesItem.BOPCPropertyList)
                            {
                                if (bopcProperty.Editable.IsEqualTo("false")) continue;

                                if (p.Definition.Name.Equals(bopcProperty.VariableName))
                                {
                                    success = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (success)
                    {
                        para.ParamValues.Add(p.Definition.Name, p.AsString());
                    }
                }
                if (para.ParamValues.Count != 0)
                {
                    p_params.Add(para);
                }
            }
        }

        private static void SavePropertiesBOPC(IList<ACBOPCFamilyTypeParameters> p_params, Family p_family, IList<ACBOPCProperties> p_bopcPropertiesList)
        {
            IList<FamilySymbol> symbols = p_family.ACGetSymbols(m_activeUIDoc.Document);
            foreach (FamilySymbol symbol in symbols)
            {
                ACBOPCFamilyTypeParameters para = new ACBOPCFamilyTypeParameters();
                para.FamilyTypeName = symbol.Name;
                foreach (Parameter p in symbol.Parameters)
                {
                    BOPCProperty findbopcProperty = null;
                    foreach (ACBOPCProperties ACBOPCPropertiesItem in p_bopcPropertiesList)
                    {
                        if (ACBOPCPropertiesItem != null)
                        {
                            foreach (BOPCProperty bopcProperty in ACBOPCPropertiesItem.BOPCPropertyList)
                            {
                                if (bopcProperty.Editable.IsEqualTo("false")) continue;

                                if (p.Definition.Name.Equals(bopcProperty.VariableName))
                                {
                                    findbopcProperty = bopcProperty;
                                    break;
                                }
                            }
                        }
                    }
                    if (findbopcProperty != null)
                    {
                        ACBOPCStoredParameter storedPara = new ACBOPCStoredParameter();
                        storedPara.Name = p.Definition.Name;
                        storedPara.Value = p.AsString();
                        storedPara.Type = findbopcProperty.Type;
                        para.ParamValues.Add(storedPara.Name, storedPara);
                    }
                }
                if (para.ParamValues.Count != 0)
                {
                    p_params.Add(para);
                }
            }
        }

        private static void SavePropertiesBOPC(IList<ACBOPCFamilyTypeParameters> p_params, ElementType p_elemty, IList<ACBOPCProperties> p_bopcPropertiesList)
        {
            ACBOPCFamilyTypeParameters para = new ACBOPCFamilyTypeParameters();
            para.FamilyTypeName = p_elemty.Name;
            foreach (Parameter p in p_elemty.Parameters)
            {
                BOPCProperty findbopcProperty = null;
                foreach (ACBOPCProperties ACBOPCPropertiesItem in p_bopcPropertiesList)
                {
                    if (ACBOPCPropertiesItem != null)
                    {
                        foreach (BOPCProperty bopcProperty in ACBOPCPropertiesItem.BOPCPropertyList)
                        {
                            if (bopcProperty.Editable.IsEqualTo("false")) continue;

                            if (p.Definition.Name.Equals(bopcProperty.VariableName))
                            {
                                findbopcProperty = bopcProperty;
                                break;
                            }
                        }
                    }
                }
                if (findbopcProperty != null)
                {
                    ACBOPCStoredParameter storedPara = new ACBOPCStoredParameter();
                    storedPara.Name = p.Definition.Name;
                    storedPara.Value = p.AsString();
                    storedPara.Type = findbopcProperty.Type;
                    para.ParamValues.Add(storedPara.Name, storedPara);
                }
            }
            if (para.ParamValues.Count != 0)
            {
                p_params.Add(para);
            }
        }

        private static void RestorePropertiesBOPC(IList<ACBOPCInstanceParameters> p_params)
        {
            foreach (ACBOPCInstanceParameters para in p_params)
            {
                Element instance = para.Instance;
                foreach (KeyValuePair<string, string> entry in para.ParamValues)
                {
                    Parameter p = instance.ACGetParameter(entry.Key);
                    if (p == null || entry.Value == null || string.IsNullOrEmpty(entry.Value)) continue;

                    switch (p.StorageType)
                    {
                        case StorageType.String:
                            p.Set(entry.Value);
                            break;
                        case StorageType.Double:
                            p.Set(entry.Value.ToDouble());
                            break;
                        case StorageType.Integer:
                            p.Set(Convert.ToInt64(entry.Value, CultureInfo.InvariantCulture));
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private static void RestorePropertiesBOPC(IList<ACBOPCFamilyTypeParameters> p_params, Document p_famdoc, Family p_family, IProgressBar p_progressBar, double p_progressValue, double p_progressDelta, out double p_progressValueEnd)
        {
            double progressValue = p_progressValue;

            using (Transaction trans = new Transaction(p_famdoc, "RestorePropertiesProperties"))
            {
                trans.Start();

                FamilyManager familyMgr = p_famdoc.FamilyManager;

                if (p_progressBar != null) p_progressBar.SetProgress(progressValue);

                foreach (ACBOPCFamilyTypeParameters para in p_params)
                {
                    if (p_progressBar.IsClosed()) break;

                    if (!familyMgr.CurrentType.Name.Equals(para.FamilyTypeName))
                    {
                        FamilyTypeSet famTypeset = familyMgr.Types;
                        foreach (FamilyType familyType in famTypeset)
                        {
                            if (familyType.Name.Equals(para.FamilyTypeName))
                            {
                                familyMgr.CurrentType = familyType;
                                break;
                            }
                        }
                    }

                    foreach (KeyValuePair<string, ACBOPCStoredParameter> entry in para.ParamValues)
                    {
                        if (p_progressBar.IsClosed()) break;

                        progressValue += p_progressDelta;

                        if (p_progressBar != null) p_progressBar.SetProgress(progressValue);

                        FamilyParameter p = familyMgr.get_Parameter(entry.Key);
                        if (p == null) continue;
                        string value = entry.Value.Value;
                        if (string.IsNullOrEmpty(value)) continue;

                        switch (p.StorageType)
                        {
                            case StorageType.String:
                                familyMgr.Set(p, value);
                                break;
                            case StorageType.Double:
                                familyMgr.Set(p, value.ToDouble());
                                break;
                            case StorageType.Integer:
                                familyMgr.Set(p, Convert.ToInt32(value));
                                break;
                            default:
                                break;
                        }
                    }
                }

                trans.Commit();
            }

            p_progressValueEnd = progressValue;
        }

        private static IList<ACBOPCProperties> GetBOPCPropsToUpdate(Family p_family, string p_prodGuid, IList<int> p_cloudIdsToUpdate)
        {
            IList<ACBOPCProperties> ACBOPCPropsList = new List<ACBOPCProperties>();

            ACBOPCClouds clouds = getBOPCClouds(p_family);
            if (clouds == null) return null;

            foreach (ACBOPCCloud cloud in clouds.Items)
            {
                if (p_cloudIdsToUpdate.Contains(cloud.CloudId))
                {
                    ACBOPCProperties CloudProperties = GetCloudPropertesBOPC(p_prodGuid, cloud.CloudId);
                    if (CloudProperties != null) ACBOPCPropsList.Add(CloudProperties);
                }
            }
            if (ACBOPCPropsList.Count == 0) return null;
            return ACBOPCPropsList;
        }

        private static IList<ACBOPCProperties> GetBOPCPropsToUpdate(ElementType p_elemType, string p_prodGuid, IList<int> p_cloudIdsToUpdate)
        {
            IList<ACBOPCProperties> ACBOPCPropsList = new List<ACBOPCProperties>();

            ACBOPCClouds clouds = getBOPCClouds(p_elemType);
            if (clouds == null) return null;

            foreach (ACBOPCCloud cloud in clouds.Items)
            {
                if (p_cloudIdsToUpdate.Contains(cloud.CloudId))
                {
                    ACBOPCProperties CloudProperties = GetCloudPropertesBOPC(p_prodGuid, cloud.CloudId);
                    if (CloudProperties != null) ACBOPCPropsList.Add(CloudProperties);
                }
            }
            if (ACBOPCPropsList.Count == 0) return null;
            return ACBOPCPropsList;
        }

        public static bool HasBOPCPropsToUpdate(Family p_family)
        {
            IList<ACBOPCProperties> ACBOPCPropsList = new List<ACBOPCProperties>();

            ACBOPCClouds clouds = getBOPCClouds(p_family);
            if (clouds == null) return false;

            if (ACBOPCPropsList.Count == 0) return false;
            return true;
        }

        private static uint SetorUpdateCloudPropertiesBOPC(Family p_family, Document p_famDoc, ACBOPCProperties p_bopcProps, IProgressBar p_progressBar, double p_progressValue, double p_progressDelta, out double p_progressValueEnd)
        {
            double progressValue = p_progressValue;
            uint ret = 0;

            using (Transaction trans = new Transaction(p_famDoc, "SetorUpdateCloudPropertiesProperties"))
            {
                ParametersModel BoParameterSettingsModel = TaltaTor.Config.Instance.GetParameterSettings();

                trans.Start();

                FamilyManager familyMgr = p_famDoc.FamilyManager;

                DefinitionGroup definitionGroup = ACHelper.SetSharedParametersFileAndCreateGroupIfDoesNotExist(p_famDoc);
                var definitions = definitionGroup.Definitions;

                if (p_progressBar != null)
                {
                    p_progressBar.SetProgress(progressValue);
                }

                try
                {
                    ACBOPCProperties ACBOPCPropsClone = (ACBOPCProperties)p_bopcProps.Clone();

                    BOPCProperty bopcProperty = new BOPCProperty();
                    string editionnumbername = ACHelper.GetCloudEditionNumberName(p_bopcProps.VariableName);
                    bopcProperty.VariableName = editionnumbername;
                    bopcProperty.Name = editionnumbername;
                    bopcProperty.Type = "Integer";
                    bopcProperty.Visible = "true";
                    bopcProperty.Editable = "true";
                    bopcProperty.Value = p_bopcProps.EditionNumber;
                    bopcProperty.IsRevitParameterInstance = "false";
                    ACBOPCPropsClone.BOPCPropertyList.Add(bopcProperty);

                    foreach (BOPCProperty bopcPropertyItem in ACBOPCPropsClone.BOPCPropertyList)
                    {
                        if (p_progressBar.IsClosed()) break;

                        progressValue += p_progressDelta;

                        if (p_progressBar != null)
                        {
                            p_progressBar.SetProgress(progressValue);
                        }
                        try
                        {
                            if (bopcPropertyItem.Visible.IsEqualTo("false")) continue;

                            ACParameter parameter = new ACParameter();
                            parameter.RevitName = bopcPropertyItem.VariableName;
                            parameter.VariableName = bopcPropertyItem.VariableName;
                            parameter.VariableGuid = bopcPropertyItem.VariableGuid.ToString();
                            parameter.BIMParameterName = bopcPropertyItem.VariableName;
                            parameter.VariableType = bopcPropertyItem.Type;
                            if (bopcPropertyItem.Type.Equals("Url", StringComparison.InvariantCultureIgnoreCase))
                            {
                                parameter.VariableType = "Text";
                                parameter.Modifier = "Url";
                            }
                            parameter.BIMParameterValue = bopcPropertyItem.Value;
                            if (string.IsNullOrEmpty(parameter.BIMParameterValue)) parameter.BIMParameterValue = string.Empty;

                            if (!ACHelper.IsValidParameters(parameter.RevitName))
                                continue;

                            ExternalDefinition externalDefinition = (ExternalDefinition)definitions.SingleOrDefault(d => d.Name == parameter.RevitName);

                            if (externalDefinition == null || bopcPropertyItem.VariableGuid != Guid.Empty && externalDefinition.GUID != bopcPropertyItem.VariableGuid)
                            {
                                externalDefinition = (ExternalDefinition)ACHelper.CreateSharedParametersDefinitionIfDoesNotExist(p_famDoc.Application.SharedParametersFilename, parameter, definitionGroup, BoParameterSettingsModel);
                            }

                            if (externalDefinition == null)
                                continue;

                            bool islocked = bopcPropertyItem.Editable.IsEqualTo("false");
                            bool isInstanceParam = bopcPropertyItem.IsRevitParameterInstance.IsEqualTo("true");

                            FamilyParameter familyParameter = familyMgr.get_Parameter(parameter.RevitName);

                            if (familyParameter == null)
                            {
                                familyParameter = familyMgr.AddParameter(externalDefinition, BuiltInParameterGroup.PG_TEXT, isInstanceParam);
                                if (!string.IsNullOrEmpty(parameter.BIMParameterValue)) ACHelper.SetParameterValue(familyMgr, familyParameter, parameter, null);
                            }

                            if (familyParameter == null) continue;

                            if (editionnumbername.Equals(parameter.RevitName) && !string.IsNullOrEmpty(parameter.BIMParameterValue)) ACHelper.SetParameterValue(familyMgr, familyParameter, parameter, null);

                            if (islocked)
                            {
                                FamilyTypeSet familyTypes = familyMgr.Types;
                                foreach (FamilyType familyType in familyTypes)
                                {
                                    if (familyMgr.CurrentType != familyType) { familyMgr.CurrentType = familyType; }

                                    if (!parameter.VariableType.Equals("Text"))
                                    {
                                        familyMgr.SetParameterLocked(familyParameter, true);
                                    }
                                    else
                                    {
                                        familyMgr.SetFormula(familyParameter, "\"" + parameter.BIMParameterValue + "\"");
                                    }
                                }
                            }
                        }
                        catch { ret = 1; }
                    }
                }
                catch (Exception)
                {
                    ret = 1;
                }

                trans.Commit();
            }

            p_progressValueEnd = progressValue;

            return ret;
        }

        private static uint SetorUpdateCloudPropertiesBOPC(ElementType p_elemType, ACBOPCProperties p_bopcProps, IProgressBar p_progressBar, double p_progressValue, double p_progressDelta, out double p_progressValueEnd)
        {
            ICollection<Element> instances = ACHelper.GetInstances(p_elemType.Document, p_elemType);

            double progressValue = p_progressValue;
            uint ret = 0;

            DefinitionGroup definitionGroup = ACHelper.SetSharedParametersFileAndCreateGroupIfDoesNotExist(p_elemType.Document);
            var definitions = definitionGroup.Definitions;

            if (p_progressBar != null)
            {
                p_progressBar.SetProgress(progressValue);
            }

            try
            {
                ACBOPCProperties ACBOPCPropsClone = (ACBOPCProperties)p_bopcProps.Clone();

                BOPCProperty bopcProperty = new BOPCProperty();
                string editionnumbername = ACHelper.GetCloudEditionNumberName(p_bopcProps.VariableName);
                bopcProperty.VariableName = editionnumbername;
                bopcProperty.Name = editionnumbername;
                bopcProperty.Type = "Integer";
                bopcProperty.Visible = "true";
                bopcProperty.Editable = "true";
                bopcProperty.Value = p_bopcProps.EditionNumber;
                bopcProperty.IsRevitParameterInstance = "false";
                ACBOPCPropsClone.BOPCPropertyList.Add(bopcProperty);

                foreach (BOPCProperty BOPCProp in ACBOPCPropsClone.BOPCPropertyList)
                {
                    if (p_progressBar.IsClosed()) break;

                    progressValue += p_progressDelta;

                    if (p_progressBar != null)
                    {
                        p_progressBar.SetProgress(progressValue);
                    }

                    if (BOPCProp.Visible.IsEqualTo("false")) continue;

                    ACParameter parameter = new ACParameter();
                    parameter.RevitName = BOPCProp.VariableName;
                    parameter.VariableName = BOPCProp.VariableName;
                    parameter.VariableGuid = BOPCProp.VariableGuid.ToString();
                    parameter.BIMParameterName = BOPCProp.VariableName;
                    parameter.VariableType = BOPCProp.Type;
                    if (BOPCProp.Type.Equals("Url", StringComparison.InvariantCultureIgnoreCase))
                    {
                        parameter.VariableType = "Text";
                        parameter.Modifier = "Url";
                    }
                    parameter.BIMParameterValue = BOPCProp.Value;
                    if (string.IsNullOrEmpty(parameter.BIMParameterValue)) parameter.BIMParameterValue = string.Empty;

                    if (ACHelper.IsValidParameters(parameter.RevitName))
                    {
                        TaltaTor.Models.BoParameterModel paramModel = new TaltaTor.Models.BoParameterModel(
                            parameter.RevitName,
                            Constants.TALTATOR_SP_GROUP_NAME,
                            ACHelper.GetParameterType(parameter),
                            p_elemType.Category.ToBuiltinCategory(),
                            ACHelper.GetParameterGroup(parameter),
                            true, true);

                        bool isInstanceParam = BOPCProp.IsRevitParameterInstance.IsEqualTo("true");

                        if (isInstanceParam && (instances.Count > 0))
                        {
                            paramModel.IsInstanceParameter = true;

                            // Create parameter if the first instance doesn't have such
                            if (instances.First().GetParameterByName(parameter.RevitName) == null)
                            {
                                TaltaTor.Library.ParameterUtils.CreateParameter(p_elemType.Document.GetUiApplication(),
                                    paramModel, false);
                            }

                            foreach (var inst in instances)
                            {
                                var p = inst.GetParameterByName(parameter.RevitName);
                                if (p != null)
                                    TaltaTor.Library.ParameterUtils.SetParameter(p, parameter.BIMParameterValue);
                            }
                        }
                        else
                        {
                            paramModel.IsInstanceParameter = false;
                            var p = p_elemType.GetParameterByName(parameter.RevitName);
                            if (p == null)
                            {
                                TaltaTor.Library.ParameterUtils.CreateParameter(p_elemType.Document.GetUiApplication(), paramModel, false);
                                p = p_elemType.GetParameterByName(parameter.RevitName);
                            }
                            if (p != null)
                                TaltaTor.Library.ParameterUtils.SetParameter(p, parameter.BIMParameterValue);
                        }
                    }
                }
            }
            catch (Exception)
            {
                ret = 1;
            }

            p_progressValueEnd = progressValue;

            return ret;
        }

        private static void ReloadLibrary(string p_pathName)
        {
            Family family;
            m_activeUIDoc.Document.LoadFamily(p_pathName, new FamilyOption(), out family);
        }

        private static void ReloadLibrary(Document p_famdoc)
        {
            ACHelper.CheckModelDir();

            string pathName = p_famdoc.PathName;
            if (!string.IsNullOrEmpty(pathName))
            {
                p_famdoc.Close(true);
            }
            else
            {
                pathName = TaltaTor.Config.Instance.ModelFolder + p_famdoc.Title;

                if (File.Exists(pathName))
                {
                    File.Delete(pathName);
                }

                p_famdoc.SaveAs(pathName);
                p_famdoc.Close(false);
            }

            ReloadLibrary(pathName);
        }
    }
}
