/*
 * Builds, by hand, the Blazor render tree of a modal dialog that edits the settings of one
 * overview report, chosen by ReportType. BuildRenderTree draws the shared frame: a caption, an
 * optional error panel, an optional nested detail card for company profit, and the OK and Storno
 * buttons. It passes the middle panel to one Render...Settings method per report type. Those
 * methods lay out a two-column CSS grid from small helpers for headlines, check boxes, number and
 * date inputs, year selects and help text. Each input is two-way bound to a component field
 * through an EventCallback binder, so a change writes the field and re-renders the dialog. Each
 * helper opens a render-tree region at the caller's sequence number, which lets it number its own
 * frames from zero.
 */
using System;
using static MiniFrameS3.Components.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace MiniFrameS3.Components.Shared;

public partial class OverviewReportSettingsCard : ComponentBase
{
    /// <summary>
    /// Two auto columns. Most helpers fill one cell each, so check boxes pair up side by side
    /// unless they are given WideRowStyle.
    /// </summary>
    private const string TwoColumnGridStyle = "display: grid; grid-gap: 1px; grid-template-columns: auto auto; grid-template-rows: auto;";
    /// <summary>
    /// Default style of a check box row that takes a single grid cell.
    /// </summary>
    private const string CheckBoxRowStyle = "padding-top: 12px;";
    /// <summary>
    /// Row style that spans both grid columns, for check boxes and number rows whose text needs the
    /// full width.
    /// </summary>
    private const string WideRowStyle = "padding-top: 12px;grid-column: 1 / span 2;";
    /// <summary>
    /// Base style of the small inline number inputs. RenderInvoicesDueSettings appends a gray
    /// background to it while the related check box is off.
    /// </summary>
    private const string NumberInputStyle = "max-width: 50px;display: inline;";
    /// <summary>
    /// An 8px high spacer across both columns. RenderHeadline puts one above and one below its
    /// caption; RenderHelp and RenderAddressInfo put one above.
    /// </summary>
    private const string SpacerMarkup = "<div style=\"height:8px;grid-column: 1 / span 2\"></div>";
    /// <summary>
    /// Colored badge placed in front of each help paragraph, both through RenderHelp and in the
    /// inline help block of the company profit settings.
    /// </summary>
    private const string HelpCaptionMarkup = "<span style=\"background-color: darkcyan; border-radius: 5px; color: white; padding: 0px 5px 0px 5px;\">V čem mi tato sestava pomůže?</span> ";

    /// <summary>
    /// Sequence numbers here are fixed literals so the Blazor diff can pair frames across renders.
    /// Conditionally emitted blocks keep their numbers even when skipped. Each per-report method is
    /// entered through a region with its own number, from 100 upward.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Until pageIsInitialized is true, the component emits no frames at all, not even the
        // modal frame. The dialog only appears on a later render after the flag becomes true.
        if (!pageIsInitialized)
        {
            return;
        }

