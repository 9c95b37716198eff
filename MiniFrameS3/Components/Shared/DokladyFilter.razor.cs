/*
 * Modal dialog that edits one stored filter flag for the current module and saves it through
 * DokladyFilterWorker. OnInitializedAsync loads a worker built for MoneyModuleType and copies its
 * UseNeuhrazene and UseNevyrizene values into the component. The render then shows a single
 * checkbox, picked by module type and bound two-way to one of those properties. The apply button
 * loads a fresh worker, copies both properties into it and saves: success reports true through
 * ResultAction, and failure shows the worker's ErrorMessage in place. The back button reports
 * false without saving.
 */
#nullable disable

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Shared
{
    public class DokladyFilter : BaseAppPage
    {
        /// <summary>
        /// Blazor renders once as soon as OnInitializedAsync first awaits, so this flag keeps that
        /// render empty until the loaded values are in place.
        /// </summary>
        private bool pageIsInitialized;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Before initialization nothing is emitted at all, not even the modal overlay.
            if (pageIsInitialized)
            {
                // The integers are Blazor sequence numbers used to diff renders; each must stay
                // unique and fixed at its position in the tree, so add new elements with unused
                // numbers rather than renumbering.
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "modal");
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "modal-content");
                __builder.AddMarkupContent(4, "<div class=\"modal-content-caption\">Filtr dokladů</div>\r\n            ");
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "modal-content-mainpanel");
                __builder.AddAttribute(7, "style", "height: 100px;");
                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "modal-text");
                // The error panel appears above the checkbox only after a failed Load or Save in
                // OKClick; nothing here resets it, so it stays for the rest of the component's
                // life.
                if (!string.IsNullOrEmpty(errorPanelText))
                {
                    __builder.OpenElement(10, "div");
                    __builder.AddAttribute(11, "class", "grid-container");
                    __builder.AddAttribute(12, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                    __builder.OpenElement(13, "div");
                    __builder.AddAttribute(14, "class", "card-info-panel");
                    __builder.AddAttribute(15, "style", "background-color: darkred;");
                    __builder.AddContent(16, errorPanelText);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // The two checkbox branches use separate sequence ranges (17–29 and 30–42). Module
                // types not listed, such as Prodejka, render no checkbox, only the error panel and
                // the buttons.
                switch (MoneyModuleType)
                {
                    case MoneyModuleTypeEnum.FakturaVystavena:
                    case MoneyModuleTypeEnum.FakturaPrijata:
                        __builder.OpenElement(17, "div");
                        __builder.AddAttribute(18, "class", "grid-container");
                        __builder.AddAttribute(19, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                        __builder.OpenElement(20, "div");
                        __builder.AddAttribute(21, "style", "padding-top: 12px;");
                        __builder.OpenElement(22, "input");
                        __builder.AddAttribute(23, "type", "checkbox");
                        __builder.AddAttribute(24, "id", "useneuhrazene");
                        __builder.AddAttribute(25, "style", "width:15px; height: 15px;");
                        // Two-way binding: checked shows the property, and the onchange binder
                        // below writes the new boolean back into it.
                        __builder.AddAttribute(26, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                    UseNeuhrazene));
                        __builder.AddAttribute(27, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => UseNeuhrazene = __value, UseNeuhrazene));
                        // Tells the renderer that the onchange handler updates checked, so the DOM
                        // attribute is kept in step with the bound value.
                        __builder.SetUpdatesAttributeName("checked");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(28, "\r\n                                    ");
                        __builder.AddMarkupContent(29, "<label for=\"useneuhrazene\" style=\"cursor: pointer;\">jen neuhrazené</label>");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;

                    // Orders, offers, enquiries and delivery notes use the second flag,
                    // UseNevyrizene, with the same markup pattern as the invoice branch.
                    case MoneyModuleTypeEnum.ObjednavkaVystavena:
                    case MoneyModuleTypeEnum.ObjednavkaPrijata:
                    case MoneyModuleTypeEnum.NabidkaVystavena:
                    case MoneyModuleTypeEnum.NabidkaPrijata:
                    case MoneyModuleTypeEnum.PoptavkaVystavena:
                    case MoneyModuleTypeEnum.PoptavkaPrijata:
                    case MoneyModuleTypeEnum.DodaciListVystaveny:
                    case MoneyModuleTypeEnum.DodaciListPrijaty:
                        __builder.OpenElement(30, "div");
                        __builder.AddAttribute(31, "class", "grid-container");
                        __builder.AddAttribute(32, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                        __builder.OpenElement(33, "div");
                        __builder.AddAttribute(34, "style", "padding-top: 12px;");
                        __builder.OpenElement(35, "input");
                        __builder.AddAttribute(36, "type", "checkbox");
                        __builder.AddAttribute(37, "id", "usenevyrizene");
                        __builder.AddAttribute(38, "style", "width:15px; height: 15px;");
                        __builder.AddAttribute(39, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                    UseNevyrizene));
                        __builder.AddAttribute(40, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => UseNevyrizene = __value, UseNevyrizene));
                        __builder.SetUpdatesAttributeName("checked");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(41, "\r\n                                    ");
                        __builder.AddMarkupContent(42, "<label for=\"usenevyrizene\" style=\"cursor: pointer;\">jen nevyřízené</label>");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                }
                // Closes modal-text and modal-content-mainpanel; the buttons row sits inside
                // modal-content.
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(43, "\r\n            ");
                __builder.OpenElement(44, "div");
                __builder.AddAttribute(45, "class", "modal-content-buttons");
                __builder.OpenElement(46, "div");
                __builder.AddAttribute(47, "class", "grid-container");
                __builder.AddAttribute(48, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");
                __builder.OpenElement(49, "div");
                __builder.OpenElement(50, "button");
                __builder.AddAttribute(51, "class", "modal-btn-ok");
                __builder.AddAttribute(52, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OKClick));
                __builder.AddMarkupContent(53, "Použít");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(54, "\r\n\r\n                    <div></div>\r\n\r\n                    ");
                __builder.OpenElement(55, "div");
                __builder.OpenElement(56, "button");
                __builder.AddAttribute(57, "class", "modal-btn-close");
                __builder.AddAttribute(58, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseClick));
                __builder.AddMarkupContent(59, "Zpět");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// Receives true after a successful save and false from the back button; closing the dialog
        /// is left to the parent.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public EventCallback<bool> ResultAction { get; set; }

        /// <summary>
        /// Selects both the checkbox shown and the worker's module, so it has to be set before
        /// initialization.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public MoneyModuleTypeEnum MoneyModuleType { get; set; }

        public bool UseNeuhrazene { get; set; }

        public bool UseNevyrizene { get; set; }

        /// <summary>
        /// Empty means no error panel is rendered.
        /// </summary>
        private string errorPanelText = string.Empty;

		protected override async Task OnInitializedAsync()
        {
            pageIsInitialized = false;

            await base.OnInitializedAsync();

            // A worker bound to this module type; its Load result is not checked here, so the
            // dialog opens with whatever values the worker holds afterwards.
            DokladyFilterWorker worker = new DokladyFilterWorker(MoneyModuleType);

            await worker.Load();

            // Both flags are copied even though only one is shown, so the hidden one comes back
            // unchanged when OKClick writes both to the worker.
            UseNeuhrazene = worker.UseNeuhrazene;

            UseNevyrizene = worker.UseNevyrizene;

            pageIsInitialized = true;

            // Re-renders now that pageIsInitialized is true.
            StateHasChanged();
        }

        private async Task CloseClick()
        {
            // Cancels without touching stored settings.
            await ResultAction.InvokeAsync(false);
        }

        private async Task OKClick()
        {
            // A fresh worker is loaded before saving. If loading fails, the error is shown and
            // nothing is saved.
            DokladyFilterWorker worker = new DokladyFilterWorker(MoneyModuleType);

            if (!await worker.Load())
            {
                errorPanelText = worker.ErrorMessage;

                StateHasChanged();

                return;
            }

            // Both values are written, and the one without a checkbox still holds the value read
            // in OnInitializedAsync.
            worker.UseNeuhrazene = UseNeuhrazene;

            worker.UseNevyrizene = UseNevyrizene;

            // On a failed save the dialog stays open with the message; ResultAction is not
            // invoked.
            if (!await worker.Save())
            {
                errorPanelText = worker.ErrorMessage;

                StateHasChanged();

                return;
            }

            // Reached only when both Load and Save succeeded.
            await ResultAction.InvokeAsync(true);
        }
    }
}
