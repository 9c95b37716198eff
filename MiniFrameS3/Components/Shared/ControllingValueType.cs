/*
 * Three ControllingValueType values: Strediska is 0, Zakazky 1 and Cinnosti 2.
 */
namespace MiniFrameS3.Components.Shared
{
    public enum ControllingValueType
    {
        Strediska,
        Zakazky,
        Cinnosti
    }
}
