/*
 * Ten paired Vystaven…/Prijat… members plus Prodejka (8), so the implicit values run from 0 to 10.
 */
namespace MiniFrameS3.Components.Shared
{
    public enum MoneyModuleTypeEnum
    {
        FakturaVystavena,
        FakturaPrijata,
        ObjednavkaVystavena,
        ObjednavkaPrijata,
        NabidkaVystavena,
        NabidkaPrijata,
        PoptavkaVystavena,
        PoptavkaPrijata,
        Prodejka,
        DodaciListVystaveny,
        DodaciListPrijaty,
    }
}
