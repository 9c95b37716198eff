/*
 * A cart list row that holds a subset of ShoppingCart's fields: id, state code, address name, both
 * totals, last change time, variable symbol and payment method.
 */
namespace MiniFrameS3.Components.Shared
{
    internal class KosikList
    {
        public int ID { get; set; }
        public int Stav { get; set; }
        public string AdresaNazev { get; set; }
        public decimal CelkemBDPH { get; set; }
        public decimal CelkemSDPH { get; set; }
        public DateTime LastChangeDateTime { get; set; }

        public string VarSymbol { get; set; }
        public string ZpusobPlatby { get; set; }

        public KosikList() { }
    }
}
