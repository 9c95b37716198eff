/*
 * Modal dialog for one module's update settings: how many days back of records to show, and
 * whether the next update should reload everything instead of fetching only new and changed
 * records. Initialization loads a DokladyUpdateSettingsWorker for MoneyModuleType and keeps the
 * loaded day count twice, once for editing and once for comparison. The update button reloads the
 * worker, clamps the day count and copies it in. If the count changed or the reset box is ticked,
 * it also clears the last-update time and marks the next update as a first update. It then saves
 * and reports true through ResultAction, or shows ErrorMessage on failure. The back button reports
 * false.
 */
#nullable disable

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Shared
{
    public class DokladyUpdateSettings : ComponentBase
    {
        /// <summary>
        /// Keeps the modal body empty during the render Blazor performs while OnInitializedAsync is
        /// still awaiting the worker.
        /// </summary>
        private bool pageIsInitialized;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Unlike the filter dialog, the outer modal div is always emitted, so the overlay
            // shows while the settings load and only its content waits for initialization.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "modal");
            if (pageIsInitialized)
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "modal-content");
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "modal-content-caption");
                // Caption and label text both come from MoneyModuleType via the switch helpers
                // below.
                __builder.AddContent(6, GetCaption());
                __builder.CloseElement();
                __builder.AddMarkupContent(7, "\r\n        ");
                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "modal-content-mainpanel");
                __builder.AddAttribute(10, "style", "height: 250px;");
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "modal-text");
                // Shown only after a failed Load or Save in OKClick.
                if (!string.IsNullOrEmpty(errorPanelText))
                {
                    __builder.OpenElement(13, "div");
                    __builder.AddAttribute(14, "class", "grid-container");
                    __builder.AddAttribute(15, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                    __builder.OpenElement(16, "div");
                    __builder.AddAttribute(17, "class", "card-info-panel");
                    __builder.AddAttribute(18, "style", "background-color: darkred;");
                    __builder.AddContent(19, errorPanelText);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.OpenElement(20, "div");
                __builder.AddAttribute(21, "class", "grid-container");
                __builder.AddAttribute(22, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                __builder.AddMarkupContent(23, "<div style=\"height:8px;\"></div>\r\n\r\n                    ");
                __builder.OpenElement(24, "div");
                __builder.OpenElement(25, "div");
                __builder.AddAttribute(26, "style", "display: inline;margin-right: 5px;");
                // The row reads "<module name> zobrazovat [n] dnů zpětně"; for a module type
                // GetModuleHumanName does not list, the name is empty and only " zobrazovat"
                // precedes the box.
                __builder.AddContent(27, GetModuleHumanName());
                __builder.AddContent(28, " zobrazovat");
                __builder.CloseElement();
                __builder.AddMarkupContent(29, "\r\n                        ");
                __builder.OpenElement(30, "input");
                __builder.AddAttribute(31, "style", "max-width: 50px;display: inline;");
                __builder.AddAttribute(32, "type", "text");
                __builder.AddAttribute(33, "inputmode", "numeric");
                __builder.AddAttribute(34, "autocomplete", "off");
                __builder.AddAttribute(35, "id", "numberofdaysbackwards");
                __builder.AddAttribute(36, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(NumberOfDaysBackwards));
                // The text input is bound to an int through BindConverter, so the typed text is
                // converted to a number on change; inputmode only asks for a numeric keyboard.
                __builder.AddAttribute(37, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => NumberOfDaysBackwards = __value, NumberOfDaysBackwards));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.AddMarkupContent(38, "\r\n                        ");
                __builder.AddMarkupContent(39, "<div style=\"display: inline;margin-left: 5px;\">dnů zpětně</div>");
                __builder.CloseElement();
                __builder.AddMarkupContent(40, "\r\n\r\n\r\n                    ");
                __builder.OpenElement(41, "div");
                __builder.AddAttribute(42, "style", "padding-top: 12px;");
                __builder.OpenElement(43, "input");
                __builder.AddAttribute(44, "type", "checkbox");
                __builder.AddAttribute(45, "id", "useupdatereset");
                __builder.AddAttribute(46, "style", "width:15px; height: 15px;");
                __builder.AddAttribute(47, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                        UseUpdateReset));
                // Toggles a full reload; OKClick can also force it on when the day count changed.
                __builder.AddAttribute(48, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => UseUpdateReset = __value, UseUpdateReset));
                __builder.SetUpdatesAttributeName("checked");
                __builder.CloseElement();
                __builder.AddMarkupContent(49, "\r\n                        ");
                __builder.AddMarkupContent(50, "<label for=\"useupdatereset\" style=\"cursor: pointer;\">znovu načíst všechny záznamy *</label>");
                __builder.CloseElement();
                __builder.AddMarkupContent(51, "\r\n\r\n                    <div style=\"height:8px;\"></div>\r\n\r\n                    ");
                // The footnote explains the asterisk: normally only new and changed records since
                // the last update are fetched, and this switch reloads all of them at the cost of
                // a longer run.
                __builder.AddMarkupContent(52, "<div>* standardně se načítají pouze nové a změněné záznamy od poslední aktualizace, čímž se výrazně zkracuje čas celého procesu. Chcete-li z nějakého důvodu znovu načíst všechny záznamy, aktivujte tento přepínač. Operace však může trvat delší dobu.</div>");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(53, "\r\n        ");
                __builder.OpenElement(54, "div");
                __builder.AddAttribute(55, "class", "modal-content-buttons");
                __builder.OpenElement(56, "div");
                __builder.AddAttribute(57, "class", "grid-container");
                __builder.AddAttribute(58, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");
                __builder.OpenElement(59, "div");
                __builder.OpenElement(60, "button");
                __builder.AddAttribute(61, "class", "modal-btn-ok");
                // Saves the settings; the actual data update is left to the parent after
                // ResultAction(true).
                __builder.AddAttribute(62, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OKClick));
                __builder.AddMarkupContent(63, "Aktualizovat nyní");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(64, "\r\n\r\n                <div></div>\r\n\r\n                ");
                __builder.OpenElement(65, "div");
                __builder.OpenElement(66, "button");
                __builder.AddAttribute(67, "class", "modal-btn-close");
                __builder.AddAttribute(68, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseClick));
                __builder.AddMarkupContent(69, "Zpět");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        /// <summary>
        /// True after a successful save, false from the back button.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public EventCallback<bool> ResultAction { get; set; }

        [Microsoft.AspNetCore.Components.Parameter]
        public MoneyModuleTypeEnum MoneyModuleType { get; set; }

        /// <summary>
        /// Not loaded from the worker, so it starts false each time the dialog is created.
        /// </summary>
        public bool UseUpdateReset { get; set; }

        public int NumberOfDaysBackwards { get; set; }

        private string errorPanelText = string.Empty;

        /// <summary>
        /// Day count as loaded, used by OKClick to detect an edit that makes a full reload
        /// necessary.
        /// </summary>
        private int oldNumberOfDaysBackwards;

		protected override async Task OnInitializedAsync()
        {
            pageIsInitialized = false;

            await base.OnInitializedAsync();

            DokladyUpdateSettingsWorker worker = new DokladyUpdateSettingsWorker();

            // The module type is set on the worker before Load, which reads the settings for that
            // module.
            worker.MoneyModuleType = MoneyModuleType;

            await worker.Load();

            NumberOfDaysBackwards = worker.NumberOfDaysBackwards;

            // Snapshot taken right after loading, before the user can edit the bound property.
            oldNumberOfDaysBackwards = NumberOfDaysBackwards;

            pageIsInitialized = true;

            StateHasChanged();
        }

        /// <summary>
        /// Appends a module-specific phrase to the base caption; a module type not listed leaves
        /// just "Nastavení aktualizace".
        /// </summary>
        private string GetCaption()
        {
            string retVal = "Nastavení aktualizace";

            switch (MoneyModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:
                    retVal += " faktur vystavených";
                    break;
                case MoneyModuleTypeEnum.FakturaPrijata:
                    retVal += " faktur přijatých";
                    break;
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                    retVal += " objednávek vystavených";
                    break;
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                    retVal += " objednávek přijatých";
                    break;
                case MoneyModuleTypeEnum.NabidkaVystavena:
                    retVal += " nabídek vystavených";
                    break;
                case MoneyModuleTypeEnum.NabidkaPrijata:
                    retVal += " nabídek přijatých";
                    break;
                case MoneyModuleTypeEnum.PoptavkaVystavena:
                    retVal += " poptávek vystavených";
                    break;
                case MoneyModuleTypeEnum.PoptavkaPrijata:
                    retVal += " poptávek přijatých";
                    break;
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                    retVal += " dodacích listů vystavených";
                    break;
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    retVal += " dodacích listů přijatých";
                    break;
                case MoneyModuleTypeEnum.Prodejka:
                    retVal += " prodejek";
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Lower-case module name for the day-count label; returns an empty string for module types
        /// not listed.
        /// </summary>
        private string GetModuleHumanName()
        {
            string retVal = string.Empty;

            switch (MoneyModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:
                    retVal = "faktury vystavené";
                    break;
                case MoneyModuleTypeEnum.FakturaPrijata:
                    retVal = "faktury přijaté";
                    break;
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                    retVal = "objednávky vystavené";
                    break;
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                    retVal = "objednávky přijaté";
                    break;
                case MoneyModuleTypeEnum.NabidkaVystavena:
                    retVal = "nabídky vystavené";
                    break;
                case MoneyModuleTypeEnum.NabidkaPrijata:
                    retVal = "nabídky přijaté";
                    break;
                case MoneyModuleTypeEnum.PoptavkaVystavena:
                    retVal = "poptávky vystavené";
                    break;
                case MoneyModuleTypeEnum.PoptavkaPrijata:
                    retVal = "poptávky přijaté";
                    break;
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                    retVal = "dodací listy vystavené";
                    break;
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    retVal = "dodací listy přijaté";
                    break;
                case MoneyModuleTypeEnum.Prodejka:
                    retVal = "prodejky";
                    break;
            }

            return retVal;
        }

        private async Task CloseClick()
        {
            await ResultAction.InvokeAsync(false);
        }

        private async Task OKClick()
        {
            // A fresh worker is loaded before the edited values are copied in; a failed Load shows
            // its message and saves nothing.
            DokladyUpdateSettingsWorker worker = new DokladyUpdateSettingsWorker();

            worker.MoneyModuleType = MoneyModuleType;

            if (!await worker.Load())
            {
                errorPanelText = worker.ErrorMessage;

                StateHasChanged();

                return;
            }

            // Negative input is clamped to 0 before the comparison below, so entering -5 when the
            // stored value was 0 counts as no change.
            if (NumberOfDaysBackwards < 0)
            {
                NumberOfDaysBackwards = 0;
            }

            worker.NumberOfDaysBackwards = NumberOfDaysBackwards;

            // Changing the range makes a full reload necessary. Example: loaded 30, entered 60, so
            // UseUpdateReset becomes true even if the box was unticked. If Save then fails, the
            // re-rendered checkbox shows ticked.
            if (oldNumberOfDaysBackwards != NumberOfDaysBackwards)
            {
                UseUpdateReset = true;
            }

            if (UseUpdateReset)
            {
                // DateTime.MinValue together with FirstUpdate marks the module as never updated,
                // so the next update is not limited to changes since a last update time.
                worker.LastDateTimeUpdate = DateTime.MinValue;

                worker.FirstUpdate = true;
            }

            // On failure the dialog stays open showing the worker's message, and ResultAction is
            // not invoked.
            if (!await worker.Save())
            {
                errorPanelText = worker.ErrorMessage;

                StateHasChanged();

                return;
            }

            await ResultAction.InvokeAsync(true);
        }
    }
}
