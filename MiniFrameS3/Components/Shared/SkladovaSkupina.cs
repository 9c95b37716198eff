namespace MiniFrameS3.Components.Shared
{
    //=== Třída představuje záznam v tabulce SkSkup
    public class SkladovaSkupina
    {
        /// <summary>
        /// The stock filter keeps the group as a string, with "0" meaning no group restriction.
        /// </summary>
        public int Cislo { get; set; }

        public int Sklad { get; set; }

        public string Nazev { get; set; }
    }
}
