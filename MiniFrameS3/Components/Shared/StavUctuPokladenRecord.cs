/*
 * Data holder with abbreviation, description, amount and currency; it has no logic.
 */
namespace MiniFrameS3.Components.Shared
{
    public class StavUctuPokladenRecord
    {
        public string Zkratka { get; set; }

        public string Popis { get; set; }

        public decimal Castka { get; set; }

        public string Mena { get; set; }
    }
}
