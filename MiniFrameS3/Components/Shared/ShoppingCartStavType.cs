/*
 * Four ShoppingCartStavType values, from Rozpracovano (0) to Ulozeno (3).
 */
namespace MiniFrameS3.Components.Shared
{
    public enum ShoppingCartStavType
    {
        Rozpracovano,
        Odeslano,
        Overeno,
        Ulozeno
    }
}
