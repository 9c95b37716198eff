/*
 * Loads the saved settings of one overview report from the agenda SQLite database into this card's
 * form fields, and lets the card report a close back to its parent. OnInitializedAsync clears
 * pageIsInitialized, runs the base initialization, awaits LoadFormValues and then sets the flag
 * again, so the flag stays false for the whole load. LoadFormValues reads one Settings string for
 * the current ReportType and parses it with SimpleSettings. It then fills only the fields that
 * belong to that report's section, passing a default value for each read. CloseClick sends an
 * empty string to the parent through SettingsAction.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Data.Sqlite;
using System;
using System.Globalization;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace MiniFrameS3.Components.Shared
{
    public partial class OverviewReportSettingsCard
    {
        #region Inicializace editační stránky dokladu  

        /// <summary>
        /// Chooses both the database row to read and the switch branch that fills fields, so it
        /// must be set before initialization runs.
        /// </summary>
        [Parameter] public OverviewReportTypeEnum ReportType { get; set; }
        /// <summary>
        /// The parent's handler for card actions; CloseClick invokes it with an empty string.
        /// </summary>
        [Parameter] public EventCallback<string> SettingsAction { get; set; }
        [Parameter] public int CisloAdresy { get; set; }
        [Parameter] public string NazevAdresy { get; set; }

        /// <summary>
        /// pageIsInitialized is false from the start of this method until LoadFormValues has
        /// finished, so markup that checks the flag can hold back the form while fields still have
        /// their unloaded values.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Nastav proměnné stavu stránky
            pageIsInitialized = false;

            // Volání base metody
            await base.OnInitializedAsync();

            // Načti hodnoty formuláře
            await LoadFormValues();

            // Nastav proměnné stavu stránky
            pageIsInitialized = true;
        }

        /// <summary>
        /// Each report type stores its settings as one serialized SimpleSettings string in its own
        /// row. Only the fields of the current ReportType are assigned here; fields of other report
        /// types keep whatever values they had.
        /// </summary>
        private async Task LoadFormValues()
        {
            // Stays empty when no row exists. In that case every read below gets its default
            // value.
            string settingsData = String.Empty;

            // Načti uložené nastavení sestavy
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                // A parameter carries the report type, so the SQL text never changes with the enum
                // value.
                cmd.CommandText = "SELECT Settings FROM PrehledoveSestavySettings WHERE ReportType = @ReportType";

                // The enum is stored and compared as its integer value, so renumbering
                // OverviewReportTypeEnum would point each report at a different saved row.
                cmd.Parameters.AddWithValue("@ReportType", (int)ReportType);

                // ExecuteScalarAsync returns the first column of the first row, or null when no
                // row matches. If several rows share a ReportType, only the first one returned is
                // used.
                object data = await cmd.ExecuteScalarAsync();
                if (data != null)
                {
                    // A NULL column comes back as DBNull, whose ToString gives an empty string, so
                    // that case also falls through to the defaults.
                    settingsData = data.ToString()!;
                }
            }

            // Data mají sérializační formát SimpleSettings pro agendu
            SimpleSettings ss = new SimpleSettings(settingsData, false);

            // A ReportType with no case here leaves every form field untouched, and the card shows
            // whatever those fields held before.
            switch (ReportType)
            {
                case OverviewReportTypeEnum.GlobalSearch:

                    // The starting year defaults to the current year of the local clock when
                    // nothing has been saved.
                    globalSearch_StartovaciRok = ss.ReadInteger("GlobalSearch", "StartovaciRok", DateTime.Now.Year);
                    // The search text and match options are not read from storage. They are reset
                    // on every load, so only the year and the document-type choices carry over
                    // between sessions.
                    globalSearch_SearchText = "";
                    globalSearch_WholeWordsOnly = false;
                    globalSearch_UseCaseSensitive = false;
                    globalSearch_MoreWordsMode = 0;
                    // By default only received and issued invoices are searched; all other
                    // document types start switched off.
                    globalSearch_UseFakturaPrijata = ss.ReadBool("GlobalSearch", "UseFakturaPrijata", true);
                    globalSearch_UseFakturaVydana = ss.ReadBool("GlobalSearch", "UseFakturaVydana", true);
                    globalSearch_UseObjednavkaPrijata = ss.ReadBool("GlobalSearch", "UseObjednavkaPrijata", false);
                    globalSearch_UseObjednavkaVydana = ss.ReadBool("GlobalSearch", "UseObjednavkaVydana", false);
                    globalSearch_UseDodaciListPrijaty = ss.ReadBool("GlobalSearch", "UseDodaciListPrijaty", false);
                    globalSearch_UseDodaciListVydany = ss.ReadBool("GlobalSearch", "UseDodaciListVydany", false);
                    globalSearch_UseProdejka = ss.ReadBool("GlobalSearch", "UseProdejka", false);
                    globalSearch_UseNabidkaPrijata = ss.ReadBool("GlobalSearch", "UseNabidkaPrijata", false);
                    globalSearch_UseNabidkaVydana = ss.ReadBool("GlobalSearch", "UseNabidkaVydana", false);
                    globalSearch_UsePoptavkaPrijata = ss.ReadBool("GlobalSearch", "UsePoptavkaPrijata", false);
                    globalSearch_UsePoptavkaVydana = ss.ReadBool("GlobalSearch", "UsePoptavkaVydana", false);

                    break;

                case OverviewReportTypeEnum.SalesReport:

                    // All sales sources and comparison periods default to on. Prices including VAT
                    // default to off.
                    salesReport_UseVystaveneFaktury = ss.ReadBool("SalesReport", "UseVystaveneFaktury", true);
                    salesReport_UseProdejky = ss.ReadBool("SalesReport", "UseProdejky", true);
                    salesReport_UseProdejeTentoTyden = ss.ReadBool("SalesReport", "UseProdejeTentoTyden", true);
                    salesReport_UseProdejeMinulyTyden = ss.ReadBool("SalesReport", "UseProdejeMinulyTyden", true);
                    salesReport_UseProdejeTentoRok = ss.ReadBool("SalesReport", "UseProdejeTentoRok", true);
                    salesReport_UseProdejeMinulyRok = ss.ReadBool("SalesReport", "UseProdejeMinulyRok", true);
                    salesReport_UseCenyVcetneDPH = ss.ReadBool("SalesReport", "UseCenyVcetneDPH", false);
                    // AktualniRok falls back to the current local year, so a fresh setting always
                    // starts on the present year.
                    salesReport_AktualniRok = ss.ReadInteger("SalesReport", "AktualniRok", DateTime.Now.Year);

                    break;

                case OverviewReportTypeEnum.CompanyProfit:

                    companyProfit_UseZiskTentoRok = ss.ReadBool("CompanyProfit", "UseZiskTentoRok", true);
                    companyProfit_UseZiskMinulyRok = ss.ReadBool("CompanyProfit", "UseZiskMinulyRok", true);
                    companyProfit_AktualniRok = ss.ReadInteger("CompanyProfit", "AktualniRok", DateTime.Now.Year);
                    // An empty string as the default is the signal, checked just below, that no
                    // breakdown has been saved yet.
                    companyProfit_DetailniRozpis = ss.ReadString("CompanyProfit", "DetailniRozpis", string.Empty);

                    if (string.IsNullOrEmpty(companyProfit_DetailniRozpis))
                    {
                        // A missing or empty breakdown is replaced by the default breakdown list
                        // from Common.Utils, serialized with the same save routine, so the field
                        // is never left empty.
                        companyProfit_DetailniRozpis = Common.Utils.SaveCompanyProfitDetailniRozpisList(Common.Utils.GetDefaultCompanyProfitDetailniRozpisList());
                    }

                    break;

                case OverviewReportTypeEnum.TurnoverCustomers:

                    turnoverCustomers_UseCenyVcetneDPH = ss.ReadBool("TurnoverCustomers", "UseCenyVcetneDPH", false);
                    turnoverCustomers_UseVystaveneFaktury = ss.ReadBool("TurnoverCustomers", "UseVystaveneFaktury", true);
                    turnoverCustomers_UseProdejky = ss.ReadBool("TurnoverCustomers", "UseProdejky", true);
                    turnoverCustomers_UsePouzeUhrazene = ss.ReadBool("TurnoverCustomers", "UsePouzeUhrazene", false);
                    turnoverCustomers_UseObratyTentoRok = ss.ReadBool("TurnoverCustomers", "UseObratyTentoRok", true);
                    turnoverCustomers_UseObratyMinulyRok = ss.ReadBool("TurnoverCustomers", "UseObratyMinulyRok", true);
                    // Without a saved value the customer ranking is limited to 20 entries.
                    turnoverCustomers_MaxTOPCount = ss.ReadInteger("TurnoverCustomers", "MaxTOPCount", 20);
                    turnoverCustomers_AktualniRok = ss.ReadInteger("TurnoverCustomers", "AktualniRok", DateTime.Now.Year);

                    break;

                case OverviewReportTypeEnum.Debtors:

                    debtors_UseNeuhrazeneDokladyVeSplatnosti = ss.ReadBool("Debtors", "UseNeuhrazeneDokladyVeSplatnosti", false);
                    debtors_UseZalohoveFaktury = ss.ReadBool("Debtors", "UseZalohoveFaktury", false);
                    debtors_UseMzdoveDoklady = ss.ReadBool("Debtors", "UseMzdoveDoklady", false);
                    // Zero tolerated days is the default.
                    debtors_PocetTolerovanychDni = ss.ReadInteger("Debtors", "PocetTolerovanychDni", 0);
                    // The amount is stored as text and parsed with the invariant culture, so a
                    // value saved as "250.5" reads back as 250.5 whatever the user's regional
                    // settings are.
                    debtors_IgnorovatNedoplatkyVyse = Convert.ToDecimal(ss.ReadString("Debtors", "IgnorovatNedoplatkyVyse", "0"), CultureInfo.InvariantCulture);
                    debtors_UseDatumVystaveniOd = ss.ReadBool("Debtors", "UseDatumVystaveniOd", false);
                    // The date is stored as invariant-culture text. When it is missing,
                    // DateTime.MinValue is formatted invariantly and parsed straight back, so the
                    // field ends up exactly DateTime.MinValue.
                    debtors_DatumVystaveniOd = Convert.ToDateTime(ss.ReadString("Debtors", "DatumVystaveniOd", Convert.ToString(DateTime.MinValue, CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
                    // DateTime.MinValue means no date chosen, so the bound text is left empty. Any
                    // other date is shown as two-digit day, two-digit month and four-digit year,
                    // separated by literal dots.
                    debtors_DatumVystaveniOdForBind = debtors_DatumVystaveniOd == DateTime.MinValue ? String.Empty : debtors_DatumVystaveniOd.ToString("dd.MM.yyyy");
                    debtors_MaxTOPCount = ss.ReadInteger("Debtors", "MaxTOPCount", 20);

                    break;

                case OverviewReportTypeEnum.Creditors:

                    // Creditors repeats the Debtors keys and defaults exactly, but under its own
                    // section name, so the two reports keep separate values.
                    creditors_UseNeuhrazeneDokladyVeSplatnosti = ss.ReadBool("Creditors", "UseNeuhrazeneDokladyVeSplatnosti", false);
                    creditors_UseZalohoveFaktury = ss.ReadBool("Creditors", "UseZalohoveFaktury", false);
                    creditors_UseMzdoveDoklady = ss.ReadBool("Creditors", "UseMzdoveDoklady", false);
                    creditors_PocetTolerovanychDni = ss.ReadInteger("Creditors", "PocetTolerovanychDni", 0);
                    creditors_IgnorovatNedoplatkyVyse = Convert.ToDecimal(ss.ReadString("Creditors", "IgnorovatNedoplatkyVyse", "0"), CultureInfo.InvariantCulture);
                    creditors_UseDatumVystaveniOd = ss.ReadBool("Creditors", "UseDatumVystaveniOd", false);
                    creditors_DatumVystaveniOd = Convert.ToDateTime(ss.ReadString("Creditors", "DatumVystaveniOd", Convert.ToString(DateTime.MinValue, CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
                    creditors_DatumVystaveniOdForBind = creditors_DatumVystaveniOd == DateTime.MinValue ? String.Empty : creditors_DatumVystaveniOd.ToString("dd.MM.yyyy");
                    creditors_MaxTOPCount = ss.ReadInteger("Creditors", "MaxTOPCount", 20);

                    break;

                case OverviewReportTypeEnum.InvoicesDue:

                    // Advance invoices, payroll documents and payment-order amounts default to
                    // off.
                    invoicesDue_UseZalohoveFaktury = ss.ReadBool("InvoicesDue", "UseZalohoveFaktury", false);
                    invoicesDue_UseMzdoveDoklady = ss.ReadBool("InvoicesDue", "UseMzdoveDoklady", false);
                    invoicesDue_UsePrikazCastky = ss.ReadBool("InvoicesDue", "UsePrikazCastky", false);
                    invoicesDue_UseDokladyPoSplatnostiPocetDnu = ss.ReadBool("InvoicesDue", "UseDokladyPoSplatnostiPocetDnu", true);
                    // With the overdue-days filter on by default, documents more than 365 days
                    // past due are the default selection.
                    invoicesDue_DokladyPoSplatnostiPocetDnu = ss.ReadInteger("InvoicesDue", "DokladyPoSplatnostiPocetDnu", 365);
                    invoicesDue_IgnorovatNedoplatkyVyse = Convert.ToDecimal(ss.ReadString("InvoicesDue", "IgnorovatNedoplatkyVyse", "0"), CultureInfo.InvariantCulture);
                    invoicesDue_UseDatumVystaveniOd = ss.ReadBool("InvoicesDue", "UseDatumVystaveniOd", false);
                    // Same MinValue pattern as the Debtors date: a missing value reads back as
                    // DateTime.MinValue and then binds as an empty string.
                    invoicesDue_DatumVystaveniOd = Convert.ToDateTime(ss.ReadString("InvoicesDue", "DatumVystaveniOd", Convert.ToString(DateTime.MinValue, CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
                    invoicesDue_DatumVystaveniOdForBind = invoicesDue_DatumVystaveniOd == DateTime.MinValue ? String.Empty : invoicesDue_DatumVystaveniOd.ToString("dd.MM.yyyy");

                    break;

                case OverviewReportTypeEnum.CashBankState:

                    // Both bank accounts and cash registers are included unless a saved value
                    // turns them off.
                    cashBankState_UseBankUcty = ss.ReadBool("CashBankState", "UseBankUcty", true);
                    cashBankState_UsePokladny = ss.ReadBool("CashBankState", "UsePokladny", true);

                    break;

                case OverviewReportTypeEnum.GlobalAction:

                    // Every document type defaults to on, while among the action kinds only
                    // additions do.
                    globalAction_UseFakturaPrijata = ss.ReadBool("GlobalAction", "UseFakturaPrijata", true);
                    globalAction_UseFakturaVydana = ss.ReadBool("GlobalAction", "UseFakturaVydana", true);
                    globalAction_UseObjednavkaPrijata = ss.ReadBool("GlobalAction", "UseObjednavkaPrijata", true);
                    globalAction_UseObjednavkaVydana = ss.ReadBool("GlobalAction", "UseObjednavkaVydana", true);
                    globalAction_UseDodaciListVydany = ss.ReadBool("GlobalAction", "UseDodaciListVydany", true);
                    globalAction_UseDodaciListPrijaty = ss.ReadBool("GlobalAction", "UseDodaciListPrijaty", true);
                    globalAction_UseProdejka = ss.ReadBool("GlobalAction", "UseProdejka", true);
                    globalAction_UseAkcePridani = ss.ReadBool("GlobalAction", "UseAkcePridani", true);
                    globalAction_UseAkceZmena = ss.ReadBool("GlobalAction", "UseAkceZmena", false);
                    globalAction_UseAkceStorno = ss.ReadBool("GlobalAction", "UseAkceStorno", false);
                    globalAction_UseAkceOdstorno = ss.ReadBool("GlobalAction", "UseAkceOdstorno", false);
                    globalAction_UseAkceZruseni = ss.ReadBool("GlobalAction", "UseAkceZruseni", false);
                    globalAction_UseAkceOstatni = ss.ReadBool("GlobalAction", "UseAkceOstatni", false);
                    // Without a saved value the action list covers 3 days.
                    globalAction_MaxGlAkceDays = ss.ReadInteger("GlobalAction", "MaxGlAkceDays", 3);

                    break;

                case OverviewReportTypeEnum.SalesCompanyProducts:

                    // This report keeps only a starting year, which defaults to the current year.
                    salesCompanyProducts_StartovaciRok = ss.ReadInteger("SalesCompanyProducts", "StartovaciRok", DateTime.Now.Year);

                    break;

                case OverviewReportTypeEnum.CompanyDocuments:

                    // The document-type switches and their defaults match the global search, but
                    // they are stored under the CompanyDocuments section, and no search text or
                    // match options are kept.
                    companyDocuments_StartovaciRok = ss.ReadInteger("CompanyDocuments", "StartovaciRok", DateTime.Now.Year);
                    companyDocuments_UseFakturaPrijata = ss.ReadBool("CompanyDocuments", "UseFakturaPrijata", true);
                    companyDocuments_UseFakturaVydana = ss.ReadBool("CompanyDocuments", "UseFakturaVydana", true);
                    companyDocuments_UseObjednavkaPrijata = ss.ReadBool("CompanyDocuments", "UseObjednavkaPrijata", false);
                    companyDocuments_UseObjednavkaVydana = ss.ReadBool("CompanyDocuments", "UseObjednavkaVydana", false);
                    companyDocuments_UseDodaciListPrijaty = ss.ReadBool("CompanyDocuments", "UseDodaciListPrijaty", false);
                    companyDocuments_UseDodaciListVydany = ss.ReadBool("CompanyDocuments", "UseDodaciListVydany", false);
                    companyDocuments_UseProdejka = ss.ReadBool("CompanyDocuments", "UseProdejka", false);
                    companyDocuments_UseNabidkaPrijata = ss.ReadBool("CompanyDocuments", "UseNabidkaPrijata", false);
                    companyDocuments_UseNabidkaVydana = ss.ReadBool("CompanyDocuments", "UseNabidkaVydana", false);
                    companyDocuments_UsePoptavkaPrijata = ss.ReadBool("CompanyDocuments", "UsePoptavkaPrijata", false);
                    companyDocuments_UsePoptavkaVydana = ss.ReadBool("CompanyDocuments", "UsePoptavkaVydana", false);

                    break;
            }
        }

        #endregion

        #region Eventy - click

        /// <summary>
        /// Sends an empty string instead of a named action; what closing does is up to the parent's
        /// handler.
        /// </summary>
        private async Task CloseClick()
        {
            await SettingsAction.InvokeAsync(String.Empty);
        }

        #endregion
    }
}
