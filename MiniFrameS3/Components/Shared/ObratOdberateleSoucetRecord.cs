/*
 * A summary header for a ranked list, with id, order, name, start and end notes, total and highest
 * amount, a date range, and a flag for adding the period to the name. The flag is only stored;
 * nothing here changes the name.
 */
namespace MiniFrameS3.Components.Shared
{
    internal class ObratOdberateleSoucetRecord
    {
        public ObratOdberateleSoucetRecord() { }

        public int ID { get; set; }
        public int Poradi { get; set; }
        public string Nazev { get; set; }
        public string PoznamkaNaZacatku { get; set; }
        public string PoznamkaNaKonci { get; set; }
        public decimal Celkem_DM { get; set; }
        public decimal NejvyssiCastka_DM { get; set; }
        public DateTime DatumOd { get; set; }
        public DateTime DatumDo { get; set; }
        public bool PridatObdobiDoNazvu { get; set; }
    }
}
