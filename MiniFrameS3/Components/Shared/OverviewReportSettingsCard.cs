/*
 * Validates and saves the settings a user picks for one kind of overview report, then passes them
 * on through the SettingsAction callback. OKClick branches on ReportType and checks that report's
 * component fields. Any failed check puts a message in errorPanelText, calls the JavaScript
 * function OnScrollEvent, re-renders and returns, so nothing is saved. If all checks pass, the
 * values are written into a SimpleSettings under a section named after the report. The serialized
 * string is then inserted or updated in the PrehledoveSestavySettings table, one row per
 * ReportType, before the callback runs. Smaller members open and close the CompanyProfit detail
 * editor, check search-word lengths and focus the search input.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Data.Sqlite;
using Microsoft.JSInterop;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Shared
{
  public partial class OverviewReportSettingsCard: ComponentBase
  {

    /// <summary>
    /// Used only to call the page's OnScrollEvent JavaScript function each time OKClick rejects the
    /// input and shows errorPanelText.
    /// </summary>
    [Inject] IJSRuntime JsRuntime { get; set; }


    /// <summary>
    /// Work runs in a fixed order: validate for the current ReportType, fill the settings object,
    /// save it, then look up, insert or update the database row, and last raise SettingsAction.
    /// Each validation failure returns before ss.Save, the database and the callback, so a rejected
    /// form changes no stored settings.
    /// </summary>
    async Task OKClick()
    {
      // Clears any message left from an earlier click, so a valid submit no longer shows the old
      // error.
      errorPanelText = String.Empty;
      // KontrolaPristupu and PopisKontrolovanehoPristupu are only read by the CompanyDocuments and
      // GlobalSearch branches, which reset them before running their permission checks.
      bool KontrolaPristupu = false;
      string PopisKontrolovanehoPristupu = string.Empty;

      // Every report type writes into this one instance. The "main" section records which agenda
      // and report type the rest of the data belongs to, and OutputString later gives the
      // serialized text for both the database and the callback.
      SimpleSettings ss = new();
      ss.WriteString("main", "AgendaID", BaseApplication.LoginInfo.LastAgendaID);
      ss.WriteInteger("main", "ReportType", (int)ReportType);

      // Each case writes only its own section, plus "main". A ReportType with no matching case
      // writes just the "main" values and is still saved.
      switch(ReportType)
      {
        case OverviewReportTypeEnum.SalesReport:
          // At least one of the two source flags must be set. With both false there would be no
          // documents to total, so the user gets an error and nothing is saved.
          if (!salesReport_UseVystaveneFaktury && !salesReport_UseProdejky)
          {
            errorPanelText = "Do výpočtu je nutné zahrnout alespoň jeden modul.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }
          // At least one of the four period flags must be on, for this week, last week, this year
          // or last year. Otherwise no report would be produced.
          if (!salesReport_UseProdejeTentoTyden && !salesReport_UseProdejeMinulyTyden && !salesReport_UseProdejeTentoRok && !salesReport_UseProdejeMinulyRok)
          {
            errorPanelText = "Aktivujte alespoň jednu sestavu.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }
          
          ss.WriteBool("SalesReport", "UseVystaveneFaktury", salesReport_UseVystaveneFaktury);
          ss.WriteBool("SalesReport", "UseProdejky", salesReport_UseProdejky);
          ss.WriteBool("SalesReport", "UseProdejeTentoTyden", salesReport_UseProdejeTentoTyden);
          ss.WriteBool("SalesReport", "UseProdejeMinulyTyden", salesReport_UseProdejeMinulyTyden);
          ss.WriteBool("SalesReport", "UseProdejeTentoRok", salesReport_UseProdejeTentoRok);
          ss.WriteBool("SalesReport", "UseProdejeMinulyRok", salesReport_UseProdejeMinulyRok);
          ss.WriteBool("SalesReport", "UseCenyVcetneDPH", salesReport_UseCenyVcetneDPH);
          // CisloAdresy and NazevAdresy are shared component fields. The SalesReport,
          // SalesCompanyProducts, CompanyDocuments and GlobalSearch sections each store their own
          // copy of them.
          ss.WriteInteger("SalesReport", "AktualniRok", salesReport_AktualniRok);
          ss.WriteInteger("SalesReport", "CisloAdresy", CisloAdresy);
          ss.WriteString("SalesReport", "NazevAdresy", NazevAdresy);

          break;

        case OverviewReportTypeEnum.CompanyProfit:
          // CompanyProfit needs at least one of its two year flags. The detail breakdown string
          // needs no check and is stored as it stands.
          if (!companyProfit_UseZiskTentoRok && !companyProfit_UseZiskMinulyRok)
          {
            errorPanelText = "Aktivujte alespoň jednu sestavu.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }

          ss.WriteBool("CompanyProfit", "UseZiskTentoRok", companyProfit_UseZiskTentoRok);
          ss.WriteBool("CompanyProfit", "UseZiskMinulyRok", companyProfit_UseZiskMinulyRok);
          ss.WriteInteger("CompanyProfit", "AktualniRok", companyProfit_AktualniRok);
          // companyProfit_DetailniRozpis is filled by
          // CompanyProfitDetailniRozpisSettingsCardAction when the detail editor returns a
          // non-null result.
          ss.WriteString("CompanyProfit", "DetailniRozpis", companyProfit_DetailniRozpis);
          break;

        case OverviewReportTypeEnum.TurnoverCustomers:
          // Uses the same two rules as SalesReport: at least one source flag and at least one year
          // flag. A third rule caps the TOP list length.
          if (!turnoverCustomers_UseVystaveneFaktury && !turnoverCustomers_UseProdejky)
          {
            errorPanelText = "Do výpočtu je nutné zahrnout alespoň jeden modul.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }
          if (!turnoverCustomers_UseObratyTentoRok && !turnoverCustomers_UseObratyMinulyRok)
          {
            errorPanelText = "Aktivujte alespoň jednu sestavu.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }
          // Only an upper limit is enforced. For example, 51 is rejected, while 50, 0 or a
          // negative value pass through unchanged.
          if (turnoverCustomers_MaxTOPCount > 50)
          {
            errorPanelText = "Zobrazit můžete max. TOP 50 odběratelů";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }

          ss.WriteBool("TurnoverCustomers", "UseCenyVcetneDPH", turnoverCustomers_UseCenyVcetneDPH);
          ss.WriteBool("TurnoverCustomers", "UseVystaveneFaktury", turnoverCustomers_UseVystaveneFaktury);
          ss.WriteBool("TurnoverCustomers", "UseProdejky", turnoverCustomers_UseProdejky);
          ss.WriteBool("TurnoverCustomers", "UsePouzeUhrazene", turnoverCustomers_UsePouzeUhrazene);
          ss.WriteBool("TurnoverCustomers", "UseObratyTentoRok", turnoverCustomers_UseObratyTentoRok);
          ss.WriteBool("TurnoverCustomers", "UseObratyMinulyRok", turnoverCustomers_UseObratyMinulyRok);
          ss.WriteInteger("TurnoverCustomers", "MaxTOPCount", turnoverCustomers_MaxTOPCount);
          ss.WriteInteger("TurnoverCustomers", "AktualniRok", turnoverCustomers_AktualniRok);
          
          break;

        case OverviewReportTypeEnum.Debtors:
          // The 50 limit here and in the Creditors branch matches the TurnoverCustomers branch.
          // Only values above 50 are rejected.
          if (debtors_MaxTOPCount > 50)
          {
            errorPanelText = "Zobrazit můžete max. TOP 50 dlužníků.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }
          // The date is parsed only when the filter is switched on. With the flag off,
          // debtors_DatumVystaveniOd keeps whatever value it already had, and that value is still
          // written below next to UseDatumVystaveniOd = false.
          if (debtors_UseDatumVystaveniOd)
          {
            try
            {
              // The bound text is read with Czech culture rules, so input in day.month.year form
              // such as "1.1.2020" parses. Any parse exception falls into the catch and rejects
              // the form.
              debtors_DatumVystaveniOd = Convert.ToDateTime(debtors_DatumVystaveniOdForBind, CultureInfo.GetCultureInfo("cs-CZ"));
            }
            catch
            {
              // The sample date in the message uses a year three less than the current one, so it
              // always names a past date.
              errorPanelText = String.Format("Zadejte platný datum (např. 1.1.{0}).", DateTime.Now.Year - 3);
              await JsRuntime.InvokeVoidAsync("OnScrollEvent");
              StateHasChanged();
              return;
            }
          }
          // If the logged-in user lacks the AR_MzdoveDoklady right, the flag is forced off before
          // saving instead of showing an error. The same is done for Creditors and InvoicesDue.
          if (!BaseApplication.LoginInfo.AR_MzdoveDoklady)
          {
            debtors_UseMzdoveDoklady = false;
          }

          ss.WriteBool("Debtors", "UseNeuhrazeneDokladyVeSplatnosti", debtors_UseNeuhrazeneDokladyVeSplatnosti);
          ss.WriteBool("Debtors", "UseZalohoveFaktury", debtors_UseZalohoveFaktury);
          ss.WriteBool("Debtors", "UseMzdoveDoklady", debtors_UseMzdoveDoklady);
          ss.WriteInteger("Debtors", "PocetTolerovanychDni", debtors_PocetTolerovanychDni);
          // Numbers and dates are stored as culture-invariant text. The stored value therefore
          // does not depend on the Czech format used for input and reads back the same way under
          // any server culture.
          ss.WriteString("Debtors", "IgnorovatNedoplatkyVyse", Convert.ToString(debtors_IgnorovatNedoplatkyVyse, CultureInfo.InvariantCulture));
          ss.WriteBool("Debtors", "UseDatumVystaveniOd", debtors_UseDatumVystaveniOd);
          ss.WriteString("Debtors", "DatumVystaveniOd", Convert.ToString(debtors_DatumVystaveniOd, CultureInfo.InvariantCulture));
          ss.WriteInteger("Debtors", "MaxTOPCount", debtors_MaxTOPCount);
          break;


        case OverviewReportTypeEnum.Creditors:
          // Uses the same checks as Debtors, against the creditors_ fields: a TOP limit of 50, an
          // optional Czech-culture date and the payroll flag forced off without the right.
          if (creditors_MaxTOPCount > 50)
          {
            errorPanelText = "Zobrazit můžete max. TOP 50 věřitelů.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }
          if (creditors_UseDatumVystaveniOd)
          {
            try
            {
              creditors_DatumVystaveniOd = Convert.ToDateTime(creditors_DatumVystaveniOdForBind, CultureInfo.GetCultureInfo("cs-CZ"));
            }
            catch
            {
              errorPanelText = String.Format("Zadejte platný datum (např. 1.1.{0}).", DateTime.Now.Year - 3);
              await JsRuntime.InvokeVoidAsync("OnScrollEvent");
              StateHasChanged();
              return;
            }
          }
          if (!BaseApplication.LoginInfo.AR_MzdoveDoklady)
          {
            creditors_UseMzdoveDoklady = false;
          }

          ss.WriteBool("Creditors", "UseNeuhrazeneDokladyVeSplatnosti", creditors_UseNeuhrazeneDokladyVeSplatnosti);
          ss.WriteBool("Creditors", "UseZalohoveFaktury", creditors_UseZalohoveFaktury);
          ss.WriteBool("Creditors", "UseMzdoveDoklady", creditors_UseMzdoveDoklady);
          ss.WriteInteger("Creditors", "PocetTolerovanychDni", creditors_PocetTolerovanychDni);
          ss.WriteString("Creditors", "IgnorovatNedoplatkyVyse", Convert.ToString(creditors_IgnorovatNedoplatkyVyse, CultureInfo.InvariantCulture));
          ss.WriteBool("Creditors", "UseDatumVystaveniOd", creditors_UseDatumVystaveniOd);
          ss.WriteString("Creditors", "DatumVystaveniOd", Convert.ToString(creditors_DatumVystaveniOd, CultureInfo.InvariantCulture));
          ss.WriteInteger("Creditors", "MaxTOPCount", creditors_MaxTOPCount);
          break;

        case OverviewReportTypeEnum.InvoicesDue:

          // InvoicesDue has no module or TOP-count rule. Only its optional date has to parse.
          if (invoicesDue_UseDatumVystaveniOd)
          {
            try
            {
              invoicesDue_DatumVystaveniOd = Convert.ToDateTime(invoicesDue_DatumVystaveniOdForBind, CultureInfo.GetCultureInfo("cs-CZ"));
            }
            catch
            {
              errorPanelText = String.Format("Zadejte platný datum (např. 1.1.{0}).", DateTime.Now.Year - 3);
              await JsRuntime.InvokeVoidAsync("OnScrollEvent");
              StateHasChanged();
              return;
            }
          }
          if (!BaseApplication.LoginInfo.AR_MzdoveDoklady)
          {
            invoicesDue_UseMzdoveDoklady = false;
          }

          ss.WriteBool("InvoicesDue", "UseZalohoveFaktury", invoicesDue_UseZalohoveFaktury);
          ss.WriteBool("InvoicesDue", "UseMzdoveDoklady", invoicesDue_UseMzdoveDoklady);
          ss.WriteBool("InvoicesDue", "UsePrikazCastky", invoicesDue_UsePrikazCastky);
          ss.WriteBool("InvoicesDue", "UseDokladyPoSplatnostiPocetDnu", invoicesDue_UseDokladyPoSplatnostiPocetDnu);
          ss.WriteInteger("InvoicesDue", "DokladyPoSplatnostiPocetDnu", invoicesDue_DokladyPoSplatnostiPocetDnu);
          ss.WriteString("InvoicesDue", "IgnorovatNedoplatkyVyse", Convert.ToString(invoicesDue_IgnorovatNedoplatkyVyse, CultureInfo.InvariantCulture));
          ss.WriteBool("InvoicesDue", "UseDatumVystaveniOd", invoicesDue_UseDatumVystaveniOd);
          ss.WriteString("InvoicesDue", "DatumVystaveniOd", Convert.ToString(invoicesDue_DatumVystaveniOd, CultureInfo.InvariantCulture));
          break;

        case OverviewReportTypeEnum.CashBankState:
          // At least one of the bank-account and cash-desk flags is required.
          if (!cashBankState_UseBankUcty && !cashBankState_UsePokladny)
          {
            errorPanelText = "Do výpočtu je nutné zahrnout alespoň jeden modul.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }

          ss.WriteBool("CashBankState", "UseBankUcty", cashBankState_UseBankUcty);
          ss.WriteBool("CashBankState", "UsePokladny", cashBankState_UsePokladny);


          break;

        case OverviewReportTypeEnum.GlobalAction:

          // Two independent minimums apply: at least one of the seven document modules and at
          // least one of the six action kinds.
          if (!globalAction_UseFakturaPrijata && !globalAction_UseFakturaVydana && !globalAction_UseObjednavkaPrijata && !globalAction_UseObjednavkaVydana && !globalAction_UseDodaciListVydany && !globalAction_UseDodaciListPrijaty && !globalAction_UseProdejka)
          {
            errorPanelText = "Je nutné aktivovat alespoň jeden modul.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }
          if (!globalAction_UseAkcePridani && !globalAction_UseAkceZmena && !globalAction_UseAkceStorno && !globalAction_UseAkceOdstorno && !globalAction_UseAkceZruseni && !globalAction_UseAkceOstatni)
          {
            errorPanelText = "Je nutné aktivovat alespoň jednu akci.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }
          // Values below 1 are quietly raised to 1 rather than rejected, so 0 or -3 is saved as 1.
          // Values above 7 are rejected by the next check, so the saved range is 1 to 7.
          if (globalAction_MaxGlAkceDays < 1)
          {
            globalAction_MaxGlAkceDays = 1;
          }

          if (globalAction_MaxGlAkceDays > 7)
          {
            errorPanelText = "Sledovat aktivity je možné max. 7 dnů zpátky.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }

          ss.WriteBool("GlobalAction", "UseFakturaPrijata", globalAction_UseFakturaPrijata);
          ss.WriteBool("GlobalAction", "UseFakturaVydana", globalAction_UseFakturaVydana);
          ss.WriteBool("GlobalAction", "UseObjednavkaPrijata", globalAction_UseObjednavkaPrijata);
          ss.WriteBool("GlobalAction", "UseObjednavkaVydana", globalAction_UseObjednavkaVydana);
          ss.WriteBool("GlobalAction", "UseDodaciListVydany", globalAction_UseDodaciListVydany);
          ss.WriteBool("GlobalAction", "UseDodaciListPrijaty", globalAction_UseDodaciListPrijaty);
          ss.WriteBool("GlobalAction", "UseProdejka", globalAction_UseProdejka);

          ss.WriteBool("GlobalAction", "UseAkcePridani", globalAction_UseAkcePridani);
          ss.WriteBool("GlobalAction", "UseAkceZmena", globalAction_UseAkceZmena);
          ss.WriteBool("GlobalAction", "UseAkceStorno", globalAction_UseAkceStorno);
          ss.WriteBool("GlobalAction", "UseAkceOdstorno", globalAction_UseAkceOdstorno);
          ss.WriteBool("GlobalAction", "UseAkceZruseni", globalAction_UseAkceZruseni);
          ss.WriteBool("GlobalAction", "UseAkceOstatni", globalAction_UseAkceOstatni);

          ss.WriteInteger("GlobalAction", "MaxGlAkceDays", globalAction_MaxGlAkceDays);

          break;

        case OverviewReportTypeEnum.SalesCompanyProducts:

          // SalesCompanyProducts has no validation and always reaches ss.Save.
          ss.WriteInteger("SalesCompanyProducts", "StartovaciRok", salesCompanyProducts_StartovaciRok);
          ss.WriteInteger("SalesCompanyProducts", "CisloAdresy", CisloAdresy);
          ss.WriteString("SalesCompanyProducts", "NazevAdresy", NazevAdresy);

          break;

        case OverviewReportTypeEnum.CompanyDocuments:

          // At least one of the eleven document modules must be selected before permissions are
          // checked.
          if (!companyDocuments_UseFakturaPrijata && !companyDocuments_UseFakturaVydana && !companyDocuments_UseObjednavkaPrijata && !companyDocuments_UseObjednavkaVydana && !companyDocuments_UseDodaciListVydany && !companyDocuments_UseDodaciListPrijaty && !companyDocuments_UseProdejka && !companyDocuments_UseNabidkaPrijata && !companyDocuments_UseNabidkaVydana && !companyDocuments_UsePoptavkaPrijata && !companyDocuments_UsePoptavkaVydana)
          {
            errorPanelText = "Je nutné aktivovat alespoň jeden modul.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }

          // Each selected module is checked against the matching AR_ right of the logged-in user.
          // Every failed check overwrites the description, so the message names the last failing
          // module in this order. For example, if both FakturaPrijata and Prodejka are denied, the
          // message shows "Prodejky".
          KontrolaPristupu = false;
          PopisKontrolovanehoPristupu = string.Empty;

          if (companyDocuments_UseFakturaPrijata && !BaseApplication.LoginInfo.AR_FakturyPrijate)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Faktury přijaté";
          }

          if (companyDocuments_UseFakturaVydana && !BaseApplication.LoginInfo.AR_FakturyVystavene)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Faktury vystavené";
          }

          if (companyDocuments_UseObjednavkaPrijata && !BaseApplication.LoginInfo.AR_ObjednavkyPrijate)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Objednávky přijaté";
          }

          if (companyDocuments_UseObjednavkaVydana && !BaseApplication.LoginInfo.AR_ObjednavkyVystavene)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Objednávky vystavené";
          }

          if (companyDocuments_UseDodaciListPrijaty && !BaseApplication.LoginInfo.AR_DodaciListyPrijate)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Dodací listy přijaté";
          }

          if (companyDocuments_UseDodaciListVydany && !BaseApplication.LoginInfo.AR_DodaciListyVystavene)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Dodací listy vystavené";
          }

          if (companyDocuments_UseProdejka && !BaseApplication.LoginInfo.AR_Prodejky)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Prodejky";
          }

          if (companyDocuments_UseNabidkaPrijata && !BaseApplication.LoginInfo.AR_NabidkyPrijate)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Nabídky přijaté";
          }

          if (companyDocuments_UseNabidkaVydana && !BaseApplication.LoginInfo.AR_NabidkyVystavene)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Nabídky vystavené";
          }

          if (companyDocuments_UsePoptavkaPrijata && !BaseApplication.LoginInfo.AR_PoptavkyPrijate)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Poptávky přijaté";
          }

          if (companyDocuments_UsePoptavkaVydana && !BaseApplication.LoginInfo.AR_PoptavkyVystavene)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Poptávky vystavené";
          }

          // The error text is the module description, then "=>", then the text from
          // Common.Utils.GetAccessDeniedText.
          if (KontrolaPristupu)
          {
            errorPanelText = String.Format("{0} => {1}", PopisKontrolovanehoPristupu, Common.Utils.GetAccessDeniedText());
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }

          // Reached only when every selected module passed the permission check.
          ss.WriteInteger("CompanyDocuments", "StartovaciRok", companyDocuments_StartovaciRok);
          ss.WriteInteger("CompanyDocuments", "CisloAdresy", CisloAdresy);
          ss.WriteString("CompanyDocuments", "NazevAdresy", NazevAdresy);

          ss.WriteBool("CompanyDocuments", "UseFakturaPrijata", companyDocuments_UseFakturaPrijata);
          ss.WriteBool("CompanyDocuments", "UseFakturaVydana", companyDocuments_UseFakturaVydana);
          ss.WriteBool("CompanyDocuments", "UseObjednavkaPrijata", companyDocuments_UseObjednavkaPrijata);
          ss.WriteBool("CompanyDocuments", "UseObjednavkaVydana", companyDocuments_UseObjednavkaVydana);
          ss.WriteBool("CompanyDocuments", "UseDodaciListPrijaty", companyDocuments_UseDodaciListPrijaty);
          ss.WriteBool("CompanyDocuments", "UseDodaciListVydany", companyDocuments_UseDodaciListVydany);
          ss.WriteBool("CompanyDocuments", "UseProdejka", companyDocuments_UseProdejka);
          ss.WriteBool("CompanyDocuments", "UseNabidkaPrijata", companyDocuments_UseNabidkaPrijata);
          ss.WriteBool("CompanyDocuments", "UseNabidkaVydana", companyDocuments_UseNabidkaVydana);
          ss.WriteBool("CompanyDocuments", "UsePoptavkaPrijata", companyDocuments_UsePoptavkaPrijata);
          ss.WriteBool("CompanyDocuments", "UsePoptavkaVydana", companyDocuments_UsePoptavkaVydana);

          break;

        case OverviewReportTypeEnum.GlobalSearch:

          // The trimmed text replaces the field itself, so both the length checks and the stored
          // SearchText use it without leading or trailing spaces.
          globalSearch_SearchText = globalSearch_SearchText.Trim();

          if (String.IsNullOrEmpty(globalSearch_SearchText))
          {
            errorPanelText = "Zadejte hledaný text.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }

          // In mode 2 the whole trimmed text must be at least 3 characters. Other modes need every
          // space-separated word to be that long. For example, "ab cde" passes in mode 2 (length
          // 6) but fails otherwise because "ab" has 2 characters.
          if (globalSearch_MoreWordsMode == 2)
          {
            // Aktivní mód 2 - pouze jedno delší slovo
            if (globalSearch_SearchText.Length < 3)
            {
              errorPanelText = "Hledaný text musí obsahovat alespoň 3 písmena.";
              await JsRuntime.InvokeVoidAsync("OnScrollEvent");
              StateHasChanged();
              return;
            }
          }
          else
          {
            // Standardní kontrola délky slov v textu
            if (!CheckSearchTextWords(globalSearch_SearchText, 3))
            {
              errorPanelText = "Hledaný text (resp. jednotlivá slova oddělená mezerou) musí obsahovat alespoň 3 písmena.";
              await JsRuntime.InvokeVoidAsync("OnScrollEvent");
              StateHasChanged();
              return;
            }
          }


          // The module and permission checks run only after the text checks pass, so a short
          // search text is reported before a missing module or right.
          if (!globalSearch_UseFakturaPrijata && !globalSearch_UseFakturaVydana && !globalSearch_UseObjednavkaPrijata && !globalSearch_UseObjednavkaVydana && !globalSearch_UseDodaciListVydany && !globalSearch_UseDodaciListPrijaty && !globalSearch_UseProdejka && !globalSearch_UseNabidkaPrijata && !globalSearch_UseNabidkaVydana && !globalSearch_UsePoptavkaPrijata && !globalSearch_UsePoptavkaVydana)
          {
            errorPanelText = "Je nutné aktivovat alespoň jeden modul, v kterém chcete hledat.";
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }

          // The same eleven permission checks as CompanyDocuments run against the globalSearch_
          // flags. The last failing module in order is again the one named.
          KontrolaPristupu = false;
          PopisKontrolovanehoPristupu = string.Empty;

          if (globalSearch_UseFakturaPrijata && !BaseApplication.LoginInfo.AR_FakturyPrijate)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Faktury přijaté";
          }

          if (globalSearch_UseFakturaVydana && !BaseApplication.LoginInfo.AR_FakturyVystavene)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Faktury vystavené";
          }

          if (globalSearch_UseObjednavkaPrijata && !BaseApplication.LoginInfo.AR_ObjednavkyPrijate)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Objednávky přijaté";
          }

          if (globalSearch_UseObjednavkaVydana && !BaseApplication.LoginInfo.AR_ObjednavkyVystavene)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Objednávky vystavené";
          }

          if (globalSearch_UseDodaciListPrijaty && !BaseApplication.LoginInfo.AR_DodaciListyPrijate)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Dodací listy přijaté";
          }

          if (globalSearch_UseDodaciListVydany && !BaseApplication.LoginInfo.AR_DodaciListyVystavene)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Dodací listy vystavené";
          }

          if (globalSearch_UseProdejka && !BaseApplication.LoginInfo.AR_Prodejky)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Prodejky";
          }

          if (globalSearch_UseNabidkaPrijata && !BaseApplication.LoginInfo.AR_NabidkyPrijate)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Nabídky přijaté";
          }

          if (globalSearch_UseNabidkaVydana && !BaseApplication.LoginInfo.AR_NabidkyVystavene)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Nabídky vystavené";
          }

          if (globalSearch_UsePoptavkaPrijata && !BaseApplication.LoginInfo.AR_PoptavkyPrijate)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Poptávky přijaté";
          }

          if (globalSearch_UsePoptavkaVydana && !BaseApplication.LoginInfo.AR_PoptavkyVystavene)
          {
            KontrolaPristupu = true;
            PopisKontrolovanehoPristupu = "Poptávky vystavené";
          }

          if (KontrolaPristupu)
          {
            errorPanelText = String.Format("{0} => {1}", PopisKontrolovanehoPristupu, Common.Utils.GetAccessDeniedText());
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            return;
          }
          
          ss.WriteInteger("GlobalSearch", "StartovaciRok", globalSearch_StartovaciRok);

          ss.WriteInteger("GlobalSearch", "CisloAdresy", CisloAdresy);
          ss.WriteString("GlobalSearch", "NazevAdresy", NazevAdresy);

          // The stored SearchText is the trimmed version, not the raw input.
          ss.WriteString("GlobalSearch", "SearchText", globalSearch_SearchText);

          ss.WriteBool("GlobalSearch", "WholeWordsOnly", globalSearch_WholeWordsOnly);
          ss.WriteBool("GlobalSearch", "UseCaseSensitive", globalSearch_UseCaseSensitive);
          ss.WriteInteger("GlobalSearch", "MoreWordsMode", globalSearch_MoreWordsMode);

          ss.WriteBool("GlobalSearch", "UseFakturaPrijata", globalSearch_UseFakturaPrijata);
          ss.WriteBool("GlobalSearch", "UseFakturaVydana", globalSearch_UseFakturaVydana);
          ss.WriteBool("GlobalSearch", "UseObjednavkaPrijata", globalSearch_UseObjednavkaPrijata);
          ss.WriteBool("GlobalSearch", "UseObjednavkaVydana", globalSearch_UseObjednavkaVydana);
          ss.WriteBool("GlobalSearch", "UseDodaciListPrijaty", globalSearch_UseDodaciListPrijaty);
          ss.WriteBool("GlobalSearch", "UseDodaciListVydany", globalSearch_UseDodaciListVydany);
          ss.WriteBool("GlobalSearch", "UseProdejka", globalSearch_UseProdejka);
          ss.WriteBool("GlobalSearch", "UseNabidkaPrijata", globalSearch_UseNabidkaPrijata);
          ss.WriteBool("GlobalSearch", "UseNabidkaVydana", globalSearch_UseNabidkaVydana);
          ss.WriteBool("GlobalSearch", "UsePoptavkaPrijata", globalSearch_UsePoptavkaPrijata);
          ss.WriteBool("GlobalSearch", "UsePoptavkaVydana", globalSearch_UsePoptavkaVydana);

          break;
      }


      // Called only once a branch has finished without error. ss.OutputString, read by the
      // database code and the callback below, comes after this call.
      ss.Save();


      //Uložíme nastavení do databáze

      int id = 0;
      // Finds the existing row for this report type. The table holds one settings row per
      // ReportType, and the row's ID decides between insert and update.
      using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
      {
        cmd.CommandText = "SELECT ID FROM PrehledoveSestavySettings WHERE ReportType = @ReportType";
        cmd.Parameters.AddWithValue("@ReportType", (int)ReportType);

        // ExecuteScalarAsync gives null when no row matches, so id stays 0 and the insert path
        // runs.
        object? o = await cmd.ExecuteScalarAsync();

        if (o != null)
        {
          // The scalar is converted through its string form. For example, a stored ID of 7 becomes
          // the int 7.
          id = Convert.ToInt32(o.ToString());
        }
      }

      // An id of 0 means no row was found. A new row is inserted holding the report type, so the
      // next save for that type finds it and updates it.
      if (id == 0)
      {
        using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
        {
          cmd.CommandText = "INSERT INTO PrehledoveSestavySettings (Settings, ReportType) VALUES (@Settings, @ReportType)";
          cmd.Parameters.AddWithValue("@Settings", ss.OutputString);
          cmd.Parameters.AddWithValue("@ReportType", (int)ReportType);

          await cmd.ExecuteNonQueryAsync();
        }
      }
      else
      {
        // The update is matched by row ID, not by report type. Only the settings text changes, and
        // ReportType stays as first inserted.
        using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
        {
          cmd.CommandText = "UPDATE PrehledoveSestavySettings SET Settings = @Settings WHERE ID = @ID";
          cmd.Parameters.AddWithValue("@Settings", ss.OutputString);
          cmd.Parameters.AddWithValue("@ID", id);

          await cmd.ExecuteNonQueryAsync();
        }
      }

      // Raised only after the database write has finished, with the same serialized string that
      // was just stored.
      await SettingsAction.InvokeAsync(ss.OutputString);
    }

    #region Detailní rozpis
    /// <summary>
    /// Shows the CompanyProfit detail editor by setting the flag and re-rendering.
    /// CompanyProfitDetailniRozpisSettingsCardAction hides it again.
    /// </summary>
    void CompanyProfitDetailniRozpisClick()
    {
      showCompanyProfitDetailniRozpis = true;
      StateHasChanged();
    }
    
    /// <summary>
    /// Closes the detail editor in every case. A non-null Result replaces
    /// companyProfit_DetailniRozpis, while null keeps the earlier value, which OKClick later
    /// stores.
    /// </summary>
    void CompanyProfitDetailniRozpisSettingsCardAction(string? Result)
    {
      showCompanyProfitDetailniRozpis = false;
      StateHasChanged();

      if (Result != null)
      {
        companyProfit_DetailniRozpis = Result;
      }
    }
    #endregion

    /// <summary>
    /// Returns false as soon as any space-separated piece is shorter than MinLength, and true if
    /// none is. The text is split only on single spaces, so two spaces in a row produce an empty
    /// piece of length 0. For example, "abc  def" fails while "abc def" passes. A text with no
    /// spaces is checked as one word.
    /// </summary>
    bool CheckSearchTextWords(string SearchText, int MinLength)
    {
      bool ret = false;

      //Rozdělíme text podle Space
      string[] words = SearchText.Split(' ');

      foreach(string w in words)
      {
        if (w.Length < MinLength)
        {
          return ret;
        }
      }

      ret = true;
      return ret;
    }

    /// <summary>
    /// Runs after every render, not only the first. While GlobalSearch is the selected report, the
    /// search input is focused again each time the component re-renders, for example after an error
    /// message is shown.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
      base.OnAfterRender(firstRender);

      if(ReportType == OverviewReportTypeEnum.GlobalSearch)
      {
        autoFocusInput.FocusAsync();
      }
    }
  }

}
