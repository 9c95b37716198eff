/*
 * Holds the state of a Blazor component as plain fields, with no methods or logic of its own. Each
 * group of fields shares a prefix for one report section: salesReport, companyProfit,
 * turnoverCustomers, debtors, creditors, invoicesDue, cashBankState, globalAction,
 * salesCompanyProducts, companyDocuments and globalSearch. Public fields hold each section's
 * on/off flags, year values, counts and amount thresholds, while private fields hold page state,
 * an error text, a search text and the date values. Fields without an initializer start at their
 * C# defaults: false, 0, 0m or DateTime.MinValue.
 */
using Microsoft.AspNetCore.Components;

namespace MiniFrameS3.Components.Shared;

public partial class OverviewReportSettingsCard : ComponentBase
{
    private bool pageIsInitialized;
    /// <summary>
    /// The text fields start as string.Empty rather than null, so they can be read, measured or
    /// compared before anything assigns them.
    /// </summary>
    private string errorPanelText = string.Empty;
    private string globalSearch_SearchText = string.Empty;
    private string companyProfit_DetailniRozpis = string.Empty;
    /// <summary>
    /// Until one of these dates is assigned, it stays at DateTime.MinValue.
    /// </summary>
    private DateTime debtors_DatumVystaveniOd;
    private DateTime creditors_DatumVystaveniOd;
    private DateTime invoicesDue_DatumVystaveniOd;
    /// <summary>
    /// Each string sits beside the DateTime field with the same prefix, but the two are separate
    /// fields, so setting one does not change the other.
    /// </summary>
    private string debtors_DatumVystaveniOdForBind = string.Empty;
    private string creditors_DatumVystaveniOdForBind = string.Empty;
    private string invoicesDue_DatumVystaveniOdForBind = string.Empty;

    // Prodej období
    public bool salesReport_UseVystaveneFaktury;

    public bool salesReport_UseProdejky;
    public bool salesReport_UseProdejeTentoTyden;
    public bool salesReport_UseProdejeMinulyTyden;
    public bool salesReport_UseProdejeTentoRok;
    public bool salesReport_UseProdejeMinulyRok;
    public bool salesReport_UseCenyVcetneDPH;
    public int salesReport_AktualniRok;

    // Ekonomická historie firmy
    public bool companyProfit_UseZiskTentoRok;

    public bool companyProfit_UseZiskMinulyRok;
    public int companyProfit_AktualniRok;
    /// <summary>
    /// The explicit false only repeats the bool default. Unlike its public neighbours in this
    /// section, this field is private.
    /// </summary>
    private bool showCompanyProfitDetailniRozpis = false;

    // TOP Obraty u odběratelů
    public bool turnoverCustomers_UseCenyVcetneDPH;

    public bool turnoverCustomers_UseVystaveneFaktury;
    public bool turnoverCustomers_UseProdejky;
    public bool turnoverCustomers_UsePouzeUhrazene;
    public bool turnoverCustomers_UseObratyTentoRok;
    public bool turnoverCustomers_UseObratyMinulyRok;
    /// <summary>
    /// At the int default of 0, this count limits to zero entries until a positive value is set.
    /// The other MaxTOPCount fields start the same way.
    /// </summary>
    public int turnoverCustomers_MaxTOPCount;
    public int turnoverCustomers_AktualniRok;

    // TOP dlužníci
    public bool debtors_UseNeuhrazeneDokladyVeSplatnosti;

    public bool debtors_UseZalohoveFaktury;
    public bool debtors_UseMzdoveDoklady;
    public int debtors_PocetTolerovanychDni;
    /// <summary>
    /// The decimal thresholds start at 0m, as do their creditors and invoicesDue counterparts.
    /// </summary>
    public decimal debtors_IgnorovatNedoplatkyVyse;
    public bool debtors_UseDatumVystaveniOd;
    public int debtors_MaxTOPCount;

