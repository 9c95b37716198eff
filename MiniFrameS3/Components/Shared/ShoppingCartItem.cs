/*
 * One cart line with text and code identifiers, the stock card and warehouse given both as a
 * number and a GUID, quantity and unit, price, tax rate, price type, discount, allocation texts,
 * price level abbreviation, discount base and a count of decimal places. Every member is a plain
 * settable property, so nothing here computes prices or rounds values.
 */
namespace MiniFrameS3.Components.Shared
{
    public class ShoppingCartItem
    {
        public int ID { get; set; }
        /// <summary>
        /// A plain integer; no link to a cart is enforced here.
        /// </summary>
        public int ParentID { get; set; }
        public string Popis { get; set; }
        public string Katalog { get; set; }
        public string PLU { get; set; }
        public string Zkratka { get; set; }
        public string CarovyKod { get; set; }
        public string Poznamka { get; set; }
        public int CisloKmKarty { get; set; }
        public int CisloSkladu { get; set; }
        public string GUIDSkladu { get; set; }
        public string GUIDKmKarty { get; set; }
        public decimal PocetMJ { get; set; }
        public string TextMJ { get; set; }
        public decimal CenaMJ { get; set; }
        public decimal SazbaDPH { get; set; }
        /// <summary>
        /// Stored as an int, whereas PolozkaDokladuList uses the MoneyTypCeny enum.
        /// </summary>
        public int TypCeny { get; set; }
        public decimal Sleva { get; set; }
        public string Stredisko { get; set; }
        public string Zakazka { get; set; }
        public string Cinnost { get; set; }

        public string HladinaZkratka { get; set; }
        public decimal ZakladSlevy { get; set; }
        /// <summary>
        /// Only stored; no rounding in this class uses it.
        /// </summary>
        public int PocetDesMist { get; set; }

        public ShoppingCartItem() { }
    }
}
