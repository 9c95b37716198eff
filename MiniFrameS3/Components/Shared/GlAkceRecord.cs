/*
 * A data holder for one action entry with time, description, user, list and action type codes,
 * document id and year, price and document abbreviation.
 */
namespace MiniFrameS3.Components.Shared
{
    internal class GlAkceRecord
    {
        public GlAkceRecord() { }

        public DateTime DatumCas { get; set; }
        public string Popis { get; set; }
        public string Uzivatel { get; set; }
        public int TypSeznamu { get; set; }
        public int TypAkce { get; set; }
        public int DokladID { get; set; }
        public int DokladYear { get; set; }
        public decimal Cena { get; set; }
        public string DokladZkratka { get; set; }
    }
}
