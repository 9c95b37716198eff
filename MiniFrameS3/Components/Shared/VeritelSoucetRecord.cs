
namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Summary of one creditors report. TypSestavyID records which report variant the data belongs
    /// to, so summaries for different variants must not be mixed.
    /// NejvyssiCastkaZbyvaUhraditCelkem_DM holds the extreme amount among the rows.
    /// </summary>
    internal class VeritelSoucetRecord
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
        /// Vrací nebo nastavuje hodnotu indikující, pro jakou sestavu jsou uloženy data.
        /// </summary>
        public int TypSestavyID { get; set; }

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
        /// Vrací nebo nastavuje celkovou výši částek ke zúčtování za jednotlivá fakturační období v DM.
        /// </summary>
        public decimal ZbyvaUhraditCelkem_DM { get; set; }


        /// <summary>
        /// Vrací nebo nastavuje hodnotu identifikující nejvyšší nebo nejnižší obrat v DM.
        /// </summary>
        public decimal NejvyssiCastkaZbyvaUhraditCelkem_DM { get; set; }

    }
}
