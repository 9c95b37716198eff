/*
 * Carries one row of the business directory list as plain settable properties with no logic: the
 * record's ID, number and GUID, then name, registration number, address, contact details, the
 * price field and the discount flag with its amount.
 */
namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// One row of the business directory list.
    /// </summary>
    public class AdresarFiremList
    {
        public int ID { get; set; }
        public int Cislo { get; set; }
        public string GUID { get; set; }
        public string Nazev { get; set; }
        public string ICO { get; set; }
        public string Ulice { get; set; }
        public string Misto { get; set; }
        public string Stat { get; set; }
        public string Telefon { get; set; }
        public string Email { get; set; }
        public string Ceny { get; set; }
        public bool FlagSleva { get; set; }
        public decimal Sleva { get; set; }
    }
}
