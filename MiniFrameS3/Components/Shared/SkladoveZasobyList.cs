using Microsoft.Maui.Storage;

namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Plain data row of the stock item list. The quantities are decimal, so fractional amounts in
    /// TextMJ survive.
    /// </summary>
    public class SkladoveZasobyList
    {
        /// <summary>
        /// Reprezentuje záznam v tabulce skladové zásoby
        /// </summary>
        public int ID {  get; set; }

        /// <summary>
        /// Reprezentuje záznam v tabulce propojovací tabulka mezi skladovými skupinami a skldovými zásobami 
        /// </summary>
        public int ID_SkSezZs { get; set; }

        public int Sklad { get; set; }

        public int Cislo { get; set; }

        public int Skupina { get; set; }

        public string Popis { get; set; }

        public string Katalog { get; set; }

        public decimal Zasoba { get; set; }

        public decimal Rezervace { get; set; }

        public decimal Objednano { get; set; }

        public string TextMJ { get; set; }

        public decimal ZaklCenaBDPH { get; set; }

        public decimal ZaklCenaSDPH { get; set; }

        public string Zkratka { get; set; }

        public string PLU { get; set; }

        public string CarovyKod { get; set; }

        public decimal SazbaDPH { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu indikující, jestli skladová zásoba je oblíbená.
        /// </summary>
        public bool Oblibena { get; set; }
    }
}
