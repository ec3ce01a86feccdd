/*
 * Button that runs the default imagery download for a logged-in user and shows any exception from
 * it in an exception dialog.
 */
using System;
using WeltaTo.ImageConnect.Services;
using ESRI.ArcGIS.Framework;

namespace WeltaTo.ImageConnect.View
{
    public class ButtonDownloadDefaultImagery : ImageConnectButtonBase
    {
        /// <summary>
        /// Because this handler is async void, this try block is the only place where errors from
        /// the awaited download are caught.
        /// </summary>
        protected override async void OnClick()
        {
            try
            {
                if (!LogInChecked)
                {
                    return;
                }
                
                await DownloadDefaultImagery.Download();
            }
            catch (Exception ex)
            {
                ExceptionDialog.DisplayDialog("Exception while running command", ex);
            }
        }

        protected override void OnUpdate()
        {
            try
            {
                // enable button
                if (AddInEnvironment.Application != null)
                {
                    var status = AddInEnvironment.Application as IApplicationStatus;
                    // Unlike the Visnav button, this one leaves Enabled unchanged when there is no
                    // application or an exception occurs.
                    Enabled = status.Initialized && LogInChecked;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
