namespace MiniFrameS3.Components.Shared
{
    //=== Třída představuje záznam v tabulce Sklady
    public class Sklad
    {
        /// <summary>
        /// The stock filter uses Sklad 0 to mean all warehouses.
        /// </summary>
        public int Cislo { get; set; }

        public string Nazev { get; set; }
    }
}
