/*
 * Pushes edits made in ArcMap on WFS-backed feature layers back to the WFS server, driven by
 * editor events. Starting an edit session maps each feature class to its WFS layer extension and
 * sets a flag saying whether the edit workspace holds any of them. The session handlers below
 * check that flag before doing anything. While editing, it records the GmlId of each deleted
 * feature, stamps connect, project and date fields on new features, and warns about curved
 * geometry. On a save, BeforeStopEditing reads the session's inserted, deleted and updated OIDs;
 * OnStopEditing then builds WFS Insert, Delete and Update XML for each feature class, sends it as
 * one transaction under a timeout, reports the result, and writes returned resource IDs into
 * GmlId.
 */
using WeltaTo.ArcGisUtility;
using WeltaTo.ImageConnect.Layers;
using WeltaTo.ImageConnect.Services;
using WeltaTo.OGCUtility.OGC;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using GalaSoft.MvvmLight.Ioc;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace WeltaTo.ImageConnect
{
    /// <summary>
    /// Holds the OIDs of one feature class's inserts, deletes and updates for a single save.
    /// BeforeStopEditing fills it and OnStopEditing reads it. The constructor starts with empty
    /// lists, but BeforeStopEditing replaces all three.
    /// </summary>
    internal class FeatureClassEdits
    {
        public List<int> InsertedFeatures;
        public List<int> DeletedFeatures;
        /// <summary>
        /// Each entry pairs an OID with its changed field indexes, and those indexes are passed on
        /// to CreateWfsUpdateFromFeature.
        /// </summary>
        public List<UpdatedFeature> UpdatedFeatures;

        public FeatureClassEdits()
        {
            InsertedFeatures = new List<int>();
            DeletedFeatures = new List<int>();
            UpdatedFeatures = new List<UpdatedFeature>();
        }
    }
 
    public partial class WfsEditorExtension : ESRI.ArcGIS.Desktop.AddIns.Extension
    {
        private static readonly ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Insert XML matches these names under the DgNs namespace, but the update path compares
        /// literal "dg:"-prefixed strings, so renaming a constant here does not change update
        /// handling.
        /// </summary>
        private const string connectIdField = "connect_id";
        private const string projectIdField = "project_id";
        private const string catalogIdField = "catalog_id";
        private const string createDateField = "create_date";
        private const string modifyDateField = "modify_date";

        /// <summary>
        /// How long each feature class's transaction may run before the save treats it as timed
        /// out; 30 seconds unless changed.
        /// </summary>
        public TimeSpan WfsTransactionTimeout = new TimeSpan(0, 0, 30);

        /// <summary>
        /// Set in Events_OnStartEditing; the delete, create, change and stop handlers return at
        /// once while it is false.
        /// </summary>
        private Boolean editWorkspaceHasWfsLayers;
        /// <summary>
        /// Feature class to (OID to GmlId), captured when a feature is deleted. At save time only
        /// deleted OIDs found here produce a WFS Delete.
        /// </summary>
        private Dictionary<IFeatureClass, Dictionary<int, String>> deletedFeatures;
        /// <summary>
        /// Rebuilt on each save by BeforeStopEditing and read by OnStopEditing; nothing assigns it
        /// in Events_OnStartEditing.
        /// </summary>
        private Dictionary<IFeatureClass, FeatureClassEdits> featureClassEdits;
        /// <summary>
        /// Only feature classes found in this map produce WFS transactions; BeforeStopEditing and
        /// OnStopEditing both depend on it.
        /// </summary>
        private Dictionary<IFeatureClass, ArcGisWfsLayer> featureClassToWfsLayer;

        public WfsEditorExtension()
        {
        }

        /// <summary>
        /// Unregisters the editor event handlers, then registers them.
        /// </summary>
        protected override void OnStartup()
        {
            logger.Info("Editor OnStartup");
            UnregisterEvents();
            RegisterEvents();
        }

        /// <summary>
        /// Resolved from the SimpleIoc default container on every call rather than cached.
        /// </summary>
        LayerApplicationService GetLayerApplicationService()
        {
            return SimpleIoc.Default.GetInstance<LayerApplicationService>();
        }

        /// <summary>
        /// Resets the deleted-feature and layer maps for the new session and decides whether this
        /// session involves WFS layers at all.
        /// </summary>
        private void Events_OnStartEditing()
        {
            logger.Info("Editor OnStartEditing");
            deletedFeatures = new Dictionary<IFeatureClass, Dictionary<int, string>>();
            featureClassToWfsLayer = new Dictionary<IFeatureClass, ArcGisWfsLayer>();

            // Store mapping from feature classes to their corresponding WFS layers.
            foreach (var layer in ArcMap.Document.FocusMap.FindLayerByType<IFeatureLayer>())
            {
                // Only layers carrying an ArcGisWfsLayer extension are recorded; if two layers
                // share a feature class, the later one overwrites the earlier entry.
                var wfsLayer = layer.GetLayerExtension<ArcGisWfsLayer>();
                if (wfsLayer != null)
                {
                    featureClassToWfsLayer[layer.FeatureClass] = wfsLayer;
                }
            }

            // The flag becomes true as soon as one feature class in the edit workspace is a mapped
            // WFS class; the loop stops there.
            editWorkspaceHasWfsLayers = false;
            IEnumDataset datasets = ArcMap.Editor.EditWorkspace.get_Datasets(esriDatasetType.esriDTFeatureClass);
            datasets.Reset();
            // Next returns null once the enumeration is exhausted; the Reset call starts it from
            // the first dataset.
            for (IDataset dataset; (dataset = datasets.Next()) != null;)
            {
                // We only want to record which features are deleted if we are currently editing WFS layers.
                // This saves us a little time/memory in the case where we're editing non-service layers.
                IFeatureClass featClass = dataset as IFeatureClass;
                if (featClass != null && featureClassToWfsLayer.ContainsKey(featClass))
                {
                    editWorkspaceHasWfsLayers = true;
                    break;
                }
            }

            if (!editWorkspaceHasWfsLayers)
                logger.Info("Edit workspace does not contain WFS layers");
        }

        /// <summary>
        /// Captures the GmlId of a feature while it can still be read, so a WFS Delete can be built
        /// for it at save time. Non-feature objects and layers without a WFS extension are ignored.
        /// </summary>
        private void Events_OnDeleteFeature(IObject obj)
        {
            logger.Info("Editor OnDeleteFeature");

            if (!editWorkspaceHasWfsLayers)
                return;

            IFeature feature = obj as IFeature;
            if (feature == null)
                return;

            IFeatureClass featureClass = feature.Class as IFeatureClass;
            
            var featureLayers = ArcMap.Document.FocusMap.FindLayerByType<IFeatureLayer>();
            // The first feature layer in the focus map whose feature class matches is taken as the
            // edited layer.
            var layer              = featureLayers.Where(f => f.FeatureClass == featureClass).FirstOrDefault();
            if (layer == null)
            {
                logger.Info("Could not determine layer that is currently being edited.");
                return;
            }
            var wfsLayer = layer.GetLayerExtension<ArcGisWfsLayer>();
            if (wfsLayer == null)
            {
                logger.Info("Currently edited layer is not a WFS layer, skipping it.");
                return;
            }

            // The field index comes from the WFS layer's feature class but is used to read the
            // deleted feature itself.
            int gmlIdFieldIndex = wfsLayer.FeatureClass.Fields.FindField("GmlId");
            if (gmlIdFieldIndex == -1)
            {
                logger.Info("Feature doesn't have expected GML ID field: GmlId");
                return;
            }
            // The "as string" cast yields null when the stored value is not a string, for example
            // DBNull.
            string gmlId = feature.get_Value(gmlIdFieldIndex) as string;
            
            // The inner map is created when a class sees its first delete; keying by OID means
            // deleting the same OID twice keeps the later GmlId.
            Dictionary<int, String> featureClassDeletedFeatures = null;
            if (!deletedFeatures.TryGetValue(featureClass, out featureClassDeletedFeatures))
            {
                featureClassDeletedFeatures = new Dictionary<int, string>();
                deletedFeatures[featureClass] = featureClassDeletedFeatures;
            }
            featureClassDeletedFeatures[feature.OID] = gmlId;
        }

        /// <summary>
        /// Stamps connect ID, project ID, create date and modify date on a new feature, skipping
        /// any field the class lacks, then warns if its geometry is curved. Insert XML built at
        /// save time sets these values again.
        /// </summary>
        private void Events_OnCreateFeature(IObject obj)
        {
            logger.Info("Editor OnCreateFeature");

            if (!editWorkspaceHasWfsLayers)
                return;

            LayerApplicationService layerApplicationService = GetLayerApplicationService();

            IFeature feature = obj as IFeature;
            if (feature == null)
                return;

            // Set Connect ID, Project ID, Create Date and Modify Date on feature
            int fieldIndex = feature.Fields.FindField(connectIdField);
            if (fieldIndex != -1)
                feature.set_Value(fieldIndex, ViewModel.ConnectionSettingsViewModel.ConnectId);
            fieldIndex = feature.Fields.FindField(projectIdField);
            if (fieldIndex != -1)
                feature.set_Value(fieldIndex, layerApplicationService.InclusionAreaProjectId);

            // Read once so create_date and modify_date get the same UTC time.
            DateTime now = DateTime.UtcNow;
            fieldIndex = feature.Fields.FindField(createDateField);
            if (fieldIndex != -1)
                feature.set_Value(fieldIndex, now);
            fieldIndex = feature.Fields.FindField(modifyDateField);
            if (fieldIndex != -1)
                feature.set_Value(fieldIndex, now);

            // Only a warning; the feature stays. The save path skips curved features separately.
            CheckLinearGeometry(feature);
        }


        /// <summary>
        /// Re-checks geometry after each change so the user is warned before saving.
        /// </summary>
        void Events_OnChangeFeature(IObject obj)
        {
            if (!editWorkspaceHasWfsLayers)
                return;

            IFeature feature = obj as IFeature;
            if (feature != null)
            {
                CheckLinearGeometry(feature);
            }
        }

        /// <summary>
        /// Any exception from collecting changes is shown in a dialog instead of propagating into
        /// the editor.
        /// </summary>
        private void Events2_BeforeStopEditing(Boolean save)
        {
            logger.Info("BeforeStopEditing.  Save=" + save);

            if (!editWorkspaceHasWfsLayers)
                return;

            try
            {
                BeforeStopEditing(save);
            }
            catch (Exception ex)
            {
                WeltaTo.ImageConnect.View.ExceptionDialog.DisplayDialog("Exception before stopping editing session.", ex);
            }
        }

        /// <summary>
        /// For each WFS-backed feature class, lists the OIDs inserted, deleted and updated within
        /// this edit session. This must run before the session ends, because OnStopEditing reads
        /// featureClassEdits afterwards. Cancelling returns here without rebuilding the dictionary.
        /// </summary>
        private void BeforeStopEditing(Boolean save)
        {
            if (!save)
                return;

            featureClassEdits = new Dictionary<IFeatureClass, FeatureClassEdits>();

            IWorkspaceEdit2 workspaceEdit = ArcMap.Editor.EditWorkspace as IWorkspaceEdit2;
            if (workspaceEdit == null)
                throw new Exception("Cannot fetch data changes in edit session on this workspace.");

            // Within-session changes cover only differences made since editing started.
            IDataChangesEx dataChanges = workspaceEdit.get_EditDataChanges(esriEditDataChangesType.esriEditDataChangesWithinSession);
            
            IEnumDataset datasets = ArcMap.Editor.EditWorkspace.get_Datasets(esriDatasetType.esriDTFeatureClass);
            datasets.Reset();
            for (IDataset dataset; (dataset = datasets.Next()) != null; )
            {
                IFeatureClass fc = dataset as IFeatureClass;
                if (fc != null && featureClassToWfsLayer.ContainsKey(fc))
                {
                    FeatureClassEdits edits = new FeatureClassEdits();
                    // Changes are looked up by dataset name, not by feature class object.
                    IFIDSet inserts = dataChanges.get_ChangedIDs(dataset.Name, esriDifferenceType.esriDifferenceTypeInsert);
                    edits.InsertedFeatures = inserts.IFIDSetToList();
                    IFIDSet deletes = dataChanges.get_ChangedIDs(dataset.Name, esriDifferenceType.esriDifferenceTypeDeleteNoChange);
                    edits.DeletedFeatures = deletes.IFIDSetToList();
                    IDifferenceCursorEx updates = dataChanges.ExtractEx(dataset.Name, esriDifferenceType.esriDifferenceTypeUpdateNoChange);
                    int oid = -1;
                    IRow rowOld = null;
                    IRow rowNew = null;
                    ILongArray changedFieldIndexes = null;
                    List<UpdatedFeature> updatedFeatures = new List<UpdatedFeature>();
                    while(true)
                    {
                        updates.Next(out oid, out rowOld, out rowNew, out changedFieldIndexes);
                        // Next reports an OID of -1 once no updated rows remain.
                        if (oid == -1)
                            break;
                        // Only rows that report changed field indexes become updates.
                        if (changedFieldIndexes != null)
                        {
                            UpdatedFeature updatedFeature = new UpdatedFeature
                            {
                                Oid = oid,
                                ModifiedFieldIndexes = changedFieldIndexes.ILongArrayToList()
                            };
                            updatedFeatures.Add(updatedFeature);
                        }
                    }
                    edits.UpdatedFeatures = updatedFeatures;
                    featureClassEdits[fc] = edits;
                }
            }
        }

        /// <param name="save">Changes should be saved</param>
        private void Events_OnStopEditing(Boolean save)
        {
            logger.Info("Editor OnStopEditing");

            if (!editWorkspaceHasWfsLayers)
                return;

            try
            {
                OnStopEditing(save);
            }
            catch (Exception ex)
            {
                WeltaTo.ImageConnect.View.ExceptionDialog.DisplayDialog("Exception while stopping editing session.", ex);
            }
        }

        /// <summary>
        /// Builds one WFS transaction per edited feature class and sends it. Each class is handled
        /// on its own: an empty list, a timeout or a server exception report shows a message and
        /// moves on to the next class. A thrown exception stops the remaining classes, and
        /// Events_OnStopEditing shows it in a dialog.
        /// </summary>
        private void OnStopEditing(Boolean save)
        {
            if (!save)
                return;

            LayerApplicationService layerApplicationService = GetLayerApplicationService();

            foreach (KeyValuePair<IFeatureClass, FeatureClassEdits> edit in featureClassEdits)
            {
                IFeatureClass featureClass = edit.Key;
                FeatureClassEdits featureClassEdit = edit.Value;

                ArcGisWfsLayer layer = null;
                // Every key in featureClassEdits came from this map during BeforeStopEditing, so a
                // miss here means the two are out of step.
                if (!featureClassToWfsLayer.TryGetValue(featureClass, out layer))
                    throw new Exception("Could not get WFS information for feature class " + ((IDataset)featureClass).Name);

                List<XElement> wfsTransactions = new List<XElement>();

                int insertCount = 0;
                int updateCount = 0;
                int deleteCount = 0;

                DateTime now = DateTime.UtcNow;
                // The "s" format gives yyyy-MM-ddTHH:mm:ss with no time-zone marker, even though
                // the value is UTC.
                String nowISO = now.ToString("s");

                foreach (int oid in featureClassEdit.InsertedFeatures)
                {
                    IFeature feature = featureClass.GetFeature(oid);
                    // The XML is built before the geometry check; for a curved feature it is
                    // simply discarded and not counted.
                    XElement wfsInsert = layer.CreateWfsInsertFromFeature(feature);


                    // Insert will fail if the geometry contains any curved segments 
                    if (!WeltaTo.ArcGisUtility.Geometry.GeometryHasAllLineSegments(feature.Shape))
                    {
                        MessageBox.Show("New feature has nonlinear segment and will not be saved", "Error", MessageBoxButton.OK);
                        continue;
                    }
                    // attach project IDs to each wfsInsert that is done.


                    XName featurePath = Namespaces.DgNs + layer.OgcWfsLayer.FeatureTypeName;
                    // The insert must contain a child named after the layer's feature type in the
                    // DgNs namespace; otherwise the exception aborts every remaining class.
                    XElement element = wfsInsert.Element(featurePath);
                    if (element == null)
                        throw new Exception("Insert transaction does not have child element " + featurePath.ToString());
                    // Descendants reaches nested elements, and matching values are overwritten
                    // whatever OnCreateFeature stored on the feature.
                    foreach (XElement attribute in element.Descendants())
                    {
                        if (attribute.Name == Namespaces.DgNs + connectIdField)
                            attribute.Value = ViewModel.ConnectionSettingsViewModel.ConnectId;                            
                        else if (attribute.Name == Namespaces.DgNs + createDateField)
                            attribute.Value = nowISO;
                        else if (attribute.Name == Namespaces.DgNs + modifyDateField)
                            attribute.Value = nowISO;
                        else if (attribute.Name == Namespaces.DgNs + projectIdField)
                            attribute.Value = layerApplicationService.InclusionAreaProjectId;
                    }


                    wfsTransactions.Add(wfsInsert);
                    ++insertCount;
                }

                Dictionary<int, string> featureClassDeletedFeatures;
                // Only deleted OIDs whose GmlId was captured in Events_OnDeleteFeature are sent.
                // For example, deletes [5, 9] with only {5: id} captured produce a single Delete,
                // and deleteCount is 1.
                if (deletedFeatures.TryGetValue(featureClass, out featureClassDeletedFeatures))
                {
                    foreach (int deletedOid in featureClassEdit.DeletedFeatures)
                    {
                        string gmlId;
                        if (featureClassDeletedFeatures.TryGetValue(deletedOid, out gmlId))
                        {
                            XElement wfsDelete = layer.CreateWfsDeleteFromGmlId(gmlId);
                            wfsTransactions.Add(wfsDelete);
                            ++deleteCount;
                        }
                    }
                }

                foreach (UpdatedFeature updatedFeature in featureClassEdit.UpdatedFeatures)
                {
                    IFeature feature = featureClass.GetFeature(updatedFeature.Oid);
                    // The changed field indexes from BeforeStopEditing go along with the feature.
                    XElement wfsUpdate = layer.CreateWfsUpdateFromFeature(feature, updatedFeature.ModifiedFieldIndexes);


                    if (!WeltaTo.ArcGisUtility.Geometry.GeometryHasAllLineSegments(feature.Shape))
                    {
                        MessageBox.Show("Updated feature has nonlinear segment and will not be saved", "Error", MessageBoxButton.OK);
                        continue;
                    }

                    
                    // Records whether the update already sets modify_date, so the value is stamped
                    // but not added twice.
                    Boolean hasModifyDate = false;
                    // iterate through properties, deleting connect_id and create_date; updating modify_date
                    foreach (XElement prop in wfsUpdate.Descendants(Namespaces.WfsNs + "Property").ToList())
                    {
                        var valueRef = prop.Descendants(Namespaces.WfsNs + "ValueReference").FirstOrDefault();
                        var value = prop.Descendants(Namespaces.WfsNs + "Value").FirstOrDefault();

                        if (value != null && valueRef != null)
                        {
                            // connect_id and create_date are dropped from updates, so only inserts
                            // set them.
                            if (valueRef.Value == "dg:connect_id" || valueRef.Value == "dg:create_date")
                            {
                                prop.Remove();
                            }
                            else if (valueRef.Value == "dg:modify_date")
                            {
                                hasModifyDate = true;
                                value.Value = nowISO;
                            }
                        }

                    }
                    // An update left with no Property elements is dropped and not counted. For
                    // example, an edit that changed only create_date ends up with zero properties.
                    // Otherwise modify_date is appended when it was not already present.
                    if (wfsUpdate.Descendants(Namespaces.WfsNs + "Property").Count() != 0)
                    {
                        if (!hasModifyDate)
                        {
                            wfsUpdate.Add(new XElement(Namespaces.WfsNs + "Property",
                                new XElement(Namespaces.WfsNs + "ValueReference", "dg:modify_date"),
                                new XElement(Namespaces.WfsNs + "Value", nowISO)));
                        }
                        wfsTransactions.Add(wfsUpdate);
                        ++updateCount;
                    }
                }

                // With no transactions for this class, the user is told nothing was saved and the
                // next class is processed.
                if (wfsTransactions.Count == 0)
                {
                    MessageBox.Show("No features were saved", "Message", MessageBoxButton.OK);
                    continue;
                }

                CancellationTokenSource timeoutSource = new CancellationTokenSource();
                Task timeoutTask = TaskEx.Delay(WfsTransactionTimeout);
                Task<object> transactionTask = layerApplicationService.ExecuteWfsTransaction(wfsTransactions, timeoutSource.Token);
                // Races the transaction against a delay; reading Result blocks this thread until
                // one of the two tasks finishes.
                Task firstToComplete = TaskEx.WhenAny(timeoutTask, transactionTask).Result;
                if (firstToComplete == timeoutTask)
                {
                    // The token is signalled, but the server may already have applied the changes,
                    // so the message says they "may not" have been saved.
                    timeoutSource.Cancel();
                    MessageBox.Show("WFS transaction timed out!  Your changes may not have been saved to WFS!", "Error");
                    continue;
                }

                // The service returns either an ExceptionReport or a TransactionResponse; any
                // other type is thrown as unrecognized.
                object resultObject = transactionTask.Result;
                if (resultObject is ExceptionReport)
                {
                    ExceptionReportDialog(resultObject as ExceptionReport);
                    continue;
                }
                TransactionResponse wfsTransactionResponse = resultObject as TransactionResponse;
                if (wfsTransactionResponse == null)
                {
                    throw new Exception("WFS result is unrecognized type " + resultObject.GetType().Name);
                }

                // insertCount, deleteCount and updateCount count only the operations actually
                // sent, so they match what the server should report.
                TransactionResponseDialog(wfsTransactionResponse, insertCount, deleteCount, updateCount);
                if (wfsTransactionResponse.InsertResults != null && wfsTransactionResponse.InsertResults.Features != null)
                {
                    int gmlIdIndex = featureClass.Fields.FindField("GmlId");
                    if (gmlIdIndex != -1)
                    {
                        foreach (WeltaTo.OGCUtility.OGC.Feature feature in wfsTransactionResponse.InsertResults.Features)
                        {
                            // A result is skipped when its rid is "none" (case-insensitive) or its
                            // handle is empty. The handle is parsed as the local OID whose GmlId
                            // gets the server's rid.
                            if (string.Compare(feature.ResourceId.rid, "none", true) != 0 && !String.IsNullOrEmpty(feature.Handle))
                            {
                                int oid;
                                if (Int32.TryParse(feature.Handle, out oid))
                                {
                                    IFeature newFeature = featureClass.GetFeature(oid);
                                    newFeature.set_Value(gmlIdIndex, feature.ResourceId.rid);
                                    newFeature.Store();
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void OnShutdown()
        {
            logger.Info("Editor OnShutdown");
            UnregisterEvents();
        }

        /// <summary>
        /// Compares the server's inserted, deleted and updated totals with the counts sent. Any
        /// mismatch switches to error wording that shows the expected figures, e.g. "Features
        /// inserted:  2 (Expected 3)".
        /// </summary>
        private void TransactionResponseDialog(WeltaTo.OGCUtility.OGC.TransactionResponse response, int expectedInserts, int expectedDeletes, int expectedUpdates)
        {
            Boolean insertCorrect = response.TransactionSummary.TotalInserted == expectedInserts;
            Boolean deleteCorrect = response.TransactionSummary.TotalDeleted == expectedDeletes;
            Boolean updateCorrect = response.TransactionSummary.TotalUpdated == expectedUpdates;

            Boolean everythingWorked = insertCorrect && deleteCorrect && updateCorrect;

            StringBuilder b = new StringBuilder();

            if (everythingWorked)
            {
                b.AppendLine("WFS transaction completed successfully.");
                b.AppendLine();

                b.AppendLine("Features inserted:  " + response.TransactionSummary.TotalInserted);
                b.AppendLine("Features updated:   " + response.TransactionSummary.TotalUpdated);
                b.AppendLine("Features deleted:   " + response.TransactionSummary.TotalDeleted);                
            }
            else
            {
                b.AppendLine("WFS transaction encountered errors.");
                b.AppendLine();

                b.AppendFormat("Features inserted:  {0} (Expected {1})", response.TransactionSummary.TotalInserted, expectedInserts);
                b.AppendLine();
                b.AppendFormat("Features updated:   {0} (Expected {1})", response.TransactionSummary.TotalUpdated, expectedUpdates);
                b.AppendLine();
                b.AppendFormat("Features deleted:   {0} (Expected {1})", response.TransactionSummary.TotalDeleted, expectedDeletes);
                b.AppendLine();
            }

            MessageBox.Show(b.ToString(), "WFS Transaction Results", MessageBoxButton.OK);
        }

        /// <summary>
        /// Lists every OGC exception in the report. The code prefix is left out for
        /// NoApplicableCode, the first text line follows the code, and later lines are indented
        /// four spaces.
        /// </summary>
        private void ExceptionReportDialog(ExceptionReport report)
        {
            StringBuilder b = new StringBuilder();

            b.AppendLine("WFS Exception.  Your edits have not been saved!");
            b.AppendLine();

            foreach (OgcException exception in report.Exceptions)
            {
                if (string.Compare(exception.ExceptionCode, "NoApplicableCode", ignoreCase: true) != 0)
                    b.Append(exception.ExceptionCode + ":  ");

                if (exception.ExceptionText.Count > 0)
                    b.AppendLine(exception.ExceptionText[0]);
                for (int i = 1; i < exception.ExceptionText.Count; i++)
                    b.AppendLine("    " + exception.ExceptionText[i]);
            }

            MessageBox.Show(b.ToString(), "WFS Exception", MessageBoxButton.OK);
        }

        #region ESRI Event Registration and Unregistration
        private IEditEvents_Event Events
        {
            // Each accessor casts the editor to one event interface and returns null if the editor
            // does not implement it.
            get { return ArcMap.Editor as IEditEvents_Event; }
        }

        private IEditEvents2_Event Events2
        {
            get { return ArcMap.Editor as IEditEvents2_Event; }
        }

        private IEditEvents3_Event Events3
        {
            get { return ArcMap.Editor as IEditEvents3_Event; }
        }

        private IEditEvents4_Event Events4
        {
            get { return ArcMap.Editor as IEditEvents4_Event; }
        }

        #endregion

        /// <summary>
        /// Warns about curved segments without changing or rejecting the feature; OnStopEditing
        /// checks the geometry again and skips such features.
        /// </summary>
        private void CheckLinearGeometry(IFeature feature)
        {
            // Insert will fail if the geometry contains any curved segments 
            if (!WeltaTo.ArcGisUtility.Geometry.GeometryHasAllLineSegments(feature.Shape))
            {
                MessageBox.Show("Geometry contains nonlinear segments and cannot be saved to WFS.  Modify the geometry so that all segments are linear before saving your changes.");
            }
        }
    }
}
