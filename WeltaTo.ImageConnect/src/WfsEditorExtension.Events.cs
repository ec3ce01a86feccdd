/*
 * Pairs the editor extension's event subscriptions: RegisterEvents attaches six handlers on Events
 * and Events2, and UnregisterEvents detaches those same six.
 */
namespace WeltaTo.ImageConnect
{
    public partial class WfsEditorExtension
    {
        private void RegisterEvents()
        {
            Events.OnStartEditing += Events_OnStartEditing;
            Events.OnCreateFeature += Events_OnCreateFeature;
            Events.OnChangeFeature += Events_OnChangeFeature;
            Events.OnDeleteFeature += Events_OnDeleteFeature;
            Events.OnStopEditing += Events_OnStopEditing;
            // BeforeStopEditing comes from Events2, a separate event source from the other five.
            Events2.BeforeStopEditing += Events2_BeforeStopEditing;
        }

        /// <summary>
        /// Each removal names the same handler that RegisterEvents added, so that handler is
        /// detached.
        /// </summary>
        private void UnregisterEvents()
        {
            Events.OnStartEditing -= Events_OnStartEditing;
            Events.OnCreateFeature -= Events_OnCreateFeature;
            Events.OnChangeFeature -= Events_OnChangeFeature;
            Events.OnDeleteFeature -= Events_OnDeleteFeature;
            Events.OnStopEditing -= Events_OnStopEditing;
            Events2.BeforeStopEditing -= Events2_BeforeStopEditing;
        }
    }
}
