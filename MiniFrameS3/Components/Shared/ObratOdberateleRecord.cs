/*
 * One ranked row that belongs to a parent: parent id, order, name and amount.
 */
namespace MiniFrameS3.Components.Shared
{
    internal class ObratOdberateleRecord
    {
        public ObratOdberateleRecord() { }

        public int ParentID { get; set; }
        public int Poradi { get; set; }
        public string Nazev { get; set; }
        public decimal Castka_DM { get; set; }
    }
}