    // TOP Věřitelé
    public bool creditors_UseNeuhrazeneDokladyVeSplatnosti;

    public bool creditors_UseZalohoveFaktury;
    public bool creditors_UseMzdoveDoklady;
    public int creditors_PocetTolerovanychDni;
    public decimal creditors_IgnorovatNedoplatkyVyse;
    public bool creditors_UseDatumVystaveniOd;
    public int creditors_MaxTOPCount;

    // Nadcházející splatné doklady
    public bool invoicesDue_UseZalohoveFaktury;

    public bool invoicesDue_UseMzdoveDoklady;
    public bool invoicesDue_UsePrikazCastky;
    public bool invoicesDue_UseDokladyPoSplatnostiPocetDnu;
    public int invoicesDue_DokladyPoSplatnostiPocetDnu;
    public decimal invoicesDue_IgnorovatNedoplatkyVyse;
    public bool invoicesDue_UseDatumVystaveniOd;

    // Stav peněz v hotovosti a bance
    public bool cashBankState_UseBankUcty;

    public bool cashBankState_UsePokladny;

    // Poslední akce nad doklady
    public bool globalAction_UseFakturaPrijata;

    public bool globalAction_UseFakturaVydana;
    public bool globalAction_UseObjednavkaPrijata;
    public bool globalAction_UseObjednavkaVydana;
    public bool globalAction_UseDodaciListVydany;
    public bool globalAction_UseDodaciListPrijaty;
    public bool globalAction_UseProdejka;
    public bool globalAction_UseAkcePridani;
    public bool globalAction_UseAkceZmena;
    public bool globalAction_UseAkceStorno;
    public bool globalAction_UseAkceOdstorno;
    public bool globalAction_UseAkceZruseni;
    public bool globalAction_UseAkceOstatni;
    /// <summary>
    /// The day limit is an int with a default of 0, like the PocetTolerovanychDni and PocetDnu day
    /// counts in the other sections.
    /// </summary>
    public int globalAction_MaxGlAkceDays;

    // Nejprodávanější družstvo moje výrobky
    public int salesCompanyProducts_StartovaciRok;

    // Top doklady firmy...
    public int companyDocuments_StartovaciRok;

    public bool companyDocuments_UseFakturaPrijata;
    public bool companyDocuments_UseFakturaVydana;
    public bool companyDocuments_UseObjednavkaPrijata;
    public bool companyDocuments_UseObjednavkaVydana;
    public bool companyDocuments_UseDodaciListPrijaty;
    public bool companyDocuments_UseDodaciListVydany;
    public bool companyDocuments_UseProdejka;
    public bool companyDocuments_UseNabidkaPrijata;
    public bool companyDocuments_UseNabidkaVydana;
    public bool companyDocuments_UsePoptavkaPrijata;
    public bool companyDocuments_UsePoptavkaVydana;

    // Globální vyhledávání v dokladech, odběratelích a dodavatelích...
    public int globalSearch_StartovaciRok;

    public bool globalSearch_WholeWordsOnly;
    public bool globalSearch_UseCaseSensitive;
    /// <summary>
    /// This setting is an int rather than a bool, so it can hold more than two modes. It starts at
    /// 0.
    /// </summary>
    public int globalSearch_MoreWordsMode;
    public bool globalSearch_UseFakturaPrijata;
    public bool globalSearch_UseFakturaVydana;
    public bool globalSearch_UseObjednavkaPrijata;
    public bool globalSearch_UseObjednavkaVydana;
    public bool globalSearch_UseDodaciListPrijaty;
    public bool globalSearch_UseDodaciListVydany;
    public bool globalSearch_UseProdejka;
    public bool globalSearch_UseNabidkaPrijata;
    public bool globalSearch_UseNabidkaVydana;
    public bool globalSearch_UsePoptavkaPrijata;
    public bool globalSearch_UsePoptavkaVydana;

    private ElementReference autoFocusInput;
}
