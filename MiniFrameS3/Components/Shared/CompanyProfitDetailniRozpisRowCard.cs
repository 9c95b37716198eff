/*
 * Renders a modal dialog for editing one row of a detail breakdown list, or for creating a row
 * when CurrentRow arrives null. On initialization the row's name and expression are copied into
 * the nazev and vyraz fields, which are bound to two text inputs. They are written back to the row
 * only when OK passes validation, so Zpět leaves the row untouched. CurrentList is the caller's
 * own list instance: OK on a new row appends to it, and Smazat removes from it and renumbers
 * Poradi. Each button ends by invoking ResultAction, with true when the list may have changed and
 * false when it has not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// The UI is built by hand in BuildRenderTree, so every element's sequence number there must
    /// stay a fixed literal for the renderer's diffing to match elements between renders.
    /// </summary>
    public class CompanyProfitDetailniRozpisRowCard : BaseAppPage
    {
        [Inject] private IJSRuntime JSRuntime { set; get; }

        /// <summary>
        /// When null the card works in add mode; otherwise it is an element of CurrentList, and OK
        /// mutates that same object in place.
        /// </summary>
        [Parameter]
        public CompanyProfitDetailniRozpisRow CurrentRow { get; set; }

        /// <summary>
        /// The parent holds the same list instance, so Add, Remove and Poradi renumbering here
        /// change the list the parent renders from.
        /// </summary>
        [Parameter]
        public List<CompanyProfitDetailniRozpisRow> CurrentList { get; set; }

        /// <summary>
        /// Invoked with true after OK or Smazat and with false after Zpět; the hosting settings
        /// card hides this card when it is invoked.
        /// </summary>
        [Parameter]
        public EventCallback<bool> ResultAction { set; get; }

        /// <summary>
        /// Keeps BuildRenderTree empty until OnInitializedAsync has copied the row into the edit
        /// fields, so the inputs are not drawn before they hold the row's values.
        /// </summary>
        private bool pageIsInitialized = false;
        /// <summary>
        /// Validation message set by OKClick; when non-empty, a dark red panel shows it above the
        /// inputs.
        /// </summary>
        private string errorPanelText = string.Empty;
        /// <summary>
        /// True when CurrentRow was null at load; it decides which buttons render, whether OK
        /// creates and appends a row, and whether the 10-row limit applies.
        /// </summary>
        private bool addNew;
        /// <summary>
        /// Working copies of the row's Nazev and Vyraz, edited through the inputs and written to
        /// the row only in OKClick.
        /// </summary>
        private string nazev = string.Empty;
        private string vyraz = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (pageIsInitialized)
            {
                // The outer modal uses z-index 300, above the 200 of the settings card that hosts
                // it, so this dialog stacks on top of it.
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "modal");
                builder.AddAttribute(2, "style", "z-index: 300;");

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "modal-content");

                builder.AddMarkupContent(5, "<div class=\"modal-content-caption\">Definice řádku výsledovky</div>");

                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "modal-content-mainpanel");
                builder.AddAttribute(8, "style", "height: 440px;");

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "modal-text");

                if (!string.IsNullOrEmpty(errorPanelText))
                {
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "grid-container");
                    builder.AddAttribute(13, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "card-info-panel");
                    builder.AddAttribute(16, "style", "background-color: darkred;");
                    builder.AddContent(17, errorPanelText);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // BaseApplication.ErrorMessageText is state outside this component; when it is
                // set, an error ModalMsg shows it, and closing that message runs ErrorMessageClose
                // to clear it.
                if (!string.IsNullOrEmpty(BaseApplication.ErrorMessageText))
                {
                    builder.OpenComponent<ModalMsg>(18);
                    builder.AddComponentParameter(19, "ModalMsgCaption", "Chyba");
                    builder.AddComponentParameter(20, "IsErrorMessage", true);
                    builder.AddComponentParameter(21, "ModalMsgClose", EventCallback.Factory.Create<int>(this, ErrorMessageClose));
                    builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(childBuilder =>
                    {
                        childBuilder.OpenElement(23, "p");
                        childBuilder.AddContent(24, BaseApplication.ErrorMessageText);
                        childBuilder.CloseElement();
                    }));
                    builder.CloseComponent();
                }

                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "grid-container");
                builder.AddAttribute(27, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");

                builder.AddMarkupContent(28, "<div style=\"grid-column: 1 / span 3;height: 8px;\"></div>");

                builder.OpenElement(29, "div");
                builder.AddMarkupContent(30, "<div class=\"control-caption\"><label for=\"nazev\">Název řádku</label></div>");
                builder.OpenElement(31, "input");
                builder.AddAttribute(32, "type", "text");
                builder.AddAttribute(33, "maxlength", "255");
                builder.AddAttribute(34, "autocomplete", "off");
                builder.AddAttribute(35, "id", "nazev");
                // The value, onchange and SetUpdatesAttributeName calls together form a two-way
                // binding: the input shows nazev, the change event writes the text back through
                // CreateBinder, and the renderer treats value as an attribute the element changes
                // itself.
                builder.AddAttribute(36, "value", BindConverter.FormatValue(nazev));
                builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, value => nazev = value, nazev));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "style", "grid-column: 3 / span 1;");
                builder.AddMarkupContent(40, "<div class=\"control-caption\"><label for=\"vyraz\">Sumační výraz</label></div>");
                builder.OpenElement(41, "input");
                builder.AddAttribute(42, "type", "text");
                builder.AddAttribute(43, "maxlength", "255");
                builder.AddAttribute(44, "autocomplete", "off");
                builder.AddAttribute(45, "id", "vyraz");
                // Same binding pattern as the name input, applied to vyraz.
                builder.AddAttribute(46, "value", BindConverter.FormatValue(vyraz));
                builder.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, value => vyraz = value, vyraz));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                builder.AddMarkupContent(48, "<p>Do pole „Sumační výraz“ zadejte vzorec, podle kterého se řádek spočítá. Pravidla:</p>");
                builder.AddMarkupContent(49, "<ul><li>ve vzorci je možné použít pouze sčítání (operátor +), nebo odečítání (operátor -)</li>"
                    + "<li>výraz může obsahovat pouze účty z účtové osnovy, nikoliv vlastní numerické hodnoty (konstanty)</li>"
                    + "<li>kromě plného tvaru účtu (např. 504000) je možné za syntetickým účtem uvést zástupný znak * (hvězdička), který zahrne i veškeré analytické účty daného účtu (např. 504* znamená 504000 až 504999). Zástupný znak * je možné použít i na třetí či druhé pozici účtu (např. 50* nebo 5*)</li>"
                    + "<li>ve výrazu je možné použít i proměnnou N (náklady celkem) nebo V (výnosy celkem)</li></ul>");
                builder.AddMarkupContent(50, "<p>Příklad sumačního výrazu, který sečte syntetické účty 521 a 524 (tzn. včetně veškerých analytických účtů): 521*+524*</p>");

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "modal-content-buttons");

                // Add mode offers only OK and Zpět; edit mode also offers Smazat řádek, because
                // only an existing row can be removed.
                if (addNew)
                {
                    // pridani noveho radku
                    builder.OpenElement(53, "div");
                    builder.AddAttribute(54, "class", "grid-container");
                    builder.AddAttribute(55, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");

                    builder.OpenElement(56, "div");
                    builder.OpenElement(57, "button");
                    builder.AddAttribute(58, "class", "modal-btn-ok");
                    builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OKClick));
                    builder.AddContent(60, "OK");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(61, "<div></div>");

                    builder.OpenElement(62, "div");
                    builder.OpenElement(63, "button");
                    builder.AddAttribute(64, "class", "modal-btn-close");
                    builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseClick));
                    builder.AddContent(66, "Zpět");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                else
                {
                    // editace stavajiciho radku
                    builder.OpenElement(67, "div");
                    builder.AddAttribute(68, "class", "grid-container");
                    builder.AddAttribute(69, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto 8px auto; grid-template-rows: auto;");

                    builder.OpenElement(70, "div");
                    builder.OpenElement(71, "button");
                    builder.AddAttribute(72, "class", "modal-btn-ok");
                    builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OKClick));
                    builder.AddContent(74, "OK");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(75, "<div></div>");

                    builder.OpenElement(76, "div");
                    builder.OpenElement(77, "button");
                    builder.AddAttribute(78, "class", "modal-btn-delete");
                    builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteClick));
                    builder.AddContent(80, "Smazat řádek");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(81, "<div></div>");

                    builder.OpenElement(82, "div");
                    builder.OpenElement(83, "button");
                    builder.AddAttribute(84, "class", "modal-btn-close");
                    builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseClick));
                    builder.AddContent(86, "Zpět");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Clears the ready flag before awaiting base initialization, so a render during that await
        /// draws nothing; the flag is raised only if LoadFormValues reports success.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            pageIsInitialized = false;
            await base.OnInitializedAsync();

            bool loadValues = await LoadFormValues();
            if (!loadValues) return;


            pageIsInitialized = true;
            StateHasChanged();
        }

        /// <summary>
        /// Derives the mode from CurrentRow: null means add mode with empty fields, otherwise the
        /// row's Nazev and Vyraz seed the inputs. The bool it returns is the flag
        /// OnInitializedAsync checks.
        /// </summary>
        private async Task<bool> LoadFormValues()
        {

            addNew = (CurrentRow == null);
            if (!addNew)
            {

                nazev = CurrentRow.Nazev;
                vyraz = CurrentRow.Vyraz;

            }

            return true;
        }

        /// <summary>
        /// Renumbers Poradi to 1..n, keeping the current Poradi order. IDs are first gathered in
        /// sorted order, then each row is looked up by ID and given the next number. For example,
        /// after deleting the row with Poradi 2 from 1,2,3,4, the rest hold 1,3,4 and become 1,2,3.
        /// An empty list returns at once.
        /// </summary>
        private void ReOrderCurrentList()
        {
            if (CurrentList.Count == 0) return;

            List<Guid> sortIdList = new List<Guid>();

            foreach (CompanyProfitDetailniRozpisRow row in CurrentList.OrderBy(x => x.Poradi))
            {
                sortIdList.Add(row.ID);
            }

            int i = 1;
            foreach (Guid id in sortIdList)
            {
                CurrentList.Find(x => x.ID == id).Poradi = i;
                i++;
            }
        }



        /// <summary>
        /// Leaves the row and list untouched, because edits live only in nazev and vyraz until OK,
        /// and reports false.
        /// </summary>
        private async Task CloseClick()
        {
            await ResultAction.InvokeAsync(false);
        }

        /// <summary>
        /// Removes the edited row and closes the gap it leaves in Poradi before reporting true. The
        /// button is rendered only in edit mode, where CurrentRow is set.
        /// </summary>
        private async Task DeleteClick()
        {
            CurrentList.Remove(CurrentRow);
            ReOrderCurrentList();
            await ResultAction.InvokeAsync(true);
        }

        /// <summary>
        /// Validation runs before anything is changed, so a rejected OK leaves the row and list as
        /// they were and keeps the card open with errorPanelText shown.
        /// </summary>
        private async Task OKClick()
        {
            if (string.IsNullOrEmpty(nazev) ||
                string.IsNullOrEmpty(vyraz))
            {
                errorPanelText = "Název ani Výraz nesmí být prázdný.";
                StateHasChanged();
                return;
            }

            // The 10-row cap applies only when adding; editing a row of a full list is still
            // allowed. With 10 rows already present, adding an 11th is refused.
            if (addNew && CurrentList.Count >= 10)
            {
                errorPanelText = "Do detailního rozpisu můžete vložit maximálně 10 řádků.";
                StateHasChanged();
                return;
            }

            // A new row gets a fresh ID, which ReOrderCurrentList later uses to find it. Its
            // Poradi is Count + 1 so that it sorts last: with 3 rows it gets 4.
            if (addNew)
            {
                CurrentRow = new CompanyProfitDetailniRozpisRow();
                CurrentRow.ID = Guid.NewGuid();
                CurrentRow.Poradi = CurrentList.Count + 1;
            }

            // In edit mode CurrentRow is the list's own element, so these assignments change the
            // list directly and no Add is needed.
            CurrentRow.Nazev = nazev;
            CurrentRow.Vyraz = vyraz;

            if (addNew)
            {
                CurrentList.Add(CurrentRow);
            }

            // Reporting true tells the parent that the list may have changed.
            await ResultAction.InvokeAsync(true);
        }

        /// <summary>
        /// Clears the shared error text so the ModalMsg is gone on the next render.
        /// </summary>
        private void ErrorMessageClose()
        {
            BaseApplication.ErrorMessageText = string.Empty;
        }


    }
}
