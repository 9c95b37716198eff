/*
 * Holds one product sold to a company as flat properties. The first block identifies the product
 * and carries its stock card number and a total quantity sold. It is followed by three blocks of
 * the same seven fields, one for each of three sales: date, unit price, quantity, price type,
 * document number, document line and document year. There is no collection to loop over, so code
 * that fills or reads the sales must address each block by its Prodej prefix.
 */
namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// One product sold to a company with its last three sales.
    /// </summary>
    internal class AdresaProdukt
    {
        public string Popis { get; set; }
        public string Katalog { get; set; }
        public string CarovyKod { get; set; }
        public string Zkratka { get; set; }
        public string PLU { get; set; }
        public string TextMJ { get; set; }
        public int CisloKmKarty { get; set; }
        public decimal CelkemProdanoMJ { get; set; }

        /// <summary>
        /// Prodej2 and Prodej3 repeat this block field for field. Any field added to one sale has
        /// to be added to all three to keep them aligned.
        /// </summary>
        public DateTime Prodej1_Datum { get; set; }
        public decimal Prodej1_CenaMJ { get; set; }
        public decimal Prodej1_PocetMJ { get; set; }
        /// <summary>
        /// The price type is kept as a plain int rather than as an enum value.
        /// </summary>
        public int Prodej1_CenaMJTypCeny { get; set; }
        public string Prodej1_CisloDokladu { get; set; }
        public int Prodej1_CisloRadkuDokladu { get; set; }
        public int Prodej1_RokDokladu { get; set; }

        public DateTime Prodej2_Datum { get; set; }
        public decimal Prodej2_CenaMJ { get; set; }
        public decimal Prodej2_PocetMJ { get; set; }
        public int Prodej2_CenaMJTypCeny { get; set; }
        public string Prodej2_CisloDokladu { get; set; }
        public int Prodej2_CisloRadkuDokladu { get; set; }
        public int Prodej2_RokDokladu { get; set; }

        public DateTime Prodej3_Datum { get; set; }
        public decimal Prodej3_CenaMJ { get; set; }
        public decimal Prodej3_PocetMJ { get; set; }
        public int Prodej3_CenaMJTypCeny { get; set; }
        public string Prodej3_CisloDokladu { get; set; }
        public int Prodej3_CisloRadkuDokladu { get; set; }
        public int Prodej3_RokDokladu { get; set; }
    }
}