        // The nesting is modal > modal-content > caption, main panel and button bar. Each
        // OpenElement below is matched by a CloseElement in reverse order of opening.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "modal-content");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-content-caption");
        // AddContent writes the report caption as encoded text, while the fixed suffix that
        // follows is added as markup.
        builder.AddContent(6, Utils.GetReportCaption(ReportType));
        builder.AddMarkupContent(7, " - nastavení");
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-content-mainpanel");
        // The main panel has a fixed height of 550px, whichever report's settings it holds.
        builder.AddAttribute(10, "style", "height: 550px;");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "modal-text");

        // The red error panel is emitted only when errorPanelText is neither null nor empty. It
        // sits above the report settings, inside modal-text.
        if (!string.IsNullOrEmpty(errorPanelText))
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "grid-container");
            builder.AddAttribute(15, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "card-info-panel");
            builder.AddAttribute(18, "style", "background-color: darkred;");
            builder.AddContent(19, errorPanelText);
            builder.CloseElement();
            builder.CloseElement();
        }

        // When showCompanyProfitDetailniRozpis is true, the nested
        // CompanyProfitDetailniRozpisSettingsCard is rendered ahead of the report settings. It
        // receives companyProfit_DetailniRozpis and reports back a string through
        // CompanyProfitDetailniRozpisSettingsCardAction. The "zde" link in
        // RenderCompanyProfitSettings is wired to CompanyProfitDetailniRozpisClick.
        if (showCompanyProfitDetailniRozpis)
        {
            builder.OpenComponent<CompanyProfitDetailniRozpisSettingsCard>(20);
            builder.AddComponentParameter(21, "DetailniRozpisSettings", companyProfit_DetailniRozpis);
            builder.AddComponentParameter(22, "ResultAction", EventCallback.Factory.Create<string>(this, CompanyProfitDetailniRozpisSettingsCardAction));
            builder.CloseComponent();
        }

        // One settings section is rendered per listed ReportType. A value not listed in the switch
        // leaves the panel holding only the error panel and the nested card, if either is present.
        // Each case method uses a distinct region sequence, 100 to 110, so changing ReportType
        // makes the diff replace the whole section instead of patching one report's inputs into
        // another's.
        switch (ReportType)
        {
            case OverviewReportTypeEnum.SalesReport:
                RenderSalesReportSettings(builder);
                break;
            case OverviewReportTypeEnum.CompanyProfit:
                RenderCompanyProfitSettings(builder);
                break;
            case OverviewReportTypeEnum.TurnoverCustomers:
                RenderTurnoverCustomersSettings(builder);
                break;
            case OverviewReportTypeEnum.Debtors:
                RenderDebtorsSettings(builder);
                break;
            case OverviewReportTypeEnum.Creditors:
                RenderCreditorsSettings(builder);
                break;
            case OverviewReportTypeEnum.InvoicesDue:
                RenderInvoicesDueSettings(builder);
                break;
            case OverviewReportTypeEnum.CashBankState:
                RenderCashBankStateSettings(builder);
                break;
            case OverviewReportTypeEnum.GlobalAction:
                RenderGlobalActionSettings(builder);
                break;
            case OverviewReportTypeEnum.SalesCompanyProducts:
                RenderSalesCompanyProductsSettings(builder);
                break;
            case OverviewReportTypeEnum.CompanyDocuments:
                RenderCompanyDocumentsSettings(builder);
                break;
            case OverviewReportTypeEnum.GlobalSearch:
                RenderGlobalSearchSettings(builder);
                break;
        }

        // Closes modal-text first, then modal-content-mainpanel.
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "modal-content-buttons");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "grid-container");
        // Three columns: the OK button, an 8px gap filled by the empty div below, and the Storno
        // button.
        builder.AddAttribute(27, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");

        builder.OpenElement(28, "div");
        builder.OpenElement(29, "button");
        builder.AddAttribute(30, "class", "modal-btn-ok");
        // The callback is created with this component as receiver, so Blazor re-renders the
        // component after OKClick runs. The Storno button below is wired the same way to
        // CloseClick.
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OKClick));
        builder.AddContent(32, "OK");
        builder.CloseElement();
        builder.CloseElement();

        // An empty cell that fills the 8px middle column, so Storno lands in the third column.
        builder.AddMarkupContent(33, "<div></div>");

        builder.OpenElement(34, "div");
        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "class", "modal-btn-close");
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseClick));
        builder.AddContent(38, "Storno");
        builder.CloseElement();
        builder.CloseElement();

        // Closes, in order, the button grid, modal-content-buttons, modal-content and modal.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Sales report settings: the sources to sum, the periods to show, the year for the yearly
    /// figure, and VAT display. Grid trace: the two source check boxes form one row and the four
    /// period check boxes form two more. The year select then takes column one under the yearly
    /// check box, and the empty div at 13 fills column two.
    /// </summary>
    private void RenderSalesReportSettings(RenderTreeBuilder builder)
    {
        builder.OpenRegion(100);
        // OpenTwoColumnGrid uses sequences 0 to 2 of this region, so this method continues at 3.
        // Its div stays open until the CloseElement just before CloseRegion.
        OpenTwoColumnGrid(builder, 0);
        // The read-only address line appears only for a nonzero CisloAdresy. The headline after it
        // keeps sequence 4 whether or not the line was emitted.
        if (CisloAdresy != 0)
        {
            RenderAddressInfo(builder, 3, "Souhrn pro adresu ");
        }
        RenderHeadline(builder, 4, "Zahrnout do výpočtu tyto moduly");
        RenderCheckBox(builder, 5, "salesReport_usevystavenefaktury", salesReport_UseVystaveneFaktury, v => salesReport_UseVystaveneFaktury = v, "faktury vystavené");
        RenderCheckBox(builder, 6, "salesreport_useprodejky", salesReport_UseProdejky, v => salesReport_UseProdejky = v, "skladové prodejky");
        RenderHeadline(builder, 7, "Zobrazovat tyto sestavy");
        RenderCheckBox(builder, 8, "salesreport_useprodejetentotyden", salesReport_UseProdejeTentoTyden, v => salesReport_UseProdejeTentoTyden = v, "prodeje za tento týden");
        RenderCheckBox(builder, 9, "salesreport_useprodejeminulytyden", salesReport_UseProdejeMinulyTyden, v => salesReport_UseProdejeMinulyTyden = v, "prodeje za minulý týden");
        RenderCheckBox(builder, 10, "salesreport_useprodejetentorok", salesReport_UseProdejeTentoRok, v => salesReport_UseProdejeTentoRok = v, "prodeje za rok:");
        RenderCheckBox(builder, 11, "salesreport_useprodejeminulyrok", salesReport_UseProdejeMinulyRok, v => salesReport_UseProdejeMinulyRok = v, "prodeje za předchozí rok");
        RenderYearSelect(builder, 12, "salesreport_aktualnirok", salesReport_AktualniRok, v => salesReport_AktualniRok = v);
        builder.AddMarkupContent(13, "<div></div>");
        RenderHeadline(builder, 14, "Ostatní");
        // WideRowStyle gives the VAT check box a full row, so it does not pair with the help text
        // that follows.
        RenderCheckBox(builder, 15, "salesreport_usecenyvcetnedph", salesReport_UseCenyVcetneDPH, v => salesReport_UseCenyVcetneDPH = v, "zobrazovat ceny s DPH", WideRowStyle);
        RenderHelp(builder, 16, "Souhrn prodejů zobrazuje součty vystavených faktur a/nebo prodejek za konkrétní období.");
        // Closes the grid div opened by OpenTwoColumnGrid. It has to come before CloseRegion,
        // because the element was opened inside the region.
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Company profit settings: check boxes for this year and the previous year with their year
    /// select. The help block is built inline rather than through RenderHelp because it embeds a
    /// link-styled button.
    /// </summary>
    private void RenderCompanyProfitSettings(RenderTreeBuilder builder)
    {
        builder.OpenRegion(101);
        OpenTwoColumnGrid(builder, 0);
        RenderHeadline(builder, 3, "Zobrazovat tyto sestavy");
        RenderCheckBox(builder, 4, "companyprofit_usezisktentorok", companyProfit_UseZiskTentoRok, v => companyProfit_UseZiskTentoRok = v, "zisk za rok:");
        RenderCheckBox(builder, 5, "companyprofit_useziskminulyrok", companyProfit_UseZiskMinulyRok, v => companyProfit_UseZiskMinulyRok = v, "zisk za předchozí rok");
        RenderYearSelect(builder, 6, "companyprofit_aktualnirok", companyProfit_AktualniRok, v => companyProfit_AktualniRok = v);
        // Fills column two beside the year select, then adds a 24px spacer across both columns
        // before the help block.
        builder.AddMarkupContent(7, "<div></div><div style=\"height:24px;grid-column: 1 / span 2\"></div>");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "style", "grid-column: 1 / span 2");
        builder.AddMarkupContent(10, HelpCaptionMarkup);
        builder.AddMarkupContent(11, "<span>Tento modul zobrazuje zisk podle nákladů a výnosů z účetního deníku. Sestava je dostupná, pokud v Money vedete podvojné účetnictví. Chcete-li konfigurovat detailní výpis této sestavy, klepněte </span> ");
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "btn-link");
        builder.AddAttribute(14, "style", "padding: 0px; width: auto; margin: 0px; color: inherit;");
        // The "zde" button calls CompanyProfitDetailniRozpisClick. The nested detail card itself
        // is emitted in BuildRenderTree, based on showCompanyProfitDetailniRozpis.
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CompanyProfitDetailniRozpisClick));
        builder.AddContent(16, "zde");
        builder.CloseElement();
        builder.AddContent(17, " ");
        builder.AddMarkupContent(18, "<span>(konfigurace je určena pouze pro pokročilé uživatele).</span>");
        // Closes the help block div; the next CloseElement closes the grid.
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Customer turnover settings: the turnover sources, an option to count only paid documents,
    /// the periods and year, VAT display and a TOP count. The empty div at 7 sits beside the third
    /// source check box, so that row holds two cells like the others.
    /// </summary>
    private void RenderTurnoverCustomersSettings(RenderTreeBuilder builder)
    {
        builder.OpenRegion(102);
        OpenTwoColumnGrid(builder, 0);
        RenderHeadline(builder, 3, "Obrat počítat z");
        RenderCheckBox(builder, 4, "turnovercustomers_usevystavenefaktury", turnoverCustomers_UseVystaveneFaktury, v => turnoverCustomers_UseVystaveneFaktury = v, "vystavených faktur");
        RenderCheckBox(builder, 5, "turnovercustomers_useprodejky", turnoverCustomers_UseProdejky, v => turnoverCustomers_UseProdejky = v, "skladových prodejek");
        RenderCheckBox(builder, 6, "turnovercustomers_usepouzeuhrazene", turnoverCustomers_UsePouzeUhrazene, v => turnoverCustomers_UsePouzeUhrazene = v, "pouze z uhrazených");
        builder.AddMarkupContent(7, "<div></div>");
        RenderHeadline(builder, 8, "Zobrazovat tyto sestavy");
        RenderCheckBox(builder, 9, "turnovercustomers_useobratytentorok", turnoverCustomers_UseObratyTentoRok, v => turnoverCustomers_UseObratyTentoRok = v, "obraty za rok:");
        RenderCheckBox(builder, 10, "turnovercustomers_useobratyminulyrok", turnoverCustomers_UseObratyMinulyRok, v => turnoverCustomers_UseObratyMinulyRok = v, "obraty za předchozí rok");
        RenderYearSelect(builder, 11, "turnovercustomers_aktualnirok", turnoverCustomers_AktualniRok, v => turnoverCustomers_AktualniRok = v);
        builder.AddMarkupContent(12, "<div></div>");
        RenderHeadline(builder, 13, "Ostatní");
        RenderCheckBox(builder, 14, "turnovercustomers_usecenyvcetnedph", turnoverCustomers_UseCenyVcetneDPH, v => turnoverCustomers_UseCenyVcetneDPH = v, "zobrazovat ceny s DPH", WideRowStyle);
        // The TOP count goes through the generic RenderNumberInput, so on change its text is
        // converted to the field's type by the binder.
        RenderNumberRow(builder, 15, "Zobrazit max. TOP", "turnoverCustomers_maxtopcount", turnoverCustomers_MaxTOPCount, v => turnoverCustomers_MaxTOPCount = v, "odběratelů");
        RenderHelp(builder, 16, "Obraty odběratelů zobrazují celkové částky z vystavených faktur a/nebo prodejek za konkrétní období.");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Debtors settings: an optional lower bound on issue date, a TOP count, and flags for unpaid
    /// documents still within their due date and for advance and proforma invoices. A payroll flag
    /// appears if the login allows it. Then come the tolerated days past due and an amount below
    /// which arrears are ignored, shown with the home currency symbol.
    /// </summary>
    private void RenderDebtorsSettings(RenderTreeBuilder builder)
    {
        builder.OpenRegion(103);
        OpenTwoColumnGrid(builder, 0);
        RenderHeadline(builder, 3, "Období a počet dlužníků");
        // The idPrefix "debtors" yields the element ids debtors_usedatumvystaveniod and
        // debtors_datumvystaveniodforbind.
        RenderDateFromCheckBox(builder, 4, "debtors", debtors_UseDatumVystaveniOd, v => debtors_UseDatumVystaveniOd = v, debtors_DatumVystaveniOdForBind, v => debtors_DatumVystaveniOdForBind = v);
        RenderNumberRow(builder, 5, "Zobrazit max. TOP", "debtors_maxtopcount", debtors_MaxTOPCount, v => debtors_MaxTOPCount = v, "dlužníků");
        RenderHeadline(builder, 6, "Další nastavení");
        RenderCheckBox(builder, 7, "debtors_useneuhrazenedokladyvesplatnosti", debtors_UseNeuhrazeneDokladyVeSplatnosti, v => debtors_UseNeuhrazeneDokladyVeSplatnosti = v, "zařadit i neuhrazené doklady ve splatnosti", WideRowStyle);
        RenderCheckBox(builder, 8, "debtors_usezalohovefaktury", debtors_UseZalohoveFaktury, v => debtors_UseZalohoveFaktury = v, "zařadit i zálohové a proforma faktury", WideRowStyle);
        // The payroll check box exists only while LoginInfo.AR_MzdoveDoklady is true. Otherwise
        // sequence 9 is simply absent, and the rows after it keep their numbers.
        if (BaseApplication.LoginInfo.AR_MzdoveDoklady)
        {
            RenderCheckBox(builder, 9, "debtors_usemzdovedoklady", debtors_UseMzdoveDoklady, v => debtors_UseMzdoveDoklady = v, "zařadit i doklady vzniklé při zaúčtování mezd", WideRowStyle);
        }
        // No unit argument is passed, so RenderNumberRow emits nothing after this input.
        RenderNumberRow(builder, 10, "Počet tolerovaných dnů po datu splat.", "debtors_pocettolerovanychdni", debtors_PocetTolerovanychDni, v => debtors_PocetTolerovanychDni = v);
        RenderNumberRow(builder, 11, "Ignorovat nedoplatky max. do výše ", "debtors_ignorovatnedoplatkyvyse", debtors_IgnorovatNedoplatkyVyse, v => debtors_IgnorovatNedoplatkyVyse = v, BaseApplication.LoginInfo.SymbolDomaciMeny);
        RenderHelp(builder, 12, "Zobrazuje seznam dlužníků, tj. těch, kteří neuhradili pohledávky k datu splatnosti. Pokud vás v sestavě již nezajímají starší \"promlčené\" roky, aktivujte přepínač \"jen s datem vystavení od\".");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Creditors mirror the debtors layout row for row, using creditors_ fields and ids and texts
    /// about payables.
    /// </summary>
    private void RenderCreditorsSettings(RenderTreeBuilder builder)
    {
        builder.OpenRegion(104);
        OpenTwoColumnGrid(builder, 0);
        RenderHeadline(builder, 3, "Období a počet věřitelů");
        RenderDateFromCheckBox(builder, 4, "creditors", creditors_UseDatumVystaveniOd, v => creditors_UseDatumVystaveniOd = v, creditors_DatumVystaveniOdForBind, v => creditors_DatumVystaveniOdForBind = v);
        RenderNumberRow(builder, 5, "Zobrazit max. TOP", "creditors_maxtopcount", creditors_MaxTOPCount, v => creditors_MaxTOPCount = v, "věřitelů");
        RenderHeadline(builder, 6, "Další nastavení");
        RenderCheckBox(builder, 7, "creditors_useneuhrazenedokladyvesplatnosti", creditors_UseNeuhrazeneDokladyVeSplatnosti, v => creditors_UseNeuhrazeneDokladyVeSplatnosti = v, "zařadit i neuhrazené doklady ve splatnosti", WideRowStyle);
        RenderCheckBox(builder, 8, "creditors_usezalohovefaktury", creditors_UseZalohoveFaktury, v => creditors_UseZalohoveFaktury = v, "zařadit i zálohové a proforma faktury", WideRowStyle);
        if (BaseApplication.LoginInfo.AR_MzdoveDoklady)
        {
            RenderCheckBox(builder, 9, "creditors_usemzdovedoklady", creditors_UseMzdoveDoklady, v => creditors_UseMzdoveDoklady = v, "zařadit i doklady vzniklé při zaúčtování mezd", WideRowStyle);
        }
        RenderNumberRow(builder, 10, "Počet tolerovaných dnů po datu splat.", "creditors_pocettolerovanychdni", creditors_PocetTolerovanychDni, v => creditors_PocetTolerovanychDni = v);
        RenderNumberRow(builder, 11, "Ignorovat nedoplatky max. do výše ", "creditors_ignorovatnedoplatkyvyse", creditors_IgnorovatNedoplatkyVyse, v => creditors_IgnorovatNedoplatkyVyse = v, BaseApplication.LoginInfo.SymbolDomaciMeny);
        RenderHelp(builder, 12, "Zobrazuje seznam věřitelů, tj. těch, kterým jste dosud neuhradili závazky k datu splatnosti. Pokud vás v sestavě již nezajímají starší \"promlčené\" roky, aktivujte přepínač \"jen s datem vystavení od\".");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Invoices due settings: an optional issue-date bound and a days-back limit for overdue
    /// documents. It also holds an ignore threshold and flags for advance invoices, payroll
    /// documents, and the amounts remaining for a payment order.
    /// </summary>
    private void RenderInvoicesDueSettings(RenderTreeBuilder builder)
    {
        builder.OpenRegion(105);
        OpenTwoColumnGrid(builder, 0);
        RenderHeadline(builder, 3, "Období");
        RenderDateFromCheckBox(builder, 4, "invoicesdue", invoicesDue_UseDatumVystaveniOd, v => invoicesDue_UseDatumVystaveniOd = v, invoicesDue_DatumVystaveniOdForBind, v => invoicesDue_DatumVystaveniOdForBind = v);
        RenderHeadline(builder, 5, "Další nastavení");

        // The days input is grayed while its check box is off. With the flag false, the style
        // becomes "max-width: 50px;display: inline;background-color: dimgray;". Only the look
        // changes: the input is still rendered and bound. The check box binder re-renders the
        // component, so toggling the box updates the color at once.
        string daysInputStyle = NumberInputStyle;
        if (!invoicesDue_UseDokladyPoSplatnostiPocetDnu)
        {
            daysInputStyle += "background-color: dimgray;";
        }
        // The trailing fragment puts the days input and its unit on the same full-width row, after
        // the check box label.
        RenderCheckBox(builder, 6, "invoicesdue_usedokladyposplatnostipocetdnu", invoicesDue_UseDokladyPoSplatnostiPocetDnu, v => invoicesDue_UseDokladyPoSplatnostiPocetDnu = v, "doklady již po splatnosti načítat max. ", WideRowStyle, b =>
        {
            // Sequences 0 to 2 are local to this fragment, because RenderCheckBox adds it through
            // AddContent at sequence 10, which wraps a RenderFragment in its own region.
            b.AddContent(0, " ");
            RenderNumberInput(b, 1, "invoicesdue_dokladyposplatnostipocetdnu", invoicesDue_DokladyPoSplatnostiPocetDnu, v => invoicesDue_DokladyPoSplatnostiPocetDnu = v, daysInputStyle);
            RenderUnit(b, 2, "dnů zpátky");
        });

        RenderNumberRow(builder, 7, "Ignorovat nedoplatky max. do výše ", "invoicesdue_ignorovatnedoplatkyvyse", invoicesDue_IgnorovatNedoplatkyVyse, v => invoicesDue_IgnorovatNedoplatkyVyse = v, BaseApplication.LoginInfo.SymbolDomaciMeny);
        RenderCheckBox(builder, 8, "invoicesdue_usezalohovefaktury", invoicesDue_UseZalohoveFaktury, v => invoicesDue_UseZalohoveFaktury = v, "zařadit i zálohové a proforma faktury", WideRowStyle);
        if (BaseApplication.LoginInfo.AR_MzdoveDoklady)
        {
            RenderCheckBox(builder, 9, "invoicesdue_usemzdovedoklady", invoicesDue_UseMzdoveDoklady, v => invoicesDue_UseMzdoveDoklady = v, "zařadit i doklady vzniklé při zaúčtování mezd", WideRowStyle);
        }
        RenderCheckBox(builder, 10, "invoicesdue_useprikazcastky", invoicesDue_UsePrikazCastky, v => invoicesDue_UsePrikazCastky = v, "uvádět částky zbývající pro příkaz k úhradě v Money", WideRowStyle);
        RenderHelp(builder, 11, "Upozorňuje na doklady, které bude třeba uhradit, nebo jsou již po splatnosti. Pokud vás v sestavě již nezajímají starší \"promlčené\" roky, aktivujte přepínač \"jen s datem vystavení od\".");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Cash and bank state settings: two full-width toggles, one for bank accounts and one for cash
    /// desks, plus help text.
    /// </summary>
    private void RenderCashBankStateSettings(RenderTreeBuilder builder)
    {
        builder.OpenRegion(106);
        OpenTwoColumnGrid(builder, 0);
        RenderHeadline(builder, 3, "Zobrazení");
        RenderCheckBox(builder, 4, "cashbankstate_usebankucty", cashBankState_UseBankUcty, v => cashBankState_UseBankUcty = v, "zobrazovat bankovní účty", WideRowStyle);
        RenderCheckBox(builder, 5, "cashbankstate_usepokladny", cashBankState_UsePokladny, v => cashBankState_UsePokladny = v, "zobrazovat pokladny", WideRowStyle);
        RenderHelp(builder, 6, "Slouží k získání rychlého přehledu o okamžitém stavu finančních prostředků na všech bankovních účtech a pokladnách");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Global action settings: seven document modules, a days-back limit, and six kinds of action
    /// to include. The seven module check boxes fill three rows and column one of a fourth, and the
    /// empty div at 11 completes that row.
    /// </summary>
    private void RenderGlobalActionSettings(RenderTreeBuilder builder)
    {
        builder.OpenRegion(107);
        OpenTwoColumnGrid(builder, 0);
        RenderHeadline(builder, 3, "Zjišťovat aktivity v těchto modulech");
        RenderCheckBox(builder, 4, "globalaction_usefakturaprijata", globalAction_UseFakturaPrijata, v => globalAction_UseFakturaPrijata = v, "faktury přijaté");
        RenderCheckBox(builder, 5, "globalaction_usefakturavydana", globalAction_UseFakturaVydana, v => globalAction_UseFakturaVydana = v, "faktury vystavené");
        RenderCheckBox(builder, 6, "globalaction_useobjednavkaprijata", globalAction_UseObjednavkaPrijata, v => globalAction_UseObjednavkaPrijata = v, "objednávky přijaté");
        RenderCheckBox(builder, 7, "globalaction_useobjednavkavydana", globalAction_UseObjednavkaVydana, v => globalAction_UseObjednavkaVydana = v, "objednávky vystavené");
        RenderCheckBox(builder, 8, "globalaction_usedodacilistprijaty", globalAction_UseDodaciListPrijaty, v => globalAction_UseDodaciListPrijaty = v, "dodací listy přijaté");
        RenderCheckBox(builder, 9, "globalaction_usedodacilistvydany", globalAction_UseDodaciListVydany, v => globalAction_UseDodaciListVydany = v, "dodací listy vystavené");
        RenderCheckBox(builder, 10, "globalaction_useprodejka", globalAction_UseProdejka, v => globalAction_UseProdejka = v, "prodejky");
        builder.AddMarkupContent(11, "<div></div>");
        // RenderNumberRow passes this unit to RenderUnit, which adds its own space text node
        // before the unit's leading space.
        RenderNumberRow(builder, 12, "Procházet doklady max. ", "globalaction_maxglakcedays", globalAction_MaxGlAkceDays, v => globalAction_MaxGlAkceDays = v, " dnů zpátky");
        RenderHeadline(builder, 13, "Jen akce");
        RenderCheckBox(builder, 14, "globalaction_useakcepridani", globalAction_UseAkcePridani, v => globalAction_UseAkcePridani = v, "přidání");
        RenderCheckBox(builder, 15, "globalaction_useakcezmena", globalAction_UseAkceZmena, v => globalAction_UseAkceZmena = v, "změna");
        RenderCheckBox(builder, 16, "globalaction_useakcestorno", globalAction_UseAkceStorno, v => globalAction_UseAkceStorno = v, "storno");
        RenderCheckBox(builder, 17, "globalaction_useakceodstorno", globalAction_UseAkceOdstorno, v => globalAction_UseAkceOdstorno = v, "odstorno");
        RenderCheckBox(builder, 18, "globalaction_useakcezruseni", globalAction_UseAkceZruseni, v => globalAction_UseAkceZruseni = v, "zrušení");
        RenderCheckBox(builder, 19, "globalaction_useakceostatni", globalAction_UseAkceOstatni, v => globalAction_UseAkceOstatni = v, "ostatní");
        RenderHelp(builder, 20, "Umožňuje sledovat, kdo v Money přidal, opravil či smazal konkrétní doklad za poslední dny.");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Settings for products bought by one company: the optional address line and the starting year
    /// for loading data.
    /// </summary>
    private void RenderSalesCompanyProductsSettings(RenderTreeBuilder builder)
    {
        builder.OpenRegion(108);
        OpenTwoColumnGrid(builder, 0);
        if (CisloAdresy != 0)
        {
            RenderAddressInfo(builder, 3, "Prodej pro adresu ");
        }
        RenderHeadline(builder, 4, "Období");
        // The caption spans both columns, so the year select starts column one of a new row, with
        // the empty div at 7 beside it.
        builder.AddMarkupContent(5, "<div style=\"grid-column: 1 / span 2\">Načítat data od roku</div>");
        RenderYearSelect(builder, 6, "salescompanyproducts_startovacirok", salesCompanyProducts_StartovaciRok, v => salesCompanyProducts_StartovaciRok = v);
        builder.AddMarkupContent(7, "<div></div>");
        RenderHelp(builder, 8, "Tento modul vyhledá produkty (skladové karty), které firma odebrala za zvolené období. Můžete také zjistit, za jakou poslední cenu byl daný produkt firmě prodán.");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Settings for documents of one company: eleven document modules in a block of seven and a
    /// block of four, plus a starting year.
    /// </summary>
    private void RenderCompanyDocumentsSettings(RenderTreeBuilder builder)
    {
        builder.OpenRegion(109);
        OpenTwoColumnGrid(builder, 0);
        if (CisloAdresy != 0)
        {
            RenderAddressInfo(builder, 3, "Výpis dokladů firmy ");
        }
        RenderHeadline(builder, 4, "Načítat data z těchto modulů");
        RenderCheckBox(builder, 5, "companydocuments_usefakturaprijata", companyDocuments_UseFakturaPrijata, v => companyDocuments_UseFakturaPrijata = v, "faktury přijaté");
        RenderCheckBox(builder, 6, "companydocuments_usefakturavydana", companyDocuments_UseFakturaVydana, v => companyDocuments_UseFakturaVydana = v, "faktury vystavené");
        RenderCheckBox(builder, 7, "companydocuments_useobjednavkaprijata", companyDocuments_UseObjednavkaPrijata, v => companyDocuments_UseObjednavkaPrijata = v, "objednávky přijaté");
        RenderCheckBox(builder, 8, "companydocuments_useobjednavkavydana", companyDocuments_UseObjednavkaVydana, v => companyDocuments_UseObjednavkaVydana = v, "objednávky vystavené");
        RenderCheckBox(builder, 9, "companydocuments_usedodacilistprijaty", companyDocuments_UseDodaciListPrijaty, v => companyDocuments_UseDodaciListPrijaty = v, "dodací listy přijaté");
        RenderCheckBox(builder, 10, "companydocuments_usedodacilistvydany", companyDocuments_UseDodaciListVydany, v => companyDocuments_UseDodaciListVydany = v, "dodací listy vystavené");
        RenderCheckBox(builder, 11, "companydocuments_useprodejka", companyDocuments_UseProdejka, v => companyDocuments_UseProdejka = v, "prodejky");
        // Completes the row that holds the seventh module check box, so the four offer and demand
        // check boxes start in column one and form two full rows.
        builder.AddMarkupContent(12, "<div></div>");
        RenderCheckBox(builder, 13, "companydocuments_usenabidkaprijata", companyDocuments_UseNabidkaPrijata, v => companyDocuments_UseNabidkaPrijata = v, "nabídky přijaté");
        RenderCheckBox(builder, 14, "companydocuments_usenabidkavydana", companyDocuments_UseNabidkaVydana, v => companyDocuments_UseNabidkaVydana = v, "nabídky vystavené");
        RenderCheckBox(builder, 15, "companydocuments_usepoptavkaprijata", companyDocuments_UsePoptavkaPrijata, v => companyDocuments_UsePoptavkaPrijata = v, "poptávky přijaté");
        RenderCheckBox(builder, 16, "companydocuments_usepoptavkavydana", companyDocuments_UsePoptavkaVydana, v => companyDocuments_UsePoptavkaVydana = v, "poptávky vystavené");
        RenderHeadline(builder, 17, "Období");
        builder.AddMarkupContent(18, "<div style=\"grid-column: 1 / span 2\">Načítat data od roku</div>");
        RenderYearSelect(builder, 19, "companydocuments_startovacirok", companyDocuments_StartovaciRok, v => companyDocuments_StartovaciRok = v);
        builder.AddMarkupContent(20, "<div></div>");
        RenderHelp(builder, 21, "Tento modul vyhledá všechny doklady vystavené či přijaté na vybranou firmu.");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Global search settings: search text, multi-word mode, whole-word and case options, the same
    /// eleven modules as company documents, and a starting year. The text input and the mode select
    /// are written inline because they need a text binding, a captured element reference and fixed
    /// option values.
    /// </summary>
    private void RenderGlobalSearchSettings(RenderTreeBuilder builder)
    {
        builder.OpenRegion(110);
        OpenTwoColumnGrid(builder, 0);
        if (CisloAdresy != 0)
        {
            RenderAddressInfo(builder, 3, "Hledání pouze v dokladech firmy ");
        }
        RenderHeadline(builder, 4, "Parametry");

        // The search text block takes column one; the mode select block at 16 takes column two
        // with an 8px left margin.
        builder.OpenElement(5, "div");
        builder.AddMarkupContent(6, "<div class=\"control-caption\"><label for=\"globalsearch_searchtext\">Hledaný text</label></div>");
        builder.OpenElement(7, "div");
        builder.OpenElement(8, "input");
        builder.AddAttribute(9, "type", "text");
        builder.AddAttribute(10, "maxlength", "255");
        builder.AddAttribute(11, "autocomplete", "off");
        builder.AddAttribute(12, "id", "globalsearch_searchtext");
        // The value attribute, the CreateBinder onchange and SetUpdatesAttributeName("value") work
        // like an @bind. The field is formatted into the attribute, each change event writes it
        // back, and the renderer learns which attribute the event updates.
        builder.AddAttribute(13, "value", BindConverter.FormatValue(globalSearch_SearchText));
        builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, v => globalSearch_SearchText = v, globalSearch_SearchText));
        builder.SetUpdatesAttributeName("value");
        // autoFocusInput is assigned only when the global search section is rendered.
        builder.AddElementReferenceCapture(15, reference => autoFocusInput = reference);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "style", "margin-left: 8px;");
        builder.AddMarkupContent(18, "<div class=\"control-caption\"><label for=\"globalsearch_morewordsmode\">U více slov hledat</label></div>");
        builder.OpenElement(19, "div");
        builder.OpenElement(20, "select");
        builder.AddAttribute(21, "id", "globalsearch_morewordsmode");
        // The select shows the formatted globalSearch_MoreWordsMode. The three options carry the
        // values "0", "1" and "2", and the binder converts the chosen string back to the field's
        // type.
        builder.AddAttribute(22, "value", BindConverter.FormatValue(globalSearch_MoreWordsMode));
        builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, v => globalSearch_MoreWordsMode = v, globalSearch_MoreWordsMode));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(24, "option");
        builder.AddAttribute(25, "value", "0");
        builder.AddMarkupContent(26, "alespoň jedno z hledaných slov");
        builder.CloseElement();
        builder.OpenElement(27, "option");
        builder.AddAttribute(28, "value", "1");
        builder.AddMarkupContent(29, "všechna zadaná slova v libovolném pořadí");
        builder.CloseElement();
        builder.OpenElement(30, "option");
        builder.AddAttribute(31, "value", "2");
        builder.AddMarkupContent(32, "přesně zadaný řetězec slov");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The whole-words and case-sensitive check boxes share one grid row.
        RenderCheckBox(builder, 33, "globalsearch_wholewordsonly", globalSearch_WholeWordsOnly, v => globalSearch_WholeWordsOnly = v, "pouze celá slova");
        RenderCheckBox(builder, 34, "globalsearch_usecasesensitive", globalSearch_UseCaseSensitive, v => globalSearch_UseCaseSensitive = v, "rozlišovat velikost písmen");
        RenderHeadline(builder, 35, "Hledat v těchto modulech");
        RenderCheckBox(builder, 36, "globalsearch_usefakturaprijata", globalSearch_UseFakturaPrijata, v => globalSearch_UseFakturaPrijata = v, "faktury přijaté");
        RenderCheckBox(builder, 37, "globalsearch_usefakturavydana", globalSearch_UseFakturaVydana, v => globalSearch_UseFakturaVydana = v, "faktury vystavené");
        RenderCheckBox(builder, 38, "globalsearch_useobjednavkaprijata", globalSearch_UseObjednavkaPrijata, v => globalSearch_UseObjednavkaPrijata = v, "objednávky přijaté");
        RenderCheckBox(builder, 39, "globalsearch_useobjednavkavydana", globalSearch_UseObjednavkaVydana, v => globalSearch_UseObjednavkaVydana = v, "objednávky vystavené");
        RenderCheckBox(builder, 40, "globalsearch_usedodacilistprijaty", globalSearch_UseDodaciListPrijaty, v => globalSearch_UseDodaciListPrijaty = v, "dodací listy přijaté");
        RenderCheckBox(builder, 41, "globalsearch_usedodacilistvydany", globalSearch_UseDodaciListVydany, v => globalSearch_UseDodaciListVydany = v, "dodací listy vystavené");
        RenderCheckBox(builder, 42, "globalsearch_useprodejka", globalSearch_UseProdejka, v => globalSearch_UseProdejka = v, "prodejky");
        builder.AddMarkupContent(43, "<div></div>");
        RenderCheckBox(builder, 44, "globalsearch_usenabidkaprijata", globalSearch_UseNabidkaPrijata, v => globalSearch_UseNabidkaPrijata = v, "nabídky přijaté");
        RenderCheckBox(builder, 45, "globalsearch_usenabidkavydana", globalSearch_UseNabidkaVydana, v => globalSearch_UseNabidkaVydana = v, "nabídky vystavené");
        RenderCheckBox(builder, 46, "globalsearch_usepoptavkaprijata", globalSearch_UsePoptavkaPrijata, v => globalSearch_UsePoptavkaPrijata = v, "poptávky přijaté");
        RenderCheckBox(builder, 47, "globalsearch_usepoptavkavydana", globalSearch_UsePoptavkaVydana, v => globalSearch_UsePoptavkaVydana = v, "poptávky vystavené");
        RenderHeadline(builder, 48, "Období");
        builder.AddMarkupContent(49, "<div style=\"grid-column: 1 / span 2\">Hledat od roku</div>");
        RenderYearSelect(builder, 50, "globalsearch_startovacirok", globalSearch_StartovaciRok, v => globalSearch_StartovaciRok = v);
        builder.AddMarkupContent(51, "<div></div>");
        RenderHelp(builder, 52, "Tento modul vám pomůže najít doklady, které obsahují klíčové slovo (které se nachází třeba i v položce dokladu).");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Opens the grid div and adds its class and style at sequence, sequence + 1 and sequence + 2,
    /// so a caller passing 0 continues at 3. The div is left open, and the caller must close it
    /// with CloseElement.
    /// </summary>
    private static void OpenTwoColumnGrid(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "grid-container");
        builder.AddAttribute(sequence + 2, "style", TwoColumnGridStyle);
    }

    /// <summary>
    /// Emits spacer, full-width headline and spacer as one markup frame at a single sequence
    /// number. The caption is concatenated into that markup as given.
    /// </summary>
    private static void RenderHeadline(RenderTreeBuilder builder, int sequence, string caption)
    {
        builder.AddMarkupContent(sequence, SpacerMarkup
            + "<div style=\"grid-column: 1 / span 2\"><div class=\"control-caption-headline\">" + caption + "</div></div>"
            + SpacerMarkup);
    }

    /// <summary>
    /// One markup frame: a spacer, then a full-width line holding the help badge and the text in a
    /// span.
    /// </summary>
    private static void RenderHelp(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.AddMarkupContent(sequence, SpacerMarkup
            + "<div style=\"grid-column: 1 / span 2\">" + HelpCaptionMarkup + "<span>" + text + "</span></div>");
    }

    /// <summary>
    /// Full-width, read-only, gray text box showing the caption followed by NazevAdresy, with a
    /// spacer above it. The region at the caller's sequence lets its inner numbering start from 0.
    /// </summary>
    private void RenderAddressInfo(RenderTreeBuilder builder, int sequence, string caption)
    {
        builder.OpenRegion(sequence);
        builder.AddMarkupContent(0, SpacerMarkup);
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "grid-column: 1 / span 2;");
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "style", "background-color: darkgray;");
        builder.AddAttribute(5, "type", "text");
        builder.AddAttribute(6, "autocomplete", "off");
        builder.AddAttribute(7, "readonly", "true");
        builder.AddAttribute(8, "value", caption + NazevAdresy);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one grid cell, or a full row with WideRowStyle. It holds a check box bound through
    /// setValue, a clickable label tied to id, and optional trailing content on the same row. The
    /// region keeps sequences 0 to 10 local, so a caller spends only one sequence number per check
    /// box.
    /// </summary>
    private void RenderCheckBox(RenderTreeBuilder builder, int sequence, string id, bool value, Action<bool> setValue, string label, string rowStyle = CheckBoxRowStyle, RenderFragment trailing = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", rowStyle);
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "checkbox");
        builder.AddAttribute(4, "id", id);
        builder.AddAttribute(5, "style", "width:15px; height: 15px;");
        // The binder receives value as the existing value and calls setValue on change. The
        // component then re-renders, which is how dependent parts such as the date input and the
        // gray days input react.
        builder.AddAttribute(6, "checked", BindConverter.FormatValue(value));
        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        // Tells the renderer that the change event updates the checked attribute, as an @bind on a
        // check box does.
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddContent(8, " ");
        // The label's for matches the input id, so clicking the text toggles the box. This works
        // only while each id is unique on the page.
        builder.AddMarkupContent(9, "<label for=\"" + id + "\" style=\"cursor: pointer;\">" + label + "</label>");
        // A null trailing fragment, the default, adds nothing after the label.
        if (trailing != null)
        {
            builder.AddContent(10, trailing);
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds a date-from check box with an inline text input for the date. The input is built only
    /// while useDate is true. When it is false, the fragment stays null and only the check box is
    /// rendered. Toggling the box re-renders the component through its binder, which adds or
    /// removes the input. The date stays a string, and nothing in this method parses it.
    /// </summary>
    private void RenderDateFromCheckBox(RenderTreeBuilder builder, int sequence, string idPrefix, bool useDate, Action<bool> setUseDate, string date, Action<string> setDate)
    {
        RenderFragment dateInput = null;
        if (useDate)
        {
            dateInput = b =>
            {
                b.OpenElement(0, "input");
                b.AddAttribute(1, "style", "max-width: 120px;display: inline;");
                b.AddAttribute(2, "type", "text");
                b.AddAttribute(3, "autocomplete", "off");
                // With idPrefix "invoicesdue", this id becomes invoicesdue_datumvystaveniodforbind
                // and the check box id becomes invoicesdue_usedatumvystaveniod.
                b.AddAttribute(4, "id", idPrefix + "_datumvystaveniodforbind");
                b.AddAttribute(5, "placeholder", "zadejte datum");
                b.AddAttribute(6, "value", BindConverter.FormatValue(date));
                b.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setDate, date));
                b.SetUpdatesAttributeName("value");
                b.CloseElement();
            };
        }
        RenderCheckBox(builder, sequence, idPrefix + "_usedatumvystaveniod", useDate, setUseDate, "jen s datem vystavení od ", WideRowStyle, dateInput);
    }

    /// <summary>
    /// Renders a number input as a text field bound to a value of type T. inputmode numeric only
    /// asks the browser for a numeric keyboard; the type stays text, and converting to T is left to
    /// the binder. The style defaults to NumberInputStyle; only the invoices-due days input passes
    /// another.
    /// </summary>
    private void RenderNumberInput<T>(RenderTreeBuilder builder, int sequence, string id, T value, Action<T> setValue, string style = NumberInputStyle)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "style", style);
        builder.AddAttribute(2, "type", "text");
        builder.AddAttribute(3, "inputmode", "numeric");
        builder.AddAttribute(4, "autocomplete", "off");
        builder.AddAttribute(5, "id", id);
        builder.AddAttribute(6, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a full-width row: an inline caption, the number input, and an optional unit. A null
    /// unit, the default, adds no unit element. The caption is concatenated into the markup as
    /// given.
    /// </summary>
    private void RenderNumberRow<T>(RenderTreeBuilder builder, int sequence, string caption, string id, T value, Action<T> setValue, string unit = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", WideRowStyle);
        builder.AddMarkupContent(2, "<div style=\"display: inline;margin-right: 5px;\">" + caption + "</div> ");
        RenderNumberInput(builder, 3, id, value, setValue);
        if (unit != null)
        {
            RenderUnit(builder, 4, unit);
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds a space text node, then an inline div with a 5px left margin holding the unit as
    /// encoded text.
    /// </summary>
    private static void RenderUnit(RenderTreeBuilder builder, int sequence, string unit)
    {
        builder.OpenRegion(sequence);
        builder.AddContent(0, " ");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "display: inline;margin-left: 5px;");
        builder.AddContent(3, unit);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a year drop-down bound to an int. Options run from the current year of DateTime.Now
    /// down to 2000 inclusive, newest first, so a current year N gives N − 1999 options. A stored
    /// year outside that range matches no option.
    /// </summary>
    private void RenderYearSelect(RenderTreeBuilder builder, int sequence, string id, int year, Action<int> setYear)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "margin-top: 8px;");
        builder.OpenElement(2, "select");
        builder.AddAttribute(3, "id", id);
        builder.AddAttribute(4, "value", BindConverter.FormatValue(year));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setYear, year));
        builder.SetUpdatesAttributeName("value");
        for (int option = DateTime.Now.Year; option >= 2000; option--)
        {
            // Each loop pass reuses sequences 6 to 8, and the diff pairs these option frames by
            // position. The list length changes only when the current year changes.
            builder.OpenElement(6, "option");
            builder.AddAttribute(7, "value", option);
            builder.AddContent(8, option);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
