/*
 * Shows a modal card for viewing, adding or editing one shopping cart item. It has two tabs, one
 * for description and price fields and one for controlling and detail fields, and it reports its
 * outcome to the parent through ResultAction as "0" (closed), "1" (saved or deleted) or "2" (stock
 * detail requested). OnInitializedAsync runs LoadFormValues, which copies the item's numbers into
 * private working fields and, for a new item, applies the cart's discount and price level; nothing
 * renders until that succeeds. Numeric inputs bind to string wrapper properties whose setters
 * parse the text and, for price and discount, call Calculate so that price, discount percent and
 * discount base stay consistent. Picker dialogs open when a flag is set and close from their
 * result callbacks, and OKClick validates the working fields, writes them back into CurrentItem
 * and saves through ShoppingCartWorker.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Markup is built by hand in BuildRenderTree rather than from a Razor template. Each Build*
    /// helper numbers its frames from 0, and its caller wraps it in OpenRegion/CloseRegion so those
    /// numbers do not clash with the caller's own sequence.
    /// </summary>
    public class ShoppingCartItemCard : BaseAppPage
    {
        /// <summary>
        /// Edited in place: description, note, controlling values and the chosen price level are
        /// written straight into it as the user changes them. The numeric values go through private
        /// working fields and are written back only in OKClick.
        /// </summary>
        [Parameter]
        public ShoppingCartItem CurrentItem { get; set; }

        /// <summary>
        /// When true, LoadFormValues applies the cart's starting discount and price level, the
        /// button row omits Smazat, and the flag is passed on to AddNewOrUpdateItem.
        /// </summary>
        [Parameter]
        public bool AddNew { get; set; }

        /// <summary>
        /// When true, numeric and text inputs are rendered readonly, every picker click returns
        /// early, only the Zpět button is shown, and LoadFormValues skips loading the worker.
        /// </summary>
        [Parameter]
        public bool ReadOnlyMode { get; set; }

        /// <summary>
        /// May arrive null. In that case LoadFormValues skips price-level matching, and
        /// CenovaHladinaSelectClick downloads the list on first use and stores it here, so later
        /// clicks reuse it.
        /// </summary>
        [Parameter]
        public List<CenovaHladinaList> CenoveHladiny { get; set; }

        /// <summary>
        /// Receives "0" from Zpět, "1" after a successful save or delete, and "2" from the
        /// stock-detail button.
        /// </summary>
        [Parameter]
        public EventCallback<string> ResultAction { get; set; }

        /// <summary>
        /// Adds the stock-detail button to the Podrobnosti tab.
        /// </summary>
        [Parameter]
        public bool ShowDetailZasoba { get; set; }

        /// <summary>
        /// Used only by ElementFocus to call the selectAll script function with the focused input's
        /// id.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Chooses which tab body BuildMainPanel renders; the card opens on Popis.
        /// </summary>
        private enum ShoppingCartItemCardTabType
        {
            Popis,
            Podrobnosti
        }

        /// <summary>
        /// Empty grid cell spanning all three TriSloupce columns, used as an 8px vertical gap
        /// between field rows.
        /// </summary>
        private const string RadekMezera = "<div style=\"grid-column: 1 / span 3;height: 8px;\"></div>";
        /// <summary>
        /// Two content columns with an 8px spacer column between them, so elements placed at
        /// grid-column 3 land in the right-hand column.
        /// </summary>
        private const string TriSloupce = "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;";
        /// <summary>
        /// Five-column variant used only by the edit-mode button row, which puts OK, Smazat and
        /// Zpět in columns 1, 3 and 5 with empty cells between.
        /// </summary>
        private const string PetSloupcu = "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto 8px auto; grid-template-rows: auto;";

        /// <summary>
        /// BuildRenderTree emits nothing while this is false. It becomes true only after
        /// LoadFormValues succeeds.
        /// </summary>
        private bool pageIsInitialized = false;

        /// <summary>
        /// Created anew by LoadFormValues and loaded there only outside ReadOnlyMode. OKClick saves
        /// the item through it and DeleteClick removes the item through it.
        /// </summary>
        private ShoppingCartWorker shoppingCartWorker;

        /// <summary>
        /// Opens SelectControllingValue.
        /// </summary>
        private bool showSelectControllingValue = false;
        /// <summary>
        /// Records whether the open dialog is for Stredisko, Zakazka or Cinnost, so
        /// SelectControllingValueAction knows which property receives the result.
        /// </summary>
        private ControllingValueType currentControllingValueType;

        /// <summary>
        /// Each dialog flag renders its dialog at z-index 300, above this card's modal at 200, and
        /// is cleared by that dialog's result callback.
        /// </summary>
        private bool showSelectCenovaHladina = false;

        private bool showSelectSleva = false;

        private ShoppingCartItemCardTabType currentTab = ShoppingCartItemCardTabType.Popis;

        /// <summary>
        /// Working copies of the item's numbers, changed by the inputs and written back to
        /// CurrentItem only after OKClick validates them. The relation GetSkutecnaSleva relies on
        /// is that cenaMJ is the price after discount, sleva is the discount percent, and
        /// zakladSlevy is the price before discount that the percent applies to.
        /// </summary>
        private decimal cenaMJ = 0;
        private decimal sleva = 0;
        private decimal sazbaDPH = 0;
        private decimal pocetMJ = 0;
        private decimal zakladSlevy = 0;
        /// <summary>
        /// Holds the Typ ceny option values: 0 for bez DPH, 4 for s DPH and 3 for jen základ. Price
        /// levels set it to 4 or 0 depending on CenaVcetneDPH.
        /// </summary>
        private int typCeny = 0;
        /// <summary>
        /// Non-zero only when a new item started with a cart discount but a zero price. OKClick
        /// then reapplies it to the final price, and choosing a discount through the dialog clears
        /// it.
        /// </summary>
        private decimal specialSleva = 0;

        /// <summary>
        /// String face of cenaMJ for the price input, shown in N2 format: two decimals with the
        /// current culture's group separators.
        /// </summary>
        private string cenaMJForBind
        {
            get
            {
                // numericke holeni
                return cenaMJ.ToString("N2");
            }
            set
            {
                // Text that fails CheckAndConvertDecimalValue leaves cenaMJ unchanged, yet
                // Calculate(true) still runs afterwards.
                decimal x = 0;
                string chyba = string.Empty;

                if (BaseApplication.CheckAndConvertDecimalValue(string.Empty, value, out x, out chyba, false, false, 0))
                {
                    cenaMJ = x;
                }

                // The price was the field that changed. With no discount the base follows the new
                // price; otherwise the discount percent is recomputed against the unchanged base.
                Calculate(true);

                StateHasChanged();
            }
        }

        private string slevaForBind
        {
            get
            {
                // numericke holeni
                return sleva.ToString("N2");
            }
            // Also called from SelectSlevaAction with the dialog's text, which is how the readonly
            // discount field actually changes.
            set
            {
                decimal x = 0;
                string chyba = string.Empty;
                if (BaseApplication.CheckAndConvertDecimalValue(string.Empty, value, out x, out chyba, false, false, 0))
                {
                    sleva = x;
                }

                // The discount was the field that changed, so the base stays fixed and cenaMJ is
                // rederived from zakladSlevy and the new percent. This runs even when parsing
                // failed and sleva kept its old value.
                Calculate(false);

                StateHasChanged();
            }
        }

        private string sazbaDPHForBind
        {
            get
            {
                // numericke holeni
                return Convert.ToString(BaseApplication.TrimNonPlacesDecimal(sazbaDPH));
            }
            // Only stores the parsed rate; price and discount are not recalculated. OKClick later
            // rounds the rate to a whole percent and checks its range.
            set
            {
                decimal x = 0;
                string chyba = string.Empty;
                if (BaseApplication.CheckAndConvertDecimalValue(string.Empty, value, out x, out chyba, false, false, 0))
                {
                    sazbaDPH = x;
                }
            }
        }

        /// <summary>
        /// Displays the quantity with exactly CurrentItem.PocetDesMist decimals. For example,
        /// PocetDesMist 3 builds the format N3, so 2.5 shows as 2.500. The display rounds, but
        /// pocetMJ keeps whatever was typed, and OKClick rejects excess decimals.
        /// </summary>
        private string pocetMJForBind
        {
            get
            {
                // numericke holeni
                string formatter = string.Format("N{0}", CurrentItem.PocetDesMist);

                return pocetMJ.ToString(formatter);
            }
            // Stores the parsed quantity without any recalculation; an unparsable entry leaves the
            // previous quantity in place.
            set
            {
                decimal x = 0;
                string chyba = string.Empty;
                if (BaseApplication.CheckAndConvertDecimalValue(string.Empty, value, out x, out chyba, false, false, 0))
                {
                    pocetMJ = x;
                }
            }
        }

        /// <summary>
        /// Abbreviation of the chosen price level. An empty value is displayed as Základní but
        /// stored as empty.
        /// </summary>
        private string hladinaZkratka = string.Empty;
        private string hladinaZkratkaForBind
        {
            get
            {
                if (string.IsNullOrEmpty(hladinaZkratka))
                {
                    return "Základní";
                }

                return hladinaZkratka;
            }
            set
            {
                hladinaZkratka = value;
            }
        }

        /// <summary>
        /// The outer modal uses z-index 200, so dialogs rendered inside it at 300 appear above it.
        /// Caption, body and button panels each get their own region because each helper restarts
        /// its sequence numbers at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!pageIsInitialized)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal");
            builder.AddAttribute(2, "style", "z-index: 200;");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "modal-content");

            builder.OpenRegion(5);
            BuildCaptionPanel(builder);
            builder.CloseRegion();

            builder.OpenRegion(6);
            BuildMainPanel(builder);
            builder.CloseRegion();

            builder.OpenRegion(7);
            BuildButtonsPanel(builder);
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Arguments go out as raw markup through AddMarkupContent, so they must already be valid
        /// HTML text; every caller here passes literals. alignRight only adds an inline right
        /// alignment to the wrapper.
        /// </summary>
        private static string ControlCaption(string forId, string text, bool alignRight = false)
        {
            string style = alignRight ? " style=\"text-align: right;\"" : string.Empty;

            return "<div" + style + " class=\"control-caption\"><label for=\"" + forId + "\">" + text + "</label></div>";
        }

        /// <summary>
        /// Header holding the title and the two tab headers side by side; currentTab decides which
        /// header is drawn as active.
        /// </summary>
        private void BuildCaptionPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-content-caption");
            builder.AddMarkupContent(2, "Položka košíku<div style=\"height: 8px;\"></div>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "grid-container");
            builder.AddAttribute(5, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto auto; grid-template-rows: auto;");

            builder.OpenRegion(6);
            BuildTab(builder, "Popis a cena", currentTab == ShoppingCartItemCardTabType.Popis, PopisTabClick);
            builder.CloseRegion();

            builder.OpenRegion(7);
            BuildTab(builder, "Podrobnosti", currentTab == ShoppingCartItemCardTabType.Podrobnosti, PodrobnostiTabClick);
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The active tab gets white text on the lighter background. The onClick action only
        /// switches currentTab and re-renders, so switching tabs keeps all working fields.
        /// </summary>
        private void BuildTab(RenderTreeBuilder builder, string text, bool isActive, Action onClick)
        {
            string textColor = isActive ? "white" : "#a3a3a3";
            string backgroundColor = isActive ? "#666666" : "#404040";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(2, "style", "cursor:pointer; background-color: " + backgroundColor + "; padding: 5px; border-radius: 5px 5px 0px 0px; color: " + textColor + ";");
            builder.AddContent(3, text);
            builder.CloseElement();
        }

        /// <summary>
        /// Renders, in order: the local error panel, the shared progress overlay, the shared error
        /// dialog, any picker dialog whose flag is set, and then the current tab body. The overlays
        /// read BaseApplication state, so changes made elsewhere to DownloadDataIsProgress or
        /// ErrorMessageText show up here on the next render.
        /// </summary>
        private void BuildMainPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-content-mainpanel");
            builder.AddAttribute(2, "style", "height: 460px;");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "modal-text");

            if (!string.IsNullOrEmpty(errorPanelText))
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "grid-container");
                builder.AddAttribute(7, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "card-info-panel");
                builder.AddAttribute(10, "style", "background-color: darkred;");
                builder.AddContent(11, errorPanelText);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Switched on by LoadCenoveHladiny for the duration of the price-level download.
            if (BaseApplication.DownloadDataIsProgress)
            {
                builder.OpenComponent<ProgressWait>(12);
                builder.AddComponentParameter(13, "LoadingWaitText", "");
                builder.AddComponentParameter(14, "AllowCancel", false);
                builder.CloseComponent();
            }

            // Closing the dialog calls ErrorMessageClose, which clears the shared text. The
            // callback is bound to this component, so it re-renders and the dialog disappears.
            if (!string.IsNullOrEmpty(BaseApplication.ErrorMessageText))
            {
                builder.OpenComponent<ModalMsg>(16);
                builder.AddComponentParameter(17, "ModalMsgCaption", "Chyba");
                builder.AddComponentParameter(18, "IsErrorMessage", true);
                builder.AddComponentParameter(19, "ModalMsgClose", EventCallback.Factory.Create<int>(this, ErrorMessageClose));
                builder.AddAttribute(20, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.OpenElement(21, "p");
                    childBuilder.AddContent(22, BaseApplication.ErrorMessageText);
                    childBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }

            // currentControllingValueType was set by whichever of the three controlling clicks
            // opened the dialog.
            if (showSelectControllingValue)
            {
                builder.OpenComponent<SelectControllingValue>(23);
                builder.AddComponentParameter(24, "ValueType", currentControllingValueType);
                builder.AddComponentParameter(25, "ResultAction", EventCallback.Factory.Create<string>(this, SelectControllingValueAction));
                builder.AddComponentParameter(26, "ZindexValue", "300");
                builder.CloseComponent();
            }

            if (showSelectCenovaHladina)
            {
                builder.OpenComponent<SelectCenovaHladina>(28);
                builder.AddComponentParameter(29, "CenoveHladiny", CenoveHladiny);
                builder.AddComponentParameter(30, "ResultAction", EventCallback.Factory.Create<string>(this, SelectCenovaHladinaAction));
                builder.AddComponentParameter(31, "ZindexValue", "300");
                builder.CloseComponent();
            }

            // The window returns the typed text, or null when cancelled. SelectSlevaAction routes
            // the text through slevaForBind so it is parsed and the price is recalculated.
            if (showSelectSleva)
            {
                builder.OpenComponent<InputTextWindow>(33);
                builder.AddComponentParameter(34, "Caption", "Zadejte slevu v %");
                builder.AddComponentParameter(35, "UseDecimalValue", true);
                builder.AddComponentParameter(36, "InputTextAction", EventCallback.Factory.Create<string>(this, SelectSlevaAction));
                builder.AddComponentParameter(37, "ZindexValue", "300");
                builder.CloseComponent();
            }

            if (currentTab == ShoppingCartItemCardTabType.Popis)
            {
                builder.OpenRegion(39);
                BuildPopisTab(builder);
                builder.CloseRegion();
            }
            else
            {
                builder.OpenRegion(40);
                BuildPodrobnostiTab(builder);
                builder.CloseRegion();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The left column holds katalog, price, price type and quantity. The right column
        /// (grid-column 3) holds price level, discount, VAT rate and unit. Description and spacer
        /// rows span the full width.
        /// </summary>
        private void BuildPopisTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "grid-container");
            builder.AddAttribute(2, "style", TriSloupce);
            builder.AddMarkupContent(3, RadekMezera);

            // popis
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "style", "grid-column: 1 / span 3;");
            builder.AddMarkupContent(6, ControlCaption("popis", "Popis položky"));
            builder.OpenElement(7, "div");
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "type", "text");
            builder.AddAttribute(10, "maxlength", "50");
            builder.AddAttribute(11, "autocomplete", "off");
            builder.AddAttribute(12, "id", "popis");
            builder.AddAttribute(13, "readonly", ReadOnlyMode);
            builder.AddAttribute(14, "value", BindConverter.FormatValue(CurrentItem.Popis));
            // Written straight into CurrentItem on change rather than through a working field, so
            // OKClick has nothing further to copy for it.
            builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => CurrentItem.Popis = value, CurrentItem.Popis));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(16, RadekMezera);

            // katalog
            builder.OpenElement(17, "div");
            builder.AddMarkupContent(18, ControlCaption("katalog", "Katalog"));
            builder.OpenElement(19, "div");
            builder.OpenRegion(20);
            // Display-only: BuildReadOnlyInput always renders readonly, whatever ReadOnlyMode
            // says.
            BuildReadOnlyInput(builder, "katalog", "60", CurrentItem.Katalog, value => CurrentItem.Katalog = value);
            builder.CloseRegion();
            builder.CloseElement();
            builder.CloseElement();

            // cenova hladina
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "style", "grid-column: 3 / span 1;");
            builder.AddMarkupContent(23, ControlCaption("cenovahladina", "Cenová hladina"));
            builder.OpenRegion(24);
            // A readonly input acting as a picker. Clicking it opens SelectCenovaHladina, and the
            // displayed value comes from hladinaZkratkaForBind, which shows Základní when no level
            // is set.
            BuildSelectBoxInput(builder, "cenovahladina", false, EventCallback.Factory.Create<MouseEventArgs>(this, CenovaHladinaSelectClick), hladinaZkratkaForBind, value => hladinaZkratkaForBind = value);
            builder.CloseRegion();
            builder.CloseElement();

            builder.AddMarkupContent(25, RadekMezera);

            // cena za mj
            builder.OpenElement(26, "div");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "style", "text-align: right;");
            builder.AddAttribute(29, "class", "control-caption");
            builder.OpenElement(30, "label");
            builder.AddAttribute(31, "for", "cenamj");
            builder.AddContent(32, "Cena za mj v ");
            // The currency symbol comes from the shared login info, so the caption names the
            // domestic currency.
            builder.AddContent(33, BaseApplication.LoginInfo.SymbolDomaciMeny);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(34, "div");
            builder.OpenRegion(35);
            // Edits go through cenaMJForBind, whose setter recomputes the discount or the base.
            BuildNumericInput(builder, "cenamj", cenaMJForBind, value => cenaMJForBind = value);
            builder.CloseRegion();
            builder.CloseElement();
            builder.CloseElement();

            // sleva
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "style", "grid-column: 3 / span 1;");
            builder.AddMarkupContent(38, ControlCaption("sleva", "Sleva v %", true));
            builder.OpenRegion(39);
            // Right-aligned and readonly. Clicking opens the percent dialog instead of allowing
            // typing in place.
            BuildSelectBoxInput(builder, "sleva", true, EventCallback.Factory.Create<MouseEventArgs>(this, SlevaSelectClick), slevaForBind, value => slevaForBind = value);
            builder.CloseRegion();
            builder.CloseElement();

            builder.AddMarkupContent(40, RadekMezera);

            // typ ceny
            builder.OpenElement(41, "div");
            builder.AddMarkupContent(42, ControlCaption("cenamj", "Typ ceny"));
            builder.OpenElement(43, "div");
            builder.OpenElement(44, "select");
            builder.AddAttribute(45, "id", "typceny");
            builder.AddAttribute(46, "value", BindConverter.FormatValue(typCeny));
            // The binder converts the chosen option's value text to int and stores it in typCeny.
            // Only 0, 4 and 3 are offered.
            builder.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => typCeny = value, typCeny));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(48, "option");
            builder.AddAttribute(49, "value", "0");
            builder.AddContent(50, "bez DPH");
            builder.CloseElement();
            builder.OpenElement(51, "option");
            builder.AddAttribute(52, "value", "4");
            builder.AddContent(53, "s DPH");
            builder.CloseElement();
            builder.OpenElement(54, "option");
            builder.AddAttribute(55, "value", "3");
            builder.AddContent(56, "jen základ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // sazba DPH
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "style", "grid-column: 3 / span 1; text-align: right;");
            builder.AddMarkupContent(59, ControlCaption("sazbadph", "Sazba DPH %"));
            builder.OpenRegion(60);
            // The rate is stored as typed and only rounded and range-checked in OKClick.
            BuildNumericInput(builder, "sazbadph", sazbaDPHForBind, value => sazbaDPHForBind = value);
            builder.CloseRegion();
            builder.CloseElement();

            builder.AddMarkupContent(61, RadekMezera);

            // pocet mj
            builder.OpenElement(62, "div");
            builder.AddMarkupContent(63, ControlCaption("pocetmj", "Počet", true));
            builder.OpenElement(64, "div");
            builder.OpenRegion(65);
            // Focus selects the whole value through ElementFocus, so typing replaces the old
            // quantity.
            BuildNumericInput(builder, "pocetmj", pocetMJForBind, value => pocetMJForBind = value);
            builder.CloseRegion();
            builder.CloseElement();
            builder.CloseElement();

            // mj
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "style", "grid-column: 3 / span 1;");
            builder.AddMarkupContent(68, ControlCaption("textmj", "mj"));
            builder.OpenElement(69, "div");
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "style", "grid-column: 3 / span 1;max-width: 60px;");
            builder.OpenRegion(72);
            // The unit text comes from the stock card and cannot be edited here.
            BuildReadOnlyInput(builder, "textmj", "10", CurrentItem.TextMJ, value => CurrentItem.TextMJ = value);
            builder.CloseRegion();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Stredisko, Zakazka and Cinnost are readonly inputs that open SelectControllingValue.
        /// Barcode, abbreviation and PLU are display-only. The editable note and the optional
        /// stock-detail button follow.
        /// </summary>
        private void BuildPodrobnostiTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "grid-container");
            builder.AddAttribute(2, "style", TriSloupce);
            builder.AddMarkupContent(3, RadekMezera);

            // stredisko
            builder.OpenElement(4, "div");
            builder.AddMarkupContent(5, ControlCaption("stredisko", "Středisko"));
            builder.OpenRegion(6);
            // The chosen value is written into CurrentItem.Stredisko by
            // SelectControllingValueAction, not by typing.
            BuildSelectBoxInput(builder, "stredisko", false, EventCallback.Factory.Create<MouseEventArgs>(this, StrediskoSelectClick), CurrentItem.Stredisko, value => CurrentItem.Stredisko = value);
            builder.CloseRegion();
            builder.CloseElement();

            // zakazka
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "style", "grid-column: 3 / span 1;");
            builder.AddMarkupContent(9, ControlCaption("zakazka", "Zakázka"));
            builder.OpenRegion(10);
            BuildSelectBoxInput(builder, "zakazka", false, EventCallback.Factory.Create<MouseEventArgs>(this, ZakazkaSelectClick), CurrentItem.Zakazka, value => CurrentItem.Zakazka = value);
            builder.CloseRegion();
            builder.CloseElement();

            builder.AddMarkupContent(11, RadekMezera);

            // cinnost
            builder.OpenElement(12, "div");
            builder.AddMarkupContent(13, ControlCaption("cinnost", "Činnost"));
            builder.OpenRegion(14);
            BuildSelectBoxInput(builder, "cinnost", false, EventCallback.Factory.Create<MouseEventArgs>(this, CinnostSelectClick), CurrentItem.Cinnost, value => CurrentItem.Cinnost = value);
            builder.CloseRegion();
            builder.CloseElement();

            // carovy kod
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "style", "grid-column: 3 / span 1;");
            builder.AddMarkupContent(17, ControlCaption("carovykod", "Čárový kód"));
            builder.OpenRegion(18);
            BuildReadOnlyInput(builder, "carovykod", "60", CurrentItem.CarovyKod, value => CurrentItem.CarovyKod = value);
            builder.CloseRegion();
            builder.CloseElement();

            builder.AddMarkupContent(19, RadekMezera);

            // zkratka
            builder.OpenElement(20, "div");
            builder.AddMarkupContent(21, ControlCaption("zkratka", "Zkratka"));
            builder.OpenRegion(22);
            BuildReadOnlyInput(builder, "zkratka", "20", CurrentItem.Zkratka, value => CurrentItem.Zkratka = value);
            builder.CloseRegion();
            builder.CloseElement();

            // PLU
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "style", "grid-column: 3 / span 1;");
            builder.AddMarkupContent(25, ControlCaption("plu", "PLU"));
            builder.OpenRegion(26);
            BuildReadOnlyInput(builder, "plu", "6", CurrentItem.PLU, value => CurrentItem.PLU = value);
            builder.CloseRegion();
            builder.CloseElement();

            builder.AddMarkupContent(27, RadekMezera);

            // poznamka
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "style", "grid-column: 1 / span 3;");
            builder.AddMarkupContent(30, ControlCaption("poznamka", "Poznámka"));
            builder.OpenElement(31, "textarea");
            builder.AddAttribute(32, "type", "text");
            builder.AddAttribute(33, "rows", "4");
            builder.AddAttribute(34, "autocomplete", "off");
            builder.AddAttribute(35, "id", "poznamka");
            builder.AddAttribute(36, "readonly", ReadOnlyMode);
            builder.AddAttribute(37, "value", BindConverter.FormatValue(CurrentItem.Poznamka));
            // The note goes straight into CurrentItem, like the description on the other tab.
            builder.AddAttribute(38, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => CurrentItem.Poznamka = value, CurrentItem.Poznamka));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            if (ShowDetailZasoba)
            {
                builder.OpenElement(39, "div");
                // Spans columns 2 and 3 so the button sits under the right-hand column.
                builder.AddAttribute(40, "style", "grid-column: 2 / span 2;");
                builder.OpenElement(41, "div");
                builder.OpenElement(42, "button");
                builder.AddAttribute(43, "class", "modal-btn-close");
                builder.AddAttribute(44, "style", "margin-right: 0px;");
                builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDetailZasobaClick));
                builder.AddContent(46, "Zobrazit detail zásoby");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Always readonly and grey regardless of ReadOnlyMode. maxLength is passed through as
        /// attribute text.
        /// </summary>
        private void BuildReadOnlyInput(RenderTreeBuilder builder, string id, string maxLength, string value, Action<string> setValue)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "style", "color: gray;");
            builder.AddAttribute(2, "type", "text");
            builder.AddAttribute(3, "maxlength", maxLength);
            builder.AddAttribute(4, "autocomplete", "off");
            builder.AddAttribute(5, "id", id);
            builder.AddAttribute(6, "readonly");
            builder.AddAttribute(7, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }

        /// <summary>
        /// A readonly text input styled as a dropdown. The click callback opens a dialog, and the
        /// value changes only when that dialog's result is written back. The style attribute exists
        /// only for alignRight, so sequence 1 is absent otherwise.
        /// </summary>
        private void BuildSelectBoxInput(RenderTreeBuilder builder, string id, bool alignRight, EventCallback<MouseEventArgs> onClick, string value, Action<string> setValue)
        {
            builder.OpenElement(0, "input");
            if (alignRight)
            {
                builder.AddAttribute(1, "style", "text-align: right;");
            }
            builder.AddAttribute(2, "class", "select-box-input");
            builder.AddAttribute(3, "onclick", onClick);
            builder.AddAttribute(4, "type", "text");
            builder.AddAttribute(5, "readonly");
            builder.AddAttribute(6, "id", id);
            builder.AddAttribute(7, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }

        /// <summary>
        /// A plain text input with a numeric keyboard hint. Parsing happens in the caller's setter,
        /// not here, and the readonly state follows ReadOnlyMode.
        /// </summary>
        private void BuildNumericInput(RenderTreeBuilder builder, string id, string value, Action<string> setValue)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "style", "text-align: right;");
            builder.AddAttribute(2, "type", "text");
            builder.AddAttribute(3, "inputmode", "numeric");
            builder.AddAttribute(4, "autocomplete", "off");
            builder.AddAttribute(5, "id", id);
            builder.AddAttribute(6, "readonly", ReadOnlyMode);
            // The lambda captures id, so each numeric input asks the script to select its own text
            // on focus.
            builder.AddAttribute(7, "onfocusin", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, e => ElementFocus(e, id)));
            builder.AddAttribute(8, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps the button in a div so it occupies a single cell of the caller's grid.
        /// </summary>
        private void BuildButton(RenderTreeBuilder builder, string cssClass, string text, Func<Task> onClick)
        {
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "button");
            builder.AddAttribute(2, "class", cssClass);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddContent(4, text);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Three layouts: read-only shows only Zpět, a new item gets OK and Zpět, and an existing
        /// item gets OK, Smazat and Zpět in the five-column grid.
        /// </summary>
        private void BuildButtonsPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-content-buttons");

            if (ReadOnlyMode)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "grid-container");
                builder.AddAttribute(4, "style", TriSloupce);
                // The two empty cells push Zpět into the third column.
                builder.AddMarkupContent(5, "<div></div><div></div>");
                builder.OpenRegion(6);
                BuildButton(builder, "modal-btn-close", "Zpět", CloseClick);
                builder.CloseRegion();
                builder.CloseElement();
            }
            else if (AddNew)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "grid-container");
                builder.AddAttribute(9, "style", TriSloupce);
                builder.OpenRegion(10);
                BuildButton(builder, "modal-btn-ok", "OK", OKClick);
                builder.CloseRegion();
                builder.AddMarkupContent(11, "<div></div>");
                builder.OpenRegion(12);
                BuildButton(builder, "modal-btn-close", "Zpět", CloseClick);
                builder.CloseRegion();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "grid-container");
                builder.AddAttribute(15, "style", PetSloupcu);
                builder.OpenRegion(16);
                BuildButton(builder, "modal-btn-ok", "OK", OKClick);
                builder.CloseRegion();
                builder.AddMarkupContent(17, "<div></div>");
                builder.OpenRegion(18);
                BuildButton(builder, "modal-btn-delete", "Smazat", DeleteClick);
                builder.CloseRegion();
                builder.AddMarkupContent(19, "<div></div>");
                builder.OpenRegion(20);
                BuildButton(builder, "modal-btn-close", "Zpět", CloseClick);
                builder.CloseRegion();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Base initialization runs before LoadFormValues. If loading fails, pageIsInitialized
        /// stays false and the card renders nothing; otherwise the explicit StateHasChanged shows
        /// the filled form.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            pageIsInitialized = false;

            await base.OnInitializedAsync();

            if (!await LoadFormValues())
            {
                return;
            }

            pageIsInitialized = true;

            StateHasChanged();
        }

        // onfocusin - Ano
        private async Task ElementFocus(Microsoft.AspNetCore.Components.Web.FocusEventArgs e, string elementID)
        {
            // select all text
            await JSRuntime.InvokeVoidAsync("selectAll", elementID);
        }

        /// <summary>
        /// Returns false only when the cart cannot be loaded, after handing the worker's message to
        /// ShowErrorMessage.
        /// </summary>
        private async Task<bool> LoadFormValues()
        {
            bool Result = false;

            shoppingCartWorker = new ShoppingCartWorker();

            // The cart is loaded only when editing is possible. Saving, deleting and the new-item
            // defaults below all go through shoppingCartWorker.
            if (!ReadOnlyMode)
            {
                if (!await shoppingCartWorker.Load(0, false))
                {
                    ShowErrorMessage(shoppingCartWorker.ErrorMessage);
                    return Result;
                }
            }

            // For an existing item these stored values are what the card starts with, and nothing
            // below changes them.
            sleva = CurrentItem.Sleva;
            sazbaDPH = CurrentItem.SazbaDPH;
            pocetMJ = CurrentItem.PocetMJ;
            cenaMJ = CurrentItem.CenaMJ;
            typCeny = CurrentItem.TypCeny;
            zakladSlevy = CurrentItem.ZakladSlevy;
            hladinaZkratka = CurrentItem.HladinaZkratka;

            // For a new item, the item's catalogue price becomes the discount base and the cart's
            // address discount becomes the starting percent.
            if (AddNew)
            {
                zakladSlevy = CurrentItem.CenaMJ;

                // nastav uvodni slevu
                sleva = shoppingCartWorker.CurrentShoppingCart.AdresaSleva;

                if (CenoveHladiny != null)
                {
                    // nastaveni z uctu
                    string[] cenyHladinaList = shoppingCartWorker.CurrentShoppingCart.AdresaCeny.Split(';');

                    // nastaveni podle hladin
                    for (int i = 0; i < cenyHladinaList.Length; i++)
                    {
                        string adresaHladina = cenyHladinaList[i];

                        if (!string.IsNullOrEmpty(adresaHladina))
                        {
                            CenovaHladinaList foundHladina = CenoveHladiny.Find(x => x.Zkratka == adresaHladina);

                            // nastaveni podle hladina z uctu
                            if (foundHladina != null)
                            {
                                // Levels are tried in the cart's order. The first one found in
                                // CenoveHladiny with no currency (Mena empty) sets price, base,
                                // level and price type, and the loop stops; levels with a currency
                                // are passed over.
                                if (string.IsNullOrEmpty(foundHladina.Mena))
                                {

                                    cenaMJ = foundHladina.CenaVcetneDPH ? foundHladina.CenaSDPH : foundHladina.CenaBDPH;
                                    zakladSlevy = cenaMJ;
                                    CurrentItem.HladinaZkratka = adresaHladina;
                                    hladinaZkratkaForBind = CurrentItem.HladinaZkratka;
                                    // Matches the Typ ceny options: 4 for a price including VAT, 0
                                    // for a price without it.
                                    typCeny = foundHladina.CenaVcetneDPH ? 4 : 0;
                                    break;
                                }
                            }
                        }
                    }
                }

                // pokud je zadana sleva, ale netestuje se hladina
                if (sleva != 0)
                {
                    // Applies the starting discount to whichever base was chosen above, the level
                    // price or the catalogue price.
                    cenaMJ = BaseApplication.CalculateCenaFromSleva(zakladSlevy, sleva, 4);
                }

                // If the result is a zero price with a discount set, the percent is kept in
                // specialSleva so OKClick can reapply it to the final price.
                if (cenaMJ == 0 && sleva != 0)
                {
                    // zapamatuj spec. slevu
                    specialSleva = sleva;
                }
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// ZdrojZmenyProdCena is true when the price changed and false when the discount changed.
        /// Price path example: base 200 and discount 10, the user types 150, and GetSkutecnaSleva
        /// gives 25. With discount 0, the typed price simply becomes the new base.
        /// </summary>
        private void Calculate(bool ZdrojZmenyProdCena)
        {
            if (ZdrojZmenyProdCena)
            {
                if (sleva == 0)
                {
                    zakladSlevy = cenaMJ;
                }
                else
                {
                    // spoctu kolik bude sleva 
                    sleva = GetSkutecnaSleva();
                }
            }
            else
            {
                // prepocet ceny
                cenaMJ = BaseApplication.CalculateCenaFromSleva(zakladSlevy, sleva, 4);
            }
        }

        /// <summary>
        /// Gives the discount percent implied by base and price, rounded to two places. A zero base
        /// returns 0 before dividing. Example: base 3 and price 2 give 100*1/3 = 33.333…, rounded
        /// to 33.33. A price above the base gives a negative percent.
        /// </summary>
        private decimal GetSkutecnaSleva()
        {
            decimal Result = 0;

            if (zakladSlevy == 0)
            {
                return Result;
            }

            // This local is the discount amount, not the percent, and it hides the field of the
            // same name.
            decimal sleva = zakladSlevy - cenaMJ;

            Result = Math.Round(100 * sleva / zakladSlevy, 2, MidpointRounding.AwayFromZero);

            return Result;
        }

        /// <summary>
        /// The parent decides what to show for "2"; this card stays open.
        /// </summary>
        private async Task ShowDetailZasobaClick()
        {
            await ResultAction.InvokeAsync("2");
        }

        /// <summary>
        /// Closes without saving the numeric fields. Values written straight into CurrentItem, such
        /// as description or controlling values, are not undone here.
        /// </summary>
        private async Task CloseClick()
        {
            await ResultAction.InvokeAsync("0");
        }

        /// <summary>
        /// On failure the worker's message appears in the error panel and the card stays open; on
        /// success the parent gets "1".
        /// </summary>
        private async Task DeleteClick()
        {
            if (!await shoppingCartWorker.DeleteItem(CurrentItem))
            {
                errorPanelText = shoppingCartWorker.ErrorMessage;

                StateHasChanged();

                return;
            }

            await ResultAction.InvokeAsync("1");
        }

        /// <summary>
        /// Checks run in order: VAT rate range, quantity decimals, then positive quantity. Each
        /// check that fails shows a message in the error panel and returns without saving.
        /// </summary>
        private async Task OKClick()
        {
            // Rounds to a whole percent before the range check. For example, 20.6 becomes 21, 50.4
            // becomes 50 and passes, and 50.5 becomes 51 and is rejected.
            sazbaDPH = Math.Round(sazbaDPH, 0, MidpointRounding.AwayFromZero);

            if (sazbaDPH < 0 || sazbaDPH > 50)
            {
                errorPanelText = "Sazba DPH je mimo povolený rozsah";

                StateHasChanged();

                return;
            }

            // povol jen celé sazby DPH
            CurrentItem.SazbaDPH = sazbaDPH;

            // des. mista
            // kontrola nastavene presnosti, Money nepovoli ulozit zaznam s mensi pesnosti či jak se to jmenuje :)
            if (BaseApplication.GetDecimalDecimalPartCount(pocetMJ) > CurrentItem.PocetDesMist)
            {
                // Reached when the quantity has more decimals than the stock card allows, for
                // example 1.25 with PocetDesMist 1. The rounded VAT rate has already been stored
                // on CurrentItem by this point.
                if (CurrentItem.PocetDesMist == 0)
                {
                    errorPanelText = "Na této skladové kartě není v Money povoleno zadávat počet s des. místem. Upravte zadaný Počet mj na celé číslo.";
                }
                else
                {
                    errorPanelText = string.Format("Na této skladové kartě je v Money nastaven počet des. míst = {0}. Upravte zadaný Počet mj, aby des. část nepřesáhla tuto hodnotu.", CurrentItem.PocetDesMist);
                }

                // The quantity is reset to 1, so after re-rendering the field shows a valid value
                // and the user must press OK again.
                pocetMJ = 1.0M;

                StateHasChanged();

                return;
            }

            // musi byt vetsi nez 0
            if (pocetMJ <= 0)
            {
                errorPanelText = "Počet mj musí být větší než nula.";

                StateHasChanged();

                return;
            }

            CurrentItem.PocetMJ = pocetMJ;
            // The discount is rounded to 2 decimals, and price and base to 4. The working fields
            // are updated as well, so the card shows the stored values if saving then fails.
            sleva = Math.Round(sleva, 2, MidpointRounding.AwayFromZero);
            CurrentItem.Sleva = sleva;
            cenaMJ = Math.Round(cenaMJ, 4, MidpointRounding.AwayFromZero);
            CurrentItem.CenaMJ = cenaMJ;
            zakladSlevy = Math.Round(zakladSlevy, 4, MidpointRounding.AwayFromZero);
            CurrentItem.ZakladSlevy = zakladSlevy;
            CurrentItem.TypCeny = typCeny;

            // resi problem obchodni podminky a slevy
            if (specialSleva != 0)
            {
                // Special discount case: the rounded price becomes the base, and the remembered
                // percent is applied to it through Calculate(false), replacing the three values
                // just written to the item.
                zakladSlevy = cenaMJ;
                sleva = specialSleva;

                Calculate(false);

                CurrentItem.Sleva = sleva;
                CurrentItem.CenaMJ = cenaMJ;
                CurrentItem.ZakladSlevy = zakladSlevy;
            }

            // uloz rozpracovanou
            if (!await shoppingCartWorker.AddNewOrUpdateItem(CurrentItem, AddNew))
            {
                // Saving failed. CurrentItem already holds the new values, the worker's message is
                // shown, and the card stays open.
                errorPanelText = shoppingCartWorker.ErrorMessage;

                StateHasChanged();

                return;
            }

            // Reported only after a successful save, so the parent can close the card and refresh.
            await ResultAction.InvokeAsync("1");
        }

        /// <summary>
        /// Only switches the visible tab; no values are reloaded.
        /// </summary>
        private void PopisTabClick()
        {
            currentTab = ShoppingCartItemCardTabType.Popis;

            StateHasChanged();
        }

        private void PodrobnostiTabClick()
        {
            currentTab = ShoppingCartItemCardTabType.Podrobnosti;

            StateHasChanged();
        }

        /// <summary>
        /// Does nothing in read-only mode. Price levels are downloaded on first use when none were
        /// supplied. If that fails, the dialog stays closed, and the re-render shows whatever error
        /// LoadCenoveHladiny produced.
        /// </summary>
        private async Task CenovaHladinaSelectClick()
        {
            if (ReadOnlyMode)
            {
                return;
            }

            if (CenoveHladiny == null)
            {
                if (!await LoadCenoveHladiny())
                {
                    StateHasChanged();

                    return;
                }
            }

            showSelectCenovaHladina = true;

            StateHasChanged();
        }

        /// <summary>
        /// Opens the percent window; its result arrives in SelectSlevaAction.
        /// </summary>
        private async Task SlevaSelectClick()
        {
            if (ReadOnlyMode)
            {
                return;
            }

            showSelectSleva = true;

            StateHasChanged();
        }

        /// <summary>
        /// Turns on the shared progress overlay and re-renders before awaiting, so the overlay is
        /// visible during the download; every exit path turns it off again. Levels are fetched for
        /// the item's warehouse and stock card numbers and stored in CenoveHladiny for later
        /// clicks.
        /// </summary>
        private async Task<bool> LoadCenoveHladiny()
        {
            bool Result = false;

            BaseApplication.DownloadDataIsProgress = true;

            StateHasChanged();

            // Priprav na trenink pro volani API S3 - loginuji zde, protoze je zacitku pageinitu
            if (!await MakeReadyForS3APIConnect(false))
            {
                // The connection could not be prepared. The overlay is cleared, and false keeps
                // the picker closed.
                BaseApplication.DownloadDataIsProgress = false;

                StateHasChanged();

                return Result;
            }

            CenovaHladinaHelper helper = new CenovaHladinaHelper();

            if (!await helper.LoadCenoveHladiny(CurrentItem.CisloSkladu, CurrentItem.CisloKmKarty))
            {
                // The helper's message goes to ShowErrorMessage before the overlay is cleared and
                // the card re-renders.
                ShowErrorMessage(helper.ErrorMessage);
                BaseApplication.DownloadDataIsProgress = false;

                StateHasChanged();

                return Result;
            }

            CenoveHladiny = helper.CenoveHladiny;

            BaseApplication.DownloadDataIsProgress = false;
            StateHasChanged();

            Result = true;
            return Result;
        }

        /// <summary>
        /// The three controlling clicks differ only in the type they record before opening the
        /// shared dialog.
        /// </summary>
        private void StrediskoSelectClick()
        {
            if (ReadOnlyMode)
            {
                return;
            }

            currentControllingValueType = ControllingValueType.Strediska;
            showSelectControllingValue = true;

            StateHasChanged();
        }

        private void ZakazkaSelectClick()
        {
            if (ReadOnlyMode)
            {
                return;
            }

            currentControllingValueType = ControllingValueType.Zakazky;
            showSelectControllingValue = true;

            StateHasChanged();
        }

        private void CinnostSelectClick()
        {
            if (ReadOnlyMode)
            {
                return;
            }

            currentControllingValueType = ControllingValueType.Cinnosti;
            showSelectControllingValue = true;

            StateHasChanged();
        }

        /// <summary>
        /// A null result means the dialog was cancelled and nothing changes. Choosing a level sets
        /// the price to the level's price with or without VAT, makes that price the new base,
        /// resets the discount to 0 and sets the price type to 4 or 0 to match. An abbreviation not
        /// found in the list is still stored on the item but leaves the price unchanged.
        /// </summary>
        private async Task SelectCenovaHladinaAction(string Result)
        {
            if (Result != null)
            {
                CurrentItem.HladinaZkratka = Result;

                // bind
                hladinaZkratkaForBind = CurrentItem.HladinaZkratka;

                CenovaHladinaList foundHladina = CenoveHladiny.Find(x => x.Zkratka == CurrentItem.HladinaZkratka);

                if (foundHladina != null)
                {
                    cenaMJ = foundHladina.CenaVcetneDPH ? foundHladina.CenaSDPH : foundHladina.CenaBDPH;
                    zakladSlevy = cenaMJ;
                    sleva = 0;
                    typCeny = foundHladina.CenaVcetneDPH ? 4 : 0;
                }
            }

            showSelectCenovaHladina = false;

            StateHasChanged();
        }

        /// <summary>
        /// Assigning through slevaForBind parses the text and recalculates the price. Clearing
        /// specialSleva means a discount chosen here replaces the one remembered for OKClick.
        /// Cancel (null) leaves everything as it was.
        /// </summary>
        private async Task SelectSlevaAction(string Result)
        {
            if (Result != null)
            {
                slevaForBind = Result;
                specialSleva = 0;
            }

            showSelectSleva = false;

            StateHasChanged();
        }

        /// <summary>
        /// A null result means cancel. Otherwise the value goes to the property matching the type
        /// recorded when the dialog was opened; any other type is ignored.
        /// </summary>
        private async Task SelectControllingValueAction(string Result)
        {
            if (Result != null)
            {
                switch (currentControllingValueType)
                {
                    case ControllingValueType.Strediska:
                        CurrentItem.Stredisko = Result;
                        break;
                    case ControllingValueType.Zakazky:
                        CurrentItem.Zakazka = Result;
                        break;
                    case ControllingValueType.Cinnosti:
                        CurrentItem.Cinnost = Result;
                        break;
                    default:
                        break;
                }
            }

            showSelectControllingValue = false;

            StateHasChanged();
        }

        /// <summary>
        /// Shown in the dark red panel at the top of the body. It is set by failed checks in
        /// OKClick and by failed saves or deletes, and nothing in this class resets it to empty.
        /// </summary>
        private string errorPanelText = string.Empty;

        /// <summary>
        /// Clears the shared error text, which removes the error dialog on the re-render that
        /// follows the callback.
        /// </summary>
        private void ErrorMessageClose()
        {
            BaseApplication.ErrorMessageText = string.Empty;
        }
    }
}
