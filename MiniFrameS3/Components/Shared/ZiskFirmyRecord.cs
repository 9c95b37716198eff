namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Single line of a profit report. ParentID ties it to its list, and Castka is the line's
    /// amount for the chosen period.
    /// </summary>
    public class ZiskFirmyRecord
    {
        /// <summary>
        /// Vrací nebo nastavuje fiktivní ID listu, k němuž záznam náleží.
        /// </summary>
        public int ParentID { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje pořadí v toku dat. Hodnota je vyplňována automaticky při převodu dat z pole do bindigsource vázaného na grid.
        /// </summary>
        public int Poradi { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu identifikující název položky.
        /// </summary>
        public string Nazev { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje celkovou výši obratu za zvolené období v DM.
        /// </summary>
        public decimal Castka { get; set; }
    }
}
