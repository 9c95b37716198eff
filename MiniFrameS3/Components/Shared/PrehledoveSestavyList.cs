/*
 * A report list row with record id, report id string, type and state codes, creation time and
 * display name. The last four share their names with the OverviewReport request and response
 * properties.
 */
namespace MiniFrameS3.Components.Shared
{
    internal class PrehledoveSestavyList
    {
        public int ID { get; set; }
        public string ReportID { get; set; }
        public int ReportType { get; set; }
        public int ReportState { get; set; }
        public DateTime CreateDateTime { get; set; }
        public string ReportName { get; set; }

        public PrehledoveSestavyList()
        {
        }
    }
}
