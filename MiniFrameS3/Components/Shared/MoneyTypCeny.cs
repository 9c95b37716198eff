namespace MiniFrameS3.Components.Shared
{
    public enum MoneyTypCeny
    {
        BezDPH,
        /// <summary>
        /// SDPH_Old keeps value 1; SDPH comes last as 4.
        /// </summary>
        SDPH_Old,
        JenDPH,
        JenZaklad,

        /// <summary> Uz se nepouziva. Nahrazeno tym, ze se posila TypCeny + JenHodnotuZakladu + JenHodnotuDph  </summary>
        SDPH,
    }
}
