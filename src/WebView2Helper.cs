/*
 * Reports whether a WebView2 runtime is present, treating an empty version string or any exception
 * as absent.
 */
using Microsoft.Web.WebView2.Core;

namespace ZentaTec
{
    public static class WebView2Helper
    {
        public static bool IsRuntimeAvailable()
        {
            try { return !string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString()); }
            catch { return false; }
        }
    }
}
