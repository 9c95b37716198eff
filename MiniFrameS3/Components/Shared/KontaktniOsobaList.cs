/*
 * A data holder for one contact person row with name, phone, mobile, email and role.
 */
namespace MiniFrameS3.Components.Shared
{
    internal class KontaktniOsobaList
    {
        public string JmenoPrijmeni { get; set; }
        public string Telefon { get; set; }
        public string Mobil { get; set; }
        public string Email { get; set; }
        public string Funkce { get; set; }

        public KontaktniOsobaList() { }
    }
}
