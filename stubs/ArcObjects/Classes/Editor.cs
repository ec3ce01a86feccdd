// Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Editor: ArcMap's Editor extension and its edit events), written for this
// project from its callers; not the vendor's code.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Editor
{
    /// <summary>
    /// The Editor: an edit session on one workspace. While editing, the workspace records the changes, and each feature
    /// stored (new or changed) or deleted in it raises OnCreateFeature / OnChangeFeature / OnDeleteFeature before the
    /// change is written. StopEditing raises BeforeStopEditing, ends the session (keeping or discarding the edits),
    /// then raises OnStopEditing.
    /// </summary>
    public class EditorClass : IExtension, IEditor, IEditEvents_Event, IEditEvents2_Event, IEditEvents3_Event, IEditEvents4_Event
    {
        public EditorClass(IApplication parent) { Parent = parent; }

        public IApplication Parent { get; private set; }
        public IWorkspace EditWorkspace { get; private set; }
        public esriEditState EditState { get; private set; }

        public event IEditEvents_OnStartEditingEventHandler OnStartEditing;
        public event IEditEvents_OnStopEditingEventHandler OnStopEditing;
        public event IEditEvents_OnCreateFeatureEventHandler OnCreateFeature;
        public event IEditEvents_OnChangeFeatureEventHandler OnChangeFeature;
        public event IEditEvents_OnDeleteFeatureEventHandler OnDeleteFeature;
        public event IEditEvents2_BeforeStopEditingEventHandler BeforeStopEditing;

        /// <summary>For the host: Editor > Start Editing on a workspace; raises OnStartEditing.</summary>
        public void StartEditing(IWorkspace workspace)
        {
            EditWorkspace = workspace;
            EditState = esriEditState.esriStateEditing;
            var session = workspace as WorkspaceClass;
            if (session != null)
            {
                session.StartEditSession();
                session.ObjectCreated += Created;
                session.ObjectChanged += Changed;
                session.ObjectDeleted += Deleted;
            }
            if (OnStartEditing != null) OnStartEditing();
        }

        /// <summary>For the host: Editor > Stop Editing; raises BeforeStopEditing(save), then OnStopEditing(save).</summary>
        public void StopEditing(bool save)
        {
            if (BeforeStopEditing != null) BeforeStopEditing(save);
            var session = EditWorkspace as WorkspaceClass;
            if (session != null)
            {
                session.ObjectCreated -= Created;
                session.ObjectChanged -= Changed;
                session.ObjectDeleted -= Deleted;
                session.StopEditSession(save);
            }
            EditState = esriEditState.esriStateNotEditing;
            if (OnStopEditing != null) OnStopEditing(save);
            EditWorkspace = null;
        }

        /// <summary>For the host: sketches a new feature with the given shape and stores it (raises OnCreateFeature).</summary>
        public IFeature CreateFeature(IFeatureClass featureClass, IGeometry shape)
        {
            IFeature feature = featureClass.CreateFeature();
            feature.Shape = shape;
            feature.Store();
            return feature;
        }

        /// <summary>For the host: stores a feature whose values or shape it changed (raises OnChangeFeature).</summary>
        public void ChangeFeature(IFeature feature) { feature.Store(); }

        /// <summary>For the host: deletes a feature (raises OnDeleteFeature).</summary>
        public void DeleteFeature(IFeature feature) { feature.Delete(); }

        private void Created(IObject obj) { if (OnCreateFeature != null) OnCreateFeature(obj); }
        private void Changed(IObject obj) { if (OnChangeFeature != null) OnChangeFeature(obj); }
        private void Deleted(IObject obj) { if (OnDeleteFeature != null) OnDeleteFeature(obj); }
    }
}
