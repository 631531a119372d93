using DotNetBrowser;

namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// Network delegate of the Chromium browser; keeps DotNetBrowser's default handling.
    /// </summary>
    public class SampleNetworkDelegate : DefaultNetworkDelegate
    {
    }
}
