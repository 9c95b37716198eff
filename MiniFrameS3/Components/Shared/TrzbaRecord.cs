
namespace MiniFrameS3.Components.Shared
{
    //--- třída reprezentující položky v sestavě obrat zákazníků
    internal class TrzbaRecord
    {
        /// <summary>
        /// Vrací nebo nastavuje hodnotu identifikující fiktivní ID sestavy. 
        /// </summary>
        public int ParentID { get; set; }

        /// <summary>
        /// Reprezentuje řádek sestavy
        /// </summary>
        public int Poradi { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje název položky sestavy.
        /// </summary>
        public string Zkratka { get; set; }

        /// <summary>
        /// Display name shown alongside Zkratka. ParentID links the row to its report by the report
        /// summary's ID.
        /// </summary>
        public string Nazev {  get; set; }


        /// <summary>
        /// Vrací nebo nastavuje celkovou výši obratu za zvolené období v DM bez DPH.
        /// </summary>
        public decimal CastkaBDPH_DM { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje celkovou výši obratu za zvolené období v DM s DPH.
        /// </summary>
        public decimal CastkaSDPH_DM { get; set; }
    }
}
