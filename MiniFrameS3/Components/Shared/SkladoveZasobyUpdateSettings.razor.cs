/*
 * Shows a modal where the user picks which warehouses (sklady) to download and whether to reload
 * all records, then saves that choice through SkladoveZasobyUpdateSettingsWorker.
 * OnInitializedAsync loads the stored selection, a string of numbers each wrapped in angle
 * brackets. It turns that string into one checkbox flag per entry of SeznamSkladu. BuildRenderTree
 * binds the checkboxes to those flags and to UseUpdateReset. OKClick rebuilds the string from the
 * flags, checks it, loads the worker again and saves it. ResultAction then reports true after a
 * successful save, or false when the user goes back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Shared
{
    public class SkladoveZasobyUpdateSettings : BaseAppPage
    {
        [Parameter]
        public EventCallback<bool> ResultAction { get; set; }

        [Parameter]
        public List<Sklad> SeznamSkladu { get; set; }

        /// <summary>
        /// Holds the selection as concatenated "&lt;Cislo&gt;" tokens, for example
        /// "&lt;1&gt;&lt;12&gt;" for warehouses 1 and 12.
        /// </summary>
        public string SkladyIDs { get; set; } = string.Empty;
        /// <summary>
        /// Has one flag per entry of SeznamSkladu, by position; it is null until OnInitializedAsync
        /// has run.
        /// </summary>
        private bool[] checkboxBoolsSklady;

        public bool UseUpdateReset { get; set; }

        /// <summary>
        /// PageIsInitialized.
        /// </summary>
        private bool pageIsInitialized;

        /// <summary>
        /// Build Render Tree.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until loading is done, because the checkbox bindings below index
            // checkboxBoolsSklady, which is still null before that.
            if (!pageIsInitialized)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "modal-content");
            builder.AddMarkupContent(4, "<div class=\"modal-content-caption\">Nastavení aktualizace skladových zásob</div>\r\n        ");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modal-content-mainpanel");
            builder.AddAttribute(7, "style", "height: 250px;");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-text");

            // The error panel appears only after OKClick has set a message, and it stays until a
            // later message replaces it.
            if (!string.IsNullOrEmpty(errorPanelText))
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "grid-container");
                builder.AddAttribute(12, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "card-info-panel");
                builder.AddAttribute(15, "style", "background-color: darkred;");
                builder.AddContent(16, errorPanelText);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(17, "<div style=\"padding: 8px 0px 8px 0px;\">Vyberte sklady, které chcete stahovat:</div>\r\n\r\n\r\n                ");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "grid-container");
            builder.AddAttribute(20, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");

            if (SeznamSkladu != null)
            {
                for (int i = 0; i < SeznamSkladu.Count; i++)
                {
                    // Each checkbox's id comes from the warehouse number, so the label's "for"
                    // attribute lets a click on the caption toggle the box.
                    string elementId = "sklad" + SeznamSkladu[i].Cislo;
                    // A copy of i is needed because the binder lambda would otherwise capture the
                    // single loop variable and see its final value when the event fires.
                    int index = i;

                    builder.OpenElement(21, "div");
                    builder.OpenElement(22, "input");
                    builder.AddAttribute(23, "type", "checkbox");
                    builder.AddAttribute(24, "id", elementId);
                    builder.AddAttribute(25, "name", elementId);
                    builder.AddAttribute(26, "checked", BindConverter.FormatValue(checkboxBoolsSklady[index], (CultureInfo)null));
                    // The binder writes the new state back into the flag at this position, and
                    // OKClick later reads that flag.
                    builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, new Action<bool>(value => checkboxBoolsSklady[index] = value), checkboxBoolsSklady[index], (CultureInfo)null));
                    // This tells the renderer that the onchange binder updates the "checked"
                    // attribute, which keeps the rendered state in line with the flag.
                    builder.SetUpdatesAttributeName("checked");
                    builder.CloseElement();
                    builder.AddMarkupContent(28, "\r\n                                    ");
                    builder.OpenElement(29, "label");
                    builder.AddAttribute(30, "style", "cursor: pointer;");
                    builder.AddAttribute(31, "for", elementId);
                    builder.AddContent(32, SeznamSkladu[i].Nazev);
                    builder.AddContent(33, " (");
                    builder.AddContent(34, SeznamSkladu[i].Cislo);
                    builder.AddContent(35, ")");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "style", "padding-top: 12px;");
            builder.OpenElement(38, "input");
            builder.AddAttribute(39, "type", "checkbox");
            builder.AddAttribute(40, "id", "useupdatereset");
            builder.AddAttribute(41, "style", "width:15px; height: 15px;");
            builder.AddAttribute(42, "checked", BindConverter.FormatValue(UseUpdateReset, (CultureInfo)null));
            // The reset checkbox is bound straight to UseUpdateReset, and OKClick may still switch
            // that value to true on its own.
            builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, new Action<bool>(value => UseUpdateReset = value), UseUpdateReset, (CultureInfo)null));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(44, "\r\n                        ");
            builder.AddMarkupContent(45, "<label for=\"useupdatereset\" style=\"cursor: pointer;\">znovu načíst všechny záznamy *</label>");
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n\r\n                    <div style=\"height:8px;\"></div>\r\n\r\n                    ");
            builder.AddMarkupContent(47, "<div>* standardně se načítají pouze nové a změněné záznamy od poslední aktualizace, čímž se výrazně zkracuje čas celého procesu. Chcete-li z nějakého důvodu znovu načíst všechny záznamy, aktivujte tento přepínač. Operace však může trvat delší dobu.</div>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(48, "\r\n        ");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "modal-content-buttons");
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "grid-container");
            builder.AddAttribute(53, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");
            builder.OpenElement(54, "div");
            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "class", "modal-btn-ok");
            // Only "Aktualizovat nyní" runs the save; "Zpět" just reports false to the parent.
            builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OKClick));
            builder.AddMarkupContent(58, "Aktualizovat nyní");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(59, "\r\n\r\n                <div></div>\r\n\r\n                ");
            builder.OpenElement(60, "div");
            builder.OpenElement(61, "button");
            builder.AddAttribute(62, "class", "modal-btn-close");
            builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseClick));
            builder.AddMarkupContent(64, "Zpět");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// On Initialized.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {
            // This keeps BuildRenderTree empty while the awaits below are pending, since renders
            // can happen before this method finishes.
            pageIsInitialized = false;

            await base.OnInitializedAsync();

            SkladoveZasobyUpdateSettingsWorker worker = new SkladoveZasobyUpdateSettingsWorker();
            await worker.Load();
            SkladyIDs = worker.SkladyIDs;
            // The loaded selection is kept so that OKClick can tell whether the user changed it.
            oldSkladyIDs = SkladyIDs;

            checkboxBoolsSklady = new bool[SeznamSkladu.Count];
            for (int i = 0; i < SeznamSkladu.Count; i++)
            {
                // The angle brackets keep numbers from matching inside each other: with "<1><12>",
                // warehouse 1 finds "<1>" and 12 finds "<12>", but warehouse 2 does not match,
                // because "<2>" is not in the string.
                checkboxBoolsSklady[i] = SkladyIDs.Contains("<" + SeznamSkladu[i].Cislo + ">");
            }

            pageIsInitialized = true;

            // A render is requested because the flag has changed and the component should now show
            // the loaded checkboxes.
            this.StateHasChanged();
        }

        /// <summary>
        /// Close Click.
        /// </summary>
        private async Task CloseClick()
        {
            await ResultAction.InvokeAsync(false);
        }

        private string errorPanelText = string.Empty;
        private string oldSkladyIDs = string.Empty;

        /// <summary>
        /// OK Click.
        /// </summary>
        private async Task OKClick()
        {
            // The string is rebuilt in the order of SeznamSkladu, so the comparison with
            // oldSkladyIDs below also sees a difference when the same warehouses were stored in
            // another order.
            SkladyIDs = string.Empty;
            for (int i = 0; i < SeznamSkladu.Count; i++)
            {
                if (checkboxBoolsSklady[i])
                {
                    SkladyIDs += "<" + SeznamSkladu[i].Cislo + ">";
                }
            }

            // An empty string means no box is ticked; the message is shown and nothing is saved.
            if (string.IsNullOrEmpty(SkladyIDs))
            {
                errorPanelText = "Aktivujte alespoň jeden sklad.";
                this.StateHasChanged();
                return;
            }

            SkladoveZasobyUpdateSettingsWorker worker = new SkladoveZasobyUpdateSettingsWorker();
            // The worker is loaded fresh before saving, so the save writes back the values it read
            // with only the fields set below changed; a failed load shows worker.ErrorMessage and
            // stops here.
            if (!await worker.Load())
            {
                errorPanelText = worker.ErrorMessage;
                this.StateHasChanged();
                return;
            }

            worker.SkladyIDs = SkladyIDs;

            // Any change to the selection forces a full reload, whatever the user chose on the
            // reset checkbox.
            if (oldSkladyIDs != SkladyIDs)
            {
                UseUpdateReset = true;
            }

            if (UseUpdateReset)
            {
                // On a reset, the last-update time is set to DateTime.MinValue and FirstUpdate is
                // set to true, so no earlier update time is kept in the saved settings.
                worker.LastDateTimeUpdate = DateTime.MinValue;
                worker.FirstUpdate = true;
            }

            // If the save fails, its ErrorMessage is shown in the panel and the dialog stays open.
            if (!await worker.Save())
            {
                errorPanelText = worker.ErrorMessage;
                this.StateHasChanged();
                return;
            }

            // True tells the parent that the settings were saved.
            await ResultAction.InvokeAsync(true);
        }
    }
}
