using Microsoft.Maui.Graphics.Text;

namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Row of the year-on-year monthly turnover report. Ctvrtleti is a helper for grouping rows by
    /// quarter, and Poradi fixes the row order.
    /// </summary>
    internal class TrzbaMezirocniMesiceRecord
    {
        /// <summary>
        /// Vrací nebo nastavuje pomocnou hodnotu, která identofikuje čtvrletí.
        /// </summary>
        public int Ctvrtleti { get;set; }

        /// <summary>
        /// Reprezentuje řádek sestavy
        /// </summary>
        public int Poradi { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje název položky sestavy.
        /// </summary>
        public string Nazev { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje celkovou výši obratu za zvolené období v DM bez DPH.
        /// </summary>
        public decimal CastkaBDPH_DM { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje celkovou výši obratu za zvolené období v DM s DPH.
        /// </summary>
        public decimal CastkaSDPH_DM { get; set; }
    }
}
