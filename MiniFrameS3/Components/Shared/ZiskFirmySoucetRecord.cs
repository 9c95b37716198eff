
namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Zisk is stored, not computed: with Vynosy 1200 and Naklady 1500 it should be -300, so it
    /// must be kept in step when either changes.
    /// </summary>
    public class ZiskFirmySoucetRecord
    {
        /// <summary>
        /// Vrací nebo nastavuje číslo sestavy.
        /// </summary>
        public int ID {  get; set; }

        /// <summary>
        /// Vrací nebo nastavuje fiktivní ID listu, k němuž záznam náleží.
        /// </summary>
        public int ParentID { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje pořadí v toku dat. Hodnota je vyplňována automaticky při převodu dat z pole do bindigsource vázaného na grid.
        /// </summary>
        public int Poradi { get; set;}

        /// <summary>
        /// Vrací nebo nastavuje hodnotu identifikující název sestavy.
        /// </summary>
        public string Nazev { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu identifikující celkovou výši nákladů v DM
        /// </summary>
        public decimal Naklady { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu identifikující celkovou výši vynosů v DM
        /// </summary>
        public decimal Vynosy { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu identifikující rozdíl v DM mezi vynosy a náklady 
        /// </summary>
        public decimal Zisk { get; set; }

    }
}
