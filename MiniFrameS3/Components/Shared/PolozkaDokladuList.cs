/*
 * One line of a document, holding unit price, discount, tax rate, price type, descriptive and code
 * texts, cost allocation texts, unit text and quantity. It stores values only, so nothing here
 * computes a line total.
 */
namespace MiniFrameS3.Components.Shared
{
    internal class PolozkaDokladuList
    {
        public int Poradi { get; set; }
        public decimal CenaMJ { get; set; }
        public decimal Sleva { get; set; }
        public decimal SazbaDPH { get; set; }
        /// <summary>
        /// Typed as the MoneyTypCeny enum, while ShoppingCartItem keeps TypCeny as an int, so
        /// copying between the two needs a cast.
        /// </summary>
        public MoneyTypCeny TypCeny { get; set; }
        public string Popis { get; set; }
        public string CarovyKod { get; set; }
        public string Katalog { get; set; }
        public string Zkratka { get; set; }
        public string PLU { get; set; }
        public string Poznamka { get; set; }
        public string Stredisko { get; set; }
        public string Zakazka { get; set; }
        public string Cinnost { get; set; }
        public string TextMJ { get; set; }
        public decimal PocetMJ { get; set; }

        public PolozkaDokladuList() { }
    }
}
