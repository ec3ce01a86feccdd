/*
 * Button that is always enabled and opens a fixed web address with the system shell when clicked.
 */
using System.Diagnostics;

namespace WeltaTo.ImageConnect.View
{
    public class ButtonRalvenixPortal : ImageConnectButtonBase
    {
        protected override void OnClick()
        {
            Process.Start("https://developer-portal.example/");
        }

        protected override void OnUpdate()
        {
            Enabled = true;
        }
    }
}
