/*
 * Three DruhFakturyTypeEnum values; Normalni is 0 and so the default.
 */
namespace MiniFrameS3.Components.Shared
{
    public enum DruhFakturyTypeEnum
    {
        Normalni,
        Zalohova,
        DanDoklPrijPlat
    }
}
