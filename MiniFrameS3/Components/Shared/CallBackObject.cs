namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// A page opened to pick a record: ShowObject is the page shown, BackObject the page to return
    /// to, Data what the pick returns.
    /// </summary>
    public class CallBackObject
    {
        public string ShowObject { get; set; }
        public string BackObject { get; set; }
        public string Data { get; set; }
    }
}
