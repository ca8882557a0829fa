/*
 * Opens a link with the system's default handler, but accepts only absolute HTTPS URIs without
 * user info.
 */
using System.Diagnostics;

namespace DorneRa.Desktop.Commercial;

internal sealed class DesktopUriLauncher : IExternalUriLauncher
{
    public void Open(Uri uri)
    {
        // Forms like user:pass@host are refused.
        if (!uri.IsAbsoluteUri || uri.Scheme != Uri.UriSchemeHttps ||
            !string.IsNullOrEmpty(uri.UserInfo))
        {
            throw new InvalidOperationException("Only trusted HTTPS activation links can be opened.");
        }

        Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
    }
}
