/*
 * Holds a report caption, a sub-caption and a closing note for a global search report.
 */
namespace MiniFrameS3.Components.Shared
{
    internal class GlobalSearchInfo
    {
        public GlobalSearchInfo() { }

        public string ReportCaption { get; set; }
        public string SubReportCaption { get; set; }
        public string PoznamkaNaKonci { get; set; }
    }
}
