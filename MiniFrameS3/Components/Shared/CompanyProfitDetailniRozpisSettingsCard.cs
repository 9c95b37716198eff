/*
 * Shows a detail breakdown list in a modal and edits it as a whole. On initialization Common.Utils
 * turns the DetailniRozpisSettings string into detailniRozpisList, which is rendered sorted by
 * Poradi. Clicking a row or Nový řádek opens a CompanyProfitDetailniRozpisRowCard above it,
 * handing over the same list instance so the child's changes land here directly. Výchozí replaces
 * the list with defaults from Common.Utils. Uložit passes the list, turned back into a string, to
 * ResultAction, while Zpět passes null, so the caller can tell saving from cancelling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MiniFrameS3.Components;

namespace MiniFrameS3.Components.Shared
{
    public class CompanyProfitDetailniRozpisSettingsCard : BaseAppPage
    {

        /// <summary>
        /// Receives the saved settings string on Uložit and null on Zpět.
        /// </summary>
        [Parameter]
        public EventCallback<string> ResultAction { set; get; }

        /// <summary>
        /// Read during initialization, through LoadFormValues.
        /// </summary>
        [Parameter]
        public string DetailniRozpisSettings { set; get; }

        /// <summary>
        /// The working list: edits, additions and deletions made in the row card change it in
        /// place, and it is turned back into a settings string only in OKClick.
        /// </summary>
        private List<CompanyProfitDetailniRozpisRow> detailniRozpisList;
        private string errorPanelText = string.Empty;

        /// <summary>
        /// While true, the row card is rendered over this modal; DetailCardAction sets it back to
        /// false.
        /// </summary>
        private bool showDetailCard;
        /// <summary>
        /// Row handed to the row card; null makes the card start in add mode.
        /// </summary>
        private CompanyProfitDetailniRozpisRow currentDetailRow;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // pageIsReady is set false before loading and true after it, so nothing renders and the
            // foreach below never meets an unloaded list.
            if (pageIsReady)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "modal");
                builder.AddAttribute(2, "style", "z-index: 200;");

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "modal-content");

                builder.AddMarkupContent(5, "<div class=\"modal-content-caption\">Nastavení detailního rozpisu výsledovky</div>");
                builder.AddMarkupContent(6, "<div style=\"margin-top: 8px;\">Tato konfigurace je určena pouze pro pokročilé uživatele. Pro více informací k účtové osnově se obraťte na vaše účetní oddělení.</div>");

                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "modal-content-mainpanel");
                builder.AddAttribute(9, "style", "height: 460px;");

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "modal-text");

                if (!string.IsNullOrEmpty(errorPanelText))
                {
                    builder.OpenElement(12, "div");
                    builder.AddAttribute(13, "class", "grid-container");
                    builder.AddAttribute(14, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "card-info-panel");
                    builder.AddAttribute(17, "style", "background-color: darkred;");
                    builder.AddContent(18, errorPanelText);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (!string.IsNullOrEmpty(BaseApplication.ErrorMessageText))
                {
                    builder.OpenComponent<ModalMsg>(19);
                    builder.AddComponentParameter(20, "ModalMsgCaption", "Chyba");
                    builder.AddComponentParameter(21, "IsErrorMessage", true);
                    builder.AddComponentParameter(22, "ModalMsgClose", EventCallback.Factory.Create<int>(this, ErrorMessageClose));
                    builder.AddComponentParameter(23, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        childBuilder.OpenElement(24, "p");
                        childBuilder.AddContent(25, BaseApplication.ErrorMessageText);
                        childBuilder.CloseElement();
                    }));
                    builder.CloseComponent();
                }

                // The row card receives detailniRozpisList by reference, which is how its OK and
                // Smazat buttons alter the rows listed below.
                if (showDetailCard)
                {
                    builder.OpenComponent<CompanyProfitDetailniRozpisRowCard>(26);
                    builder.AddComponentParameter(27, "CurrentRow", currentDetailRow);
                    builder.AddComponentParameter(28, "ResultAction", EventCallback.Factory.Create<bool>(this, DetailCardAction));
                    builder.AddComponentParameter(29, "CurrentList", detailniRozpisList);
                    builder.CloseComponent();
                }

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "grid-container");
                builder.AddAttribute(32, "style", "display: grid; grid-template-columns: auto; grid-template-rows: auto;");

                builder.AddMarkupContent(33, "<div style=\"height: 8px;\"></div>");

                // r alternates the row style. It starts at 1, so the first row takes it to 2 and
                // gets list-grid-record2, and the second takes it to 3, reset to 1, and gets
                // list-grid-record. The pattern then repeats.
                int r = 1;
                foreach (CompanyProfitDetailniRozpisRow row in detailniRozpisList.OrderBy(x => x.Poradi))
                {

                    r = r + 1;
                    if (r > 2) { r = 1; }
                    string cssRecord = "list-grid-record";
                    if (r == 2) { cssRecord = "list-grid-record2"; }

                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", cssRecord);
                    // The lambda captures this iteration's row, so each record opens the card for
                    // its own row.
                    builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RowDetailClick(row)));
                    builder.AddContent(37, row.Poradi);
                    builder.AddContent(38, " ");
                    builder.AddContent(39, row.Nazev);
                    builder.AddContent(40, " = ");
                    builder.AddContent(41, row.Vyraz);
                    builder.CloseElement();

                    builder.AddMarkupContent(42, "<div style=\"height: 8px;\"></div>");

                }

                builder.CloseElement();

                builder.AddMarkupContent(43, "<p style=\"height: 48px\"></p>");

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "modal-content-buttons");

                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "grid-container");
                builder.AddAttribute(48, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto 8px auto 8px auto; grid-template-rows: auto;");

                builder.OpenElement(49, "div");
                builder.OpenElement(50, "button");
                builder.AddAttribute(51, "class", "modal-btn-ok");
                builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OKClick));
                builder.AddContent(53, "Uložit");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(54, "<div></div>");

                builder.OpenElement(55, "div");
                builder.OpenElement(56, "button");
                builder.AddAttribute(57, "class", "modal-btn-close");
                builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewRowClick));
                builder.AddContent(59, "Nový řádek");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(60, "<div></div>");

                builder.OpenElement(61, "div");
                builder.OpenElement(62, "button");
                builder.AddAttribute(63, "class", "modal-btn-close");
                builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetDefaultRowsClick));
                builder.AddContent(65, "Výchozí");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(66, "<div></div>");

                builder.OpenElement(67, "div");
                builder.OpenElement(68, "button");
                builder.AddAttribute(69, "class", "modal-btn-close");
                builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseClick));
                builder.AddContent(71, "Zpět");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// pageIsReady stays false through loading. HideProgress is called on both the failure exit
        /// and the success exit, so the progress indicator is taken down either way.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            pageIsReady = false;
            await base.OnInitializedAsync();

            ShowProgress();

            bool loadValues = await LoadFormValues();
            if (!loadValues)
            {
                HideProgress();
                return;
            }

            HideProgress();
            pageIsReady = true;
            StateHasChanged();
        }

        private void ErrorMessageClose()
        {
            BaseApplication.ErrorMessageText = string.Empty;
        }

        /// <summary>
        /// Builds the working list from the settings string through Common.Utils and returns the
        /// flag OnInitializedAsync checks before showing the page.
        /// </summary>
        private async Task<bool> LoadFormValues()
        {
            detailniRozpisList = Common.Utils.LoadCompanyProfitDetailniRozpisList(DetailniRozpisSettings);

            return true;
        }

        /// <summary>
        /// Opens the row card in edit mode for the clicked row, which is an element of
        /// detailniRozpisList itself.
        /// </summary>
        private void RowDetailClick(CompanyProfitDetailniRozpisRow CurrentRow)
        {
            currentDetailRow = CurrentRow;
            showDetailCard = true;
            StateHasChanged();
        }

        /// <summary>
        /// Replaces the whole list with the defaults from Common.Utils; the change stays local
        /// until Uložit.
        /// </summary>
        private void SetDefaultRowsClick()
        {
            detailniRozpisList = Common.Utils.GetDefaultCompanyProfitDetailniRozpisList();
            StateHasChanged();
        }

        /// <summary>
        /// A null currentDetailRow makes the row card start in add mode.
        /// </summary>
        private void AddNewRowClick()
        {
            currentDetailRow = null;
            showDetailCard = true;
            StateHasChanged();
        }

        /// <summary>
        /// Hides the row card; any changes it made are already in detailniRozpisList, so this
        /// re-render shows them.
        /// </summary>
        private async Task DetailCardAction(bool Result)
        {

            showDetailCard = false;
            StateHasChanged();
        }

        /// <summary>
        /// Null signals a cancel, and the edited list is not passed on.
        /// </summary>
        private async Task CloseClick()
        {
            await ResultAction.InvokeAsync(null);
        }

        /// <summary>
        /// Turns the current list back into a settings string with Common.Utils and hands it to the
        /// caller through ResultAction.
        /// </summary>
        private async Task<bool> OKClick()
        {
            await ResultAction.InvokeAsync(Common.Utils.SaveCompanyProfitDetailniRozpisList(detailniRozpisList));
            return true;
        }
    }
}
