/*
 * Toolbar button that asks VisnavLayerService to display the Visnav layer when clicked. It is
 * enabled only while the host application reports itself initialized and LogInChecked is true.
 */
using WeltaTo.ImageConnect.Services;
using ESRI.ArcGIS.Framework;

namespace WeltaTo.ImageConnect.View
{
    public class ButtonDisplayVisnav : ImageConnectButtonBase
    {
        public static bool ToggleState { get; set; }

        public ButtonDisplayVisnav()
        {
        }

        protected override void OnClick()
        {
            VisnavLayerService.DisplayVisnavLayer(true);
        }

        protected override void OnUpdate()
        {
            try
            {
                // Enable button.
                if (AddInEnvironment.Application != null)
                {
                    var status = AddInEnvironment.Application as IApplicationStatus;
                    // If the application does not implement IApplicationStatus, the cast yields
                    // null, reading Initialized throws, and the catch below disables the button.
                    Enabled = status.Initialized && LogInChecked;
                }
                else
                {
                    // disable button
                    Enabled = false;
                }
            }
            // Disable the button if an exception is thrown.
            catch (System.Exception)
            {
                // disable button
                Enabled = false;
            }
        }
    }
}
