
namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Summary of one turnover report. Its ID is what TrzbaRecord.ParentID refers to, and the
    /// Nejvyssi values hold the extreme amounts among that report's rows.
    /// </summary>
    internal class TrzbaSoucetRecord
    {
        /// <summary>
        /// Vrací nebo nastavuje číslo sestavy.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje pořadí v toku dat. Hodnota je vyplňována automaticky při převodu dat z pole do bindigsource vázaného na grid.
        /// </summary>
        public int Poradi { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje název sestavy.
        /// </summary>
        public string Nazev { get; set; }


        /// <summary>
        /// Vrací nebo nastavuje textovou poznámku, která se zobrazuje vlevo nad hlavičkou gridu.
        /// </summary>
        public string PoznamkaNaZacatku { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje textovou poznámku, která se zobrazuje vlevo pod spodní čarou gridu.
        /// </summary>
        public string PoznamkaNaKonci { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje celkovou výši obratu za zvolené období v DM bez DPH.
        /// </summary>
        public decimal CelkemBDPH_DM { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje celkovou výši obratu za zvolené období v DM s DPH.
        /// </summary>
        public decimal CelkemSDPH_DM { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu identifikující nejvyšší nebo nejnižší obrat v bez DPH v DM.
        /// </summary>
        public decimal NejvyssiCastkaBDPH_DM { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu identifikující nejvyšší nebo nejnižší v bez DPH obrat  DM.
        /// </summary>
        public decimal NejvyssiCastkaSDPH_DM { get; set; }

        /// <summary>
        /// DatumOd and DatumDo bound the reported period. PridatObdobiDoNazvu says whether that
        /// period is added to the report heading.
        /// </summary>
        public DateTime DatumOd { get; set; }

        public DateTime DatumDo { get; set; }

        public bool PridatObdobiDoNazvu { get; set; }
    }
}
