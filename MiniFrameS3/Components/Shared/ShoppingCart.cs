/*
 * A full cart record: state, document identifiers, three flags, two parallel address blocks,
 * contact data, totals, allocation texts, change time and payment details. The Adresa and KonPrij
 * blocks each hold a number, a GUID and the same seven text fields. Contact email and phone come
 * later in the class for each block. KosikList carries only a subset of these fields for list
 * display. Every member is a settable property, and no value is derived from another.
 */
namespace MiniFrameS3.Components.Shared
{
    public class ShoppingCart
    {
        public int ID { get; set; }
        public int Stav { get; set; }
        public string MoneyDoklad { get; set; }
        public string MoneyIdentifikator { get; set; }
        public int MoneyCislo { get; set; }
        public int MoneyYear { get; set; }

        /// <summary>
        /// Three independent booleans; nothing here stops, for example, both PridatMoneyAdresu and
        /// AktualizovatMoneyAdresu from being true at once.
        /// </summary>
        public bool PridatMoneyAdresu { get; set; }
        public bool AktualizovatMoneyAdresu { get; set; }
        public bool PridatMoneyKonPrij { get; set; }

        public int AdresaCislo { get; set; }
        public string AdresaGUID { get; set; }
        public string AdresaNazev { get; set; }
        public string AdresaUlice { get; set; }
        public string AdresaPSC { get; set; }
        public string AdresaMisto { get; set; }
        public string AdresaStat { get; set; }
        public string AdresaICO { get; set; }
        public string AdresaDIC { get; set; }

        /// <summary>
        /// Mirrors the Adresa block field by field, so a change to one block's shape should be made
        /// to the other as well.
        /// </summary>
        public int KonPrijCislo { get; set; }
        public string KonPrijGUID { get; set; }
        public string KonPrijNazev { get; set; }
        public string KonPrijUlice { get; set; }
        public string KonPrijPSC { get; set; }
        public string KonPrijMisto { get; set; }
        public string KonPrijStat { get; set; }
        public string KonPrijICO { get; set; }
        public string KonPrijDIC { get; set; }

        public string AdresaEmail { get; set; }
        public string AdresaTelefon { get; set; }
        /// <summary>
        /// AdresaSleva is separate from the cart-level Sleva further down, and nothing here
        /// combines them.
        /// </summary>
        public decimal AdresaSleva { get; set; }
        public string AdresaCeny { get; set; }

        /// <summary>
        /// Totals are stored values, not sums of items, so they must be updated whenever the items
        /// change.
        /// </summary>
        public decimal CelkemBDPH { get; set; }
        public decimal CelkemSDPH { get; set; }

        public string Poznamka { get; set; }
        public string Stredisko { get; set; }
        public string Zakazka { get; set; }
        public string Cinnost { get; set; }

        public DateTime LastChangeDateTime { get; set; }

        /// <summary>
        /// A separate stored copy that nothing here keeps in step with AdresaNazev; set both
        /// whenever the name changes.
        /// </summary>
        public string AdresaNazev_Lower { get; set; }
        public string MoneyTypOP { get; set; }

        public string VarSymbol { get; set; }
        public string SazbyDPHText { get; set; }
        public decimal Sleva { get; set; }
        public string ZpusobPlatby { get; set; }

        /// <summary>
        /// The KonPrij email and phone sit here, apart from the KonPrij block above.
        /// </summary>
        public string KonPrijEmail { get; set; }
        public string KonPrijTelefon { get; set; }

        public ShoppingCart() { }
    }
}
