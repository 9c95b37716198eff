
namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Row of the creditors report. ParentID links it to the VeritelSoucetRecord with that ID;
    /// DnuPoSplatMax and PocetDokladu are whole numbers per row.
    /// </summary>
    internal class VeritelRecord
    {
        /// <summary>
        /// Vrací nebo nastavuje hodnotu identifikující fiktivní ID sestavy. 
        /// </summary>
        public int ParentID {  get; set; }
 
        /// <summary>
        /// Reprezentuje řádek sestavy
        /// </summary>
        public int Poradi { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje název položky sestavy.
        /// </summary>
        public string Nazev { get; set; }
 
        /// <summary>
        /// Vrací nebo nastavuje celkovou výši záloh související s jednotlivými fakturačními obdobími.
        /// </summary>
        public decimal ZbyvaUhraditCelkem_DM { get; set; }

        public int DnuPoSplatMax { get;set; }

        public int PocetDokladu { get; set; }
    }
}
