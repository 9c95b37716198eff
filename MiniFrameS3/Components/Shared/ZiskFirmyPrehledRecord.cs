namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Header of one profit report: the period filter, notes, heading options and optional chart
    /// data in VerticalGraphData. NejvyssiAbsolutniZisk compares by magnitude, so a loss of -500
    /// outranks a profit of 300. TypSestavyID is a helper carrying the currently chosen report.
    /// </summary>
    public class ZiskFirmyPrehledRecord
    {
        /// <summary>
        /// Vrací nebo nastavuje číslo sestavy.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje pořadí v toku dat. Hodnota je vyplňována automaticky při převodu dat z dataseru do bindigsource vázaného na grid.
        /// </summary>
        public int Poradi { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje textovou poznámku, která se zobrazuje vlevo nad hlavičkou gridu.
        /// </summary>
        public string PoznamkaNaZacatku { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje textovou poznámku, která se zobrazuje vlevo pod spodní čarou gridu.
        /// </summary>
        public string PoznamkaNaKonci { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje název sestavy.
        /// </summary>
        public string Nazev { get; set; }

        //--- pole filtru

        /// <summary>
        /// Vrací nebo nastavuje počáteční datum.
        /// </summary>
        public DateTime DatumOd { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje koncové datum.
        /// </summary>
        public DateTime DatumDo { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu indikující, jestli v nadpisu se má zobrazit období
        /// </summary>
        public bool PridatObdobiDoNazvu { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu identifikující nejvyšší  v absolutní hodnotě zisk
        /// </summary>
        public decimal NejvyssiAbsolutniZisk { get; set; }

        //--- pomocné pole pro zadání aktuálního zvoleného ID sestavy
        public int TypSestavyID { get; set; }

        //--- Data pro dodatečné zobrazení jako graf
        /// <summary>
        /// Vrací nebo nastavuje zakódovaná data, která lze zobrazit jako graf.
        /// </summary>
        public string VerticalGraphData { get; set; }
        

        /// <summary>
        /// Vrací nebo nastavuje hodnotu indikující, jestli oticky v grafu se mají zobrazovat názvy
        /// </summary>
        public bool ZobrazitNazev { get; set; }

    }
}
