/*
 * Five KmenovaKartaType values; Jednoducha is 0 and so the default.
 */
namespace MiniFrameS3.Components.Shared
{
    public enum KmenovaKartaType
    {
        Jednoducha,
        Sluzba,
        Sada,
        Komplet,
        Vyrobek,
    }
}
