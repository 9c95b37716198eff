/*
 * Plain data holder for one due-invoice row, with company name, amount, currency, account number,
 * description and due date.
 */
namespace MiniFrameS3.Components.Shared
{
    public class SplatnaFakturaRecord
    {
        public int Poradi { get; set; }

        public string NazevFirmy { get; set; }

        public decimal Castka { get; set; }

        public string Mena { get; set; }

        public string VS { get; set; }

        public string CisloUctu { get; set; }

        public string PopisDokladu { get; set; }

        public DateTime Splatno { get; set; }
    }
}
