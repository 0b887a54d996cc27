/*
 * Plain stand-in for the embedded Chrome browser control of the cwber library, which can't be had
 * here. It is a Windows Forms control, as the windows host it in a WindowsFormsHost, and renders
 * nothing: it shows the address it was asked to open as text.
 */
using System.Windows.Forms;

namespace Sashulin
{
    public class CSharpBrowserSettings
    {
        public string CachePath { get; set; }
    }

    public class ChromeWebBrowser : Label
    {
        public void Initialize(CSharpBrowserSettings settings)
        {
        }

        public void Validate()
        {
        }

        public void OpenUrl(string url)
        {
            Text = url;
        }
    }
}

namespace cwber
{
    /// <summary>Names the library's own namespace, which the windows import.</summary>
    public static class CwberLibrary
    {
    }
}
