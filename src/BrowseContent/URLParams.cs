namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// Address to open; with PostData the page is requested by POST with ExtraHeaders.
    /// </summary>
    public class URLParams
    {
        public string Url { get; set; }
        public string PostData { get; set; }
        public string ExtraHeaders { get; set; }
    }
}
