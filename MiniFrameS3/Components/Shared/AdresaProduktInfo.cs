namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Texts shown with the products sold to a company: two captions and a closing note.
    /// </summary>
    internal class AdresaProduktInfo
    {
        public AdresaProduktInfo() { }

        public string ReportCaption { get; set; }
        public string SubReportCaption { get; set; }
        public string PoznamkaNaKonci { get; set; }
    }
}
