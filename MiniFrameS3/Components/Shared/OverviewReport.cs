/*
 * Two data holders for one exchange about an overview report. The request names the report id,
 * type, creation time and item order, and the response returns a state code, an error message and
 * an item count.
 */
namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Carries the report id as a string and its type as an integer code.
    /// </summary>
    public class OverviewReportRequest
    {
        public OverviewReportRequest() { }

        public string ReportID { get; set; }
        public int ReportType { get; set; }
        public DateTime CreateDateTime { get; set; }
        public int ItemOrder { get; set; }
    }

    /// <summary>
    /// ReportState and ItemsCount are plain integers.
    /// </summary>
    public class OverviewReportRespone
    {
        public OverviewReportRespone() { }

        public int ReportState { get; set; }
        public string ErrorMessage { get; set; }
        public int ItemsCount { get; set; }
    }
}
