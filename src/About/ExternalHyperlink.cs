/*
 * Opens a hyperlink's target outside the application whenever it requests navigation.
 */
using System.Diagnostics;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace TouchDesigner.About
{
    internal sealed class ExternalHyperlink : Hyperlink
    {
        public ExternalHyperlink()
        {
            RequestNavigate += ExternalHyperlink_RequestNavigate;
        }

        private void ExternalHyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e )
        {
           // Shell execution lets the shell open the URI with its default handler.
           Process.Start( new ProcessStartInfo( NavigateUri.AbsoluteUri ) { UseShellExecute = true } );
        }
    }
}
