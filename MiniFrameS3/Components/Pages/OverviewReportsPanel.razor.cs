/*
 * Renders the overview-reports panel as a two-column grid of buttons, one for each report the
 * logged-in user has the right to open, and sends a click on a card to the report card page with
 * the report type as a query parameter. OnInitializedAsync runs the base initialization, selects
 * the module and checks the agenda, and sets pageIsReady only when both pass; BuildRenderTree
 * reads that flag before drawing the grid. Each card handler checks the user's right flag and then
 * the matching licence flag from BaseApplication.LoginInfo, showing one of the two stored error
 * texts on failure. MainButtonClick handles the callback passed to the BaseAppRoutines component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MiniFrameS3.Components.Shared;
using static MiniFrameS3.Components.Shared.Common;

namespace MiniFrameS3.Components.Pages
{
    [Route("/overviewreportspanel")]
    public class OverviewReportsPanel : BaseAppPage
    {

        /// <summary>
        /// All navigation here goes through this manager with forceLoad left false, so the router
        /// switches pages without a full browser reload.
        /// </summary>
        [Inject]
        private NavigationManager navManager { get; set; }

        // Definice obsahu pro panel aplikace
        private string accessDeniedText = Utils.GetAccessDeniedText();
        /// <summary>
        /// Both message texts are read once per page instance, when the field initializers run, and
        /// all card handlers reuse them.
        /// </summary>
        private string licenseDeniedText = Utils.GetLicenseDeniedText();


        /// <summary>
        /// The routine component is emitted first on every render, so it is present even while the
        /// page is not ready; the grid follows only after the readiness check.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            // Creating the callback with this as receiver makes Blazor re-render this page after
            // MainButtonClick runs.
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            // While initialization is pending or has stopped early, rendering ends here and leaves
            // only the routine component.
            if (!pageIsReady) return;

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "grid-container");
            // There are four columns: a card, an 8px gap, a card and another 8px gap. Each card
            // adds its own gap cell, so two cards fill one grid row.
            builder.AddAttribute(7, "style", "display: grid; grid-gap: 1px; grid-template-columns: 1fr 8px 1fr 8px; grid-template-rows: auto;");

            // Karty přehledů v pořadí zobrazení
            var cards = new (bool Allowed, Action Click, string Text)[]
            {
                (BaseApplication.LoginInfo.AR_GlobalAction, GlobalActionCardClick, "Poslední aktivity uživatelů"),
                (BaseApplication.LoginInfo.AR_CompanyProfit, CompanyProfitCardClick, "Zisk firmy"),
                (BaseApplication.LoginInfo.AR_Debtors, DebtorsCardClick, "Dlužníci"),
                (BaseApplication.LoginInfo.AR_Creditors, CreditorsCardClick, "Věřitelé"),
                (BaseApplication.LoginInfo.AR_TurnoverCustomers, TurnoverCustomersCardClick, "Obraty odběratelů"),
                (BaseApplication.LoginInfo.AR_SalesReport, SalesReportCardClick, "Souhrn prodejů"),
                (BaseApplication.LoginInfo.AR_InvoicesDue, InvoicesDueCardClick, "Blížící se splatnosti"),
                (BaseApplication.LoginInfo.AR_CashBankState, CashBankStateCardClick, "Stav bankovních účtů a pokladen"),
                (BaseApplication.LoginInfo.AR_SalesCompanyProducts, SalesCompanyProductsCardClick, "Prodej produktů konkrétní firmě"),
                (BaseApplication.LoginInfo.AR_CompanyDocuments, CompanyDocumentsCardClick, "Doklady konkrétní firmy"),
                (BaseApplication.LoginInfo.AR_GlobalSearch, GlobalSearchCardClick, "Hledání v Money podle klíčového slova"),
            };

            // Counts only cards that pass the right check, so row breaks follow the visible order
            // rather than positions in the array.
            int shown = 0;
            foreach (var card in cards)
            {
                // Visibility depends only on the right flag, so a card without a licence is still
                // shown and its handler reports the licence text when clicked.
                if (!card.Allowed) continue;

                shown++;
                // Nový řádek před každou lichou kartou
                if (shown % 2 != 0)
                {
                    // A full-width 8px spacer starts each row. With three allowed cards the output
                    // is spacer, card 1, gap, card 2, gap, spacer, card 3, gap, which leaves the
                    // last row half filled.
                    builder.AddMarkupContent(8, "<div style=\"grid-column: 1 / span 4; height:8px;\"></div>");
                }

                // The sequence numbers 9 to 15 are constants that repeat on every pass of the
                // loop, as Blazor expects for content generated in a loop.
                builder.OpenElement(9, "div");
                builder.OpenElement(10, "button");
                builder.AddAttribute(11, "class", "settings-panel-button");
                // The handler takes no arguments, so the mouse event data is dropped.
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, card.Click));
                builder.AddMarkupContent(13, "<span class=\"overviewreports-image\"></span>");
                builder.AddMarkupContent(14, "<span class=\"settings-panel-button-text\">" + card.Text + "</span>");
                builder.CloseElement();
                builder.CloseElement();
                // Fills the 8px gap column to the right of the card.
                builder.AddMarkupContent(15, "<div></div>");
            }

            // Closes grid-container and then working-container, the reverse of the order in which
            // they were opened.
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // This is reset before the first await, so any render that happens while the base
            // initialization is awaited stops after the routine component.
            pageIsReady = false;
            await base.OnInitializedAsync();

            // On failure the method returns with pageIsReady still false. The page shows only
            // BaseAppRoutines, and no redirect happens.
            if (!SetModule(AppModuleTypeEnum.OverviewReportsPanel)) return;

            // Je vybraná agenda?
            if (!CheckSelectedAgenda())
            {
                // Přesměrování na hlavní panel
                navManager.NavigateTo("/mainpanel");
                // pageIsReady stays false, so the grid is not drawn before navigation takes effect.
                return;
            }

            // This is reached only after the module check and the agenda check both pass. The
            // framework renders again once this method completes, and that render draws the grid.
            pageIsReady = true;
        }

        /// <summary>
        /// The right is checked again even though the card is drawn only when the right flag is
        /// set. The licence is checked second, so a user lacking both sees the access text.
        /// </summary>
        private void SalesReportCardClick()
        {
            // Má práva?
            if (!BaseApplication.LoginInfo.AR_SalesReport)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            // Má licenci?
            if (!BaseApplication.LoginInfo.LicSalesReport)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            // The report type reaches the card page as the integer value of the enum member in the
            // reporttype query parameter.
            navManager.NavigateTo($"/overviewreportcard?reporttype={(int)OverviewReportTypeEnum.SalesReport}", false);
        }


        /// <summary>
        /// Follows the same right-then-licence sequence as the other handlers, using the
        /// CompanyProfit flags and report type.
        /// </summary>
        private void CompanyProfitCardClick()
        {
            // Má práva?
            if (!BaseApplication.LoginInfo.AR_CompanyProfit)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            // Má licenci?
            if (!BaseApplication.LoginInfo.LicCompanyProfit)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo($"/overviewreportcard?reporttype={(int)OverviewReportTypeEnum.CompanyProfit}", false);
        }

        /// <summary>
        /// Uses the TurnoverCustomers flags and report type, with the same checks in the same
        /// order.
        /// </summary>
        private void TurnoverCustomersCardClick()
        {
            // Má práva?
            if (!BaseApplication.LoginInfo.AR_TurnoverCustomers)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            // Má licenci?
            if (!BaseApplication.LoginInfo.LicTurnoverCustomers)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo($"/overviewreportcard?reporttype={(int)OverviewReportTypeEnum.TurnoverCustomers}", false);
        }

        /// <summary>
        /// Uses the Debtors flags and report type; a failed check shows its message and leaves the
        /// user on this panel.
        /// </summary>
        private void DebtorsCardClick()
        {
            // Má práva?
            if (!BaseApplication.LoginInfo.AR_Debtors)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            // Má licenci?
            if (!BaseApplication.LoginInfo.LicDebtors)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo($"/overviewreportcard?reporttype={(int)OverviewReportTypeEnum.Debtors}", false);
        }

        /// <summary>
        /// Uses the Creditors flags and report type, checking the right before the licence.
        /// </summary>
        private void CreditorsCardClick()
        {
            // Má práva?
            if (!BaseApplication.LoginInfo.AR_Creditors)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            // Má licenci?
            if (!BaseApplication.LoginInfo.LicCreditors)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo($"/overviewreportcard?reporttype={(int)OverviewReportTypeEnum.Creditors}", false);
        }

        /// <summary>
        /// Uses the InvoicesDue flags and report type, with the same two checks.
        /// </summary>
        private void InvoicesDueCardClick()
        {            // Má práva?
            if (!BaseApplication.LoginInfo.AR_InvoicesDue)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            // Má licenci?
            if (!BaseApplication.LoginInfo.LicInvoicesDue)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo($"/overviewreportcard?reporttype={(int)OverviewReportTypeEnum.InvoicesDue}", false);
        }

        /// <summary>
        /// Uses the CashBankState flags and report type, with the same two checks.
        /// </summary>
        private void CashBankStateCardClick()
        {
            // Má práva?
            if (!BaseApplication.LoginInfo.AR_CashBankState)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            // Má licenci?
            if (!BaseApplication.LoginInfo.LicCashBankState)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo($"/overviewreportcard?reporttype={(int)OverviewReportTypeEnum.CashBankState}", false);
        }

        /// <summary>
        /// This handler belongs to the first card in the grid array, so it is drawn first whenever
        /// its right flag is set.
        /// </summary>
        private void GlobalActionCardClick()
        {
            // Má práva?
            if (!BaseApplication.LoginInfo.AR_GlobalAction)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            // Má licenci?
            if (!BaseApplication.LoginInfo.LicGlobalAction)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            // The card's right and licence flag are GlobalAction.
            navManager.NavigateTo($"/overviewreportcard?reporttype={(int)OverviewReportTypeEnum.GlobalAction}", false);
        }

        /// <summary>
        /// Uses the SalesCompanyProducts flags and report type, with the same two checks.
        /// </summary>
        private void SalesCompanyProductsCardClick()
        {
            // Má práva?
            if (!BaseApplication.LoginInfo.AR_SalesCompanyProducts)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            // Má licenci?
            if (!BaseApplication.LoginInfo.LicSalesCompanyProducts)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo($"/overviewreportcard?reporttype={(int)OverviewReportTypeEnum.SalesCompanyProducts}", false);
        }

        /// <summary>
        /// Uses the CompanyDocuments flags and report type, with the same two checks.
        /// </summary>
        private void CompanyDocumentsCardClick()
        {
            // Má práva?
            if (!BaseApplication.LoginInfo.AR_CompanyDocuments)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            // Má licenci?
            if (!BaseApplication.LoginInfo.LicCompanyDocuments)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo($"/overviewreportcard?reporttype={(int)OverviewReportTypeEnum.CompanyDocuments}", false);
        }

        /// <summary>
        /// Uses the GlobalSearch flags and report type; this is the last card in the grid array.
        /// </summary>
        private void GlobalSearchCardClick()
        {
            // Má práva?
            if (!BaseApplication.LoginInfo.AR_GlobalSearch)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            // Má licenci?
            if (!BaseApplication.LoginInfo.LicGlobalSearch)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo($"/overviewreportcard?reporttype={(int)OverviewReportTypeEnum.GlobalSearch}", false);
        }

        /// <summary>
        /// Only button number 2 is handled, and it navigates back to the main panel; any other
        /// number matches no case and does nothing.
        /// </summary>
        private void MainButtonClick(int ButtonNumber)
        {
            switch (ButtonNumber)
            {
                case 2:
                    navManager.NavigateTo("/mainpanel", false);
                    break;
            }
        }

    }
}
