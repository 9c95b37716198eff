/*
 * Carries one global search hit: issue date, description, the module type, id and year that
 * identify the document, total price, document number, currency and partner name.
 */
namespace MiniFrameS3.Components.Shared
{
    internal class GlobalSearchRecord
    {
        public GlobalSearchRecord() { }

        public DateTime DatumVystaveni { get; set; }
        public string Popis { get; set; }
        public int ModuleType { get; set; }
        public int ModuleID { get; set; }
        public int ModuleYear { get; set; }
        public decimal CenaCelkemSDPH { get; set; }
        public string CisloDokladu { get; set; }
        public string Mena { get; set; }
        public string OdbDodNazev { get; set; }
    }
}
