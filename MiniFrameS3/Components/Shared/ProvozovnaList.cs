/*
 * A data holder for one row with name, street, place, phone, mobile and email.
 */
namespace MiniFrameS3.Components.Shared
{
    internal class ProvozovnaList
    {
        public string Nazev { get; set; }
        public string Ulice { get; set; }
        public string Misto { get; set; }
        public string Telefon { get; set; }
        public string Mobil { get; set; }
        public string Email { get; set; }

        public ProvozovnaList() { }
    }
}
