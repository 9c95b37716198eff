namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// One API call made by CallGetAPIData: the action, its JSON data, a wait before the call and
    /// whether the progress overlay is left to the caller.
    /// </summary>
    public class APIDataContraction
    {
        public ActionAPIType Action { get; set; }
        public string RequestJSONData { get; set; }
        public int SleepSeconds { get; set; }
        public bool DoNotShowDownloadDataIsProgress { get; set; }
    }
}
