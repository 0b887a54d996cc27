/*
 * Plain stand-in for the embedded Chrome browser control of the cwber library, which can't be had
 * here. It renders nothing: it keeps the address it was asked to open and shows it as text, so the
 * windows that host it can load and run.
 */
using System;
using System.Windows.Controls;

namespace Sashulin
{
    public class CSharpBrowserSettings
    {
        public string CachePath { get; set; }
    }

    public class ChromeWebBrowser : ContentControl, IDisposable
    {
        public CSharpBrowserSettings Settings { get; private set; }
        public string Url { get; private set; }

        public void Initialize(CSharpBrowserSettings settings)
        {
            Settings = settings;
        }

        public void Validate()
        {
        }

        public void OpenUrl(string url)
        {
            Url = url;
            Content = url;
        }

        public void Refresh()
        {
            Content = Url;
        }

        public void Dispose()
        {
            Url = null;
            Content = null;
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
