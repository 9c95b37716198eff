/*
 * Renders a modal dialog, built by hand with RenderTreeBuilder, that asks the user to confirm
 * switching the open shopping cart back to an editable state. The parent supplies CurrentWorker,
 * the CanEdit flag and a ResultAction callback. The component reports 0 when the user backs out,
 * and 1 after the worker has saved the changed cart. OK runs MakeAction, which stops and writes a
 * message to the error panel in demo mode, when CanEdit is false, or when Save fails; each stop
 * calls StateHasChanged so the panel appears.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace MiniFrameS3.Components.Shared
{
    public class ShoppingCartEditSettings : ComponentBase
    {
        private const string GridStyle = "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;";

        /// <summary>
        /// Gates the whole dialog body: while false, BuildRenderTree emits only the empty outer
        /// modal div. OnInitializedAsync sets it to true after the base initialization has
        /// finished.
        /// </summary>
        private bool pageIsInitialized;
        /// <summary>
        /// Any non-empty text makes BuildRenderTree add a dark-red panel above the description.
        /// Nothing in this class clears it, so once a message is set it stays visible on later
        /// renders.
        /// </summary>
        private string errorPanelText = string.Empty;

        /// <summary>
        /// Receives 0 from the Zpět button, and 1 only after the cart has been saved successfully.
        /// </summary>
        [Parameter]
        public EventCallback<int> ResultAction { get; set; }
        /// <summary>
        /// When false, this both adds the warning paragraph at sequence 24 and makes MakeAction
        /// refuse to change the cart.
        /// </summary>
        [Parameter]
        public bool CanEdit { get; set; } = false;
        [Parameter]
        public ShoppingCartWorker? CurrentWorker { get; set; }

        /// <summary>
        /// Each sequence number is a fixed literal tied to its position, including those inside the
        /// conditional blocks. Blazor's diff uses them to match elements between renders, so
        /// renumbering or reusing them would break that matching.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal");

            if (pageIsInitialized)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "modal-content");
                builder.AddAttribute(4, "style", "max-width: 400px;");
                builder.AddMarkupContent(5, "<div class=\"modal-content-caption\">Úprava košíku</div>\r\n            ");

                // main panel
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "modal-content-mainpanel");
                builder.AddAttribute(8, "style", "height: 450px;");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "modal-text");

                if (!string.IsNullOrEmpty(errorPanelText))
                {
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "grid-container");
                    builder.AddAttribute(13, "style", GridStyle);
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "card-info-panel");
                    builder.AddAttribute(16, "style", "background-color: darkred;");
                    builder.AddContent(17, errorPanelText);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "grid-container");
                builder.AddAttribute(20, "style", GridStyle);
                builder.AddMarkupContent(21, "<div style=\"height:8px;\"></div>\r\n\r\n                        ");
                builder.AddMarkupContent(22, "<p style=\"margin-top: 8px;\"><span style=\"color:white;\">Tato akce změní právě otevřený košík na stav rozpracováno</span> a umožní tak objednávku dodatečně upravit (vkládat nové položky, upravovat či mazat stávající, apod.).</p>\r\n                        ");
                builder.AddMarkupContent(23, "<p><span style=\"color:white;\">Po klepnutí na tlačítko OK se tento záznam přesune z modulu Historie košíku do modulu Zásoby na skladě</span>, kde již můžete objednávku upravit nebo doplnit standardním způsobem (Funkce > Košík).</p>");

                if (!CanEdit)
                {
                    builder.AddMarkupContent(24, "<p><span style=\"color:darkorange;\"><b>Chyba:</b></span> operaci není možné provést, protože nyní existuje jiný rozpracovaný košík (košík se stavem rozpracováno může být pouze jeden). Chcete-li tento košík upravit, <span style=\"color:darkorange;\">uzavřete nejprve aktuálně rozpracovaný košík volbou Zásoby na skladě > Funkce > Košík > Uzavřít.</span></p>");
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(25, "\r\n            ");

                // buttons
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "modal-content-buttons");
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "grid-container");
                // Lays out three columns: the OK button, an empty 8px spacer div from the markup
                // at sequence 36, then the back button.
                builder.AddAttribute(30, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");

                builder.OpenElement(31, "div");
                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "class", "modal-btn-ok");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OKClick));
                builder.AddContent(35, "OK");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(36, "\r\n\r\n                    <div></div>\r\n\r\n                    ");

                builder.OpenElement(37, "div");
                builder.OpenElement(38, "button");
                builder.AddAttribute(39, "class", "modal-btn-close");
                builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseClick));
                builder.AddMarkupContent(41, "Zpět");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            pageIsInitialized = false;

            await base.OnInitializedAsync();

            pageIsInitialized = true;

            StateHasChanged();
        }

        private async Task CloseClick()
        {
            await ResultAction.InvokeAsync(0);
        }

        private async Task OKClick()
        {
            await MakeAction();
        }

        /// <summary>
        /// The checks run in this order: demo mode, then CanEdit, then the save. The first one that
        /// fails writes errorPanelText and re-renders without calling ResultAction, so the dialog
        /// stays open.
        /// </summary>
        private async Task MakeAction()
        {
            if (BaseApplication.DEMOVersion)
            {
                errorPanelText = "Tato funkce není v DEMO verzi dispozici.";
                StateHasChanged();
                return;
            }

            if (!CanEdit)
            {
                errorPanelText = "Operaci není možné provést (viz popis chyby).";
                StateHasChanged();
                return;
            }

            // Changes the state on the worker's current cart, which Save then persists.
            // CurrentWorker is dereferenced here without a null check, so the parent must supply
            // it before OK is clicked.
            CurrentWorker.CurrentShoppingCart.Stav = 0;

            if (!await CurrentWorker.Save())
            {
                // Shows the worker's own ErrorMessage, so the panel explains why the save failed
                // rather than showing a generic text.
                errorPanelText = CurrentWorker.ErrorMessage;
                StateHasChanged();
                return;
            }

            await ResultAction.InvokeAsync(1);
        }
    }
}
