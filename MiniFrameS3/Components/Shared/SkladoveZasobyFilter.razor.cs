/*
 * Shows a modal filter dialog for stock items: a warehouse, a stock group within it, compact
 * display, price including VAT, quick insertion and sort order. On initialization a
 * SkladoveZasobyFilterWorker loads the stored values into this component's fields, which the
 * inputs then bind to two-way. Applying creates a fresh worker, loads it again, overwrites its six
 * values with the edited ones and saves. The outcome is reported through ResultAction as true
 * after a successful save and false for back. A help link passes HTML text to ShowAnyMessage. A
 * ModalMsg dialog renders whenever BaseApplication.AnyMessageText is non-empty, and its close
 * callback clears that text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Shared;

public class SkladoveZasobyFilter : BaseAppPage
    {
    /// <summary>
    /// Bound to the quick-insert checkbox and copied to and from the worker.
    /// </summary>
    public bool UseRychleVkladani = false;

    private bool pageIsInitialized;

    /// <summary>
    /// Warehouse number; 0 stands for the "all warehouses" option.
    /// </summary>
    private int sklad = 0;

    /// <summary>
    /// Changing the warehouse resets the group to "0", because the group list only offers groups of
    /// the selected warehouse. Setting the same value keeps the group.
    /// </summary>
    public int Sklad
        {
        get
            {
            return sklad;
            }
        set
            {
            if (sklad != value)
                {
                sklad = value;
                SkladSkladovaSkupina = "0";
                }
            }
        }

    /// <summary>
    /// Either "0" for all groups or "warehouse/group" as built from the group options, for example
    /// "3/12".
    /// </summary>
    public string SkladSkladovaSkupina = "0";

    /// <summary>
    /// The VAT-price checkbox renders only while UsporneZobrazeni is true. UseCenaSDPH keeps its
    /// value while hidden and is still saved.
    /// </summary>
    public bool UsporneZobrazeni = true;
    public bool UseCenaSDPH = true;
    /// <summary>
    /// Sort order, one of the two option values "Popis" or "Katalog".
    /// </summary>
    public string OrderField = "Popis";

    private string errorPanelText = string.Empty;

    /// <summary>
    /// Receives true after the filter was saved and false when the dialog is left with the back
    /// button.
    /// </summary>
    [Parameter]
    public EventCallback<bool> ResultAction { get; set; }

    /// <summary>
    /// When null, the warehouse select is omitted and only its caption and empty container remain.
    /// </summary>
    [Parameter]
    public List<Sklad> SeznamSkladu { get; set; }

    /// <summary>
    /// When null, the group select is omitted.
    /// </summary>
    [Parameter]
    public List<SkladovaSkupina> SeznamSkupin { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        // Unlike an empty modal shell, nothing at all renders before the stored filter values are
        // loaded.
        if (!pageIsInitialized)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "modal-content");
        builder.AddMarkupContent(4, "<div class=\"modal-content-caption\">Filtr skladových zásob</div>\r\n            ");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "modal-content-mainpanel");
        builder.AddAttribute(7, "style", "height: 450px;");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-text");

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

        // An info dialog shows whenever the shared message text is set. ModalMsgClose clears the
        // text so that the next render drops the dialog.
        if (!string.IsNullOrEmpty(BaseApplication.AnyMessageText))
            {
            builder.OpenComponent<ModalMsg>(17);
            builder.AddComponentParameter(18, "ModalMsgCaption", "Info");
            builder.AddComponentParameter(19, "IsErrorMessage", false);
            builder.AddComponentParameter(20, "ModalMsgText", BaseApplication.AnyMessageText);
            builder.AddComponentParameter(21, "ModalMsgClose", EventCallback.Factory.Create<int>(this, ModalMsgClose));
            builder.CloseComponent();
            }

        // sklady
        builder.AddMarkupContent(22, "<div style=\"padding: 8px 0px 8px 0px;\">Jen sklady *</div>\r\n                    ");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "grid-container");
        builder.AddAttribute(25, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");

        if (SeznamSkladu != null)
            {
            builder.OpenElement(26, "select");
            builder.AddAttribute(27, "id", "sklad");
            // The onchange binder converts the selected option's text value to an int with no
            // culture, and assigning it goes through the Sklad setter.
            builder.AddAttribute(28, "value", BindConverter.FormatValue(Sklad, (CultureInfo)null));
            builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => Sklad = value, Sklad, (CultureInfo)null));
            builder.SetUpdatesAttributeName("value");

            builder.OpenElement(30, "option");
            builder.AddAttribute(31, "value", "0");
            builder.AddMarkupContent(32, "-všechny sklady-");
            builder.CloseElement();

            foreach (Sklad item in SeznamSkladu)
                {
                builder.OpenElement(33, "option");
                builder.AddAttribute(34, "value", item.Cislo);
                builder.AddContent(35, item.Nazev);
                builder.AddContent(36, " (");
                builder.AddContent(37, item.Cislo);
                builder.AddContent(38, ")");
                builder.CloseElement();
                }

            builder.CloseElement();
            }

        builder.CloseElement();

        // skupiny
        builder.AddMarkupContent(39, "\r\n\r\n\r\n                    ");
        builder.AddMarkupContent(40, "<div style=\"padding: 8px 0px 8px 0px;\">Jen skupiny</div>\r\n                    ");
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "grid-container");
        builder.AddAttribute(43, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");

        if (SeznamSkupin != null)
            {
            builder.OpenElement(44, "select");
            builder.AddAttribute(45, "id", "skladskladovaskupina");
            builder.AddAttribute(46, "value", BindConverter.FormatValue(SkladSkladovaSkupina, (CultureInfo)null));
            builder.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => SkladSkladovaSkupina = value, SkladSkladovaSkupina, (CultureInfo)null));
            builder.SetUpdatesAttributeName("value");

            builder.OpenElement(48, "option");
            builder.AddAttribute(49, "value", "0");
            builder.AddMarkupContent(50, "-všechny skupiny-");
            builder.CloseElement();

            // Only groups of the currently selected warehouse are listed. With warehouse 0 that
            // means only groups whose Sklad is 0.
            foreach (SkladovaSkupina skupina in SeznamSkupin)
                {
                if (skupina.Sklad != Sklad)
                    continue;

                builder.OpenElement(51, "option");
                // The option value combines warehouse and group number, for example warehouse 3
                // and group 12 give "3/12", which matches the format stored in
                // SkladSkladovaSkupina.
                builder.AddAttribute(52, "value", skupina.Sklad.ToString() + "/" + skupina.Cislo.ToString());
                builder.AddContent(53, skupina.Nazev);
                builder.CloseElement();
                }

            builder.CloseElement();
            }

        builder.CloseElement();

        // usporne zobrazeni
        builder.AddMarkupContent(54, "\r\n\r\n                    ");
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "style", "padding-top: 12px;");
        builder.OpenElement(57, "input");
        builder.AddAttribute(58, "type", "checkbox");
        builder.AddAttribute(59, "id", "uspornezobrazeni");
        builder.AddAttribute(60, "style", "width:15px; height: 15px;");
        builder.AddAttribute(61, "checked", BindConverter.FormatValue(UsporneZobrazeni, (CultureInfo)null));
        builder.AddAttribute(62, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => UsporneZobrazeni = value, UsporneZobrazeni, (CultureInfo)null));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(63, "\r\n                        ");
        builder.AddMarkupContent(64, "<label for=\"uspornezobrazeni\" style=\"cursor: pointer;\">úsporné zobrazení</label>");
        builder.CloseElement();

        // The VAT-price checkbox is nested under compact display and disappears when that is
        // unchecked.
        if (UsporneZobrazeni)
            {
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "style", "padding-top: 12px;");
            builder.OpenElement(67, "input");
            builder.AddAttribute(68, "type", "checkbox");
            builder.AddAttribute(69, "id", "usecenasdph");
            builder.AddAttribute(70, "style", "width:15px; height: 15px;");
            builder.AddAttribute(71, "checked", BindConverter.FormatValue(UseCenaSDPH, (CultureInfo)null));
            builder.AddAttribute(72, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => UseCenaSDPH = value, UseCenaSDPH, (CultureInfo)null));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(73, "\r\n                            ");
            builder.AddMarkupContent(74, "<label for=\"usecenasdph\" style=\"cursor: pointer;\">zobrazovat cenu s DPH</label>");
            builder.CloseElement();
            }

        // rychle vkladani
        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "style", "padding-top: 12px;");
        builder.OpenElement(77, "input");
        builder.AddAttribute(78, "type", "checkbox");
        builder.AddAttribute(79, "id", "userychlevkladani");
        builder.AddAttribute(80, "style", "width:15px; height: 15px;");
        builder.AddAttribute(81, "checked", BindConverter.FormatValue(UseRychleVkladani, (CultureInfo)null));
        builder.AddAttribute(82, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => UseRychleVkladani = value, UseRychleVkladani, (CultureInfo)null));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(83, " \r\n                        ");
        builder.AddMarkupContent(84, "<label for=\"userychlevkladani\" style=\"cursor: pointer;\">rychlé vkládání do košíku **</label>");
        builder.CloseElement();

        builder.AddMarkupContent(85, "\r\n\r\n\r\n                    ");
        builder.OpenElement(86, "div");
        builder.AddMarkupContent(87, "\r\n                     ** tento režim má omezení,\r\n                    ");
        // Opens the quick-insert help text through HelpUseRychleVkladaniClick.
        builder.OpenElement(88, "button");
        builder.AddAttribute(89, "class", "btn-link");
        builder.AddAttribute(90, "style", "width: auto;");
        builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HelpUseRychleVkladaniClick));
        builder.AddContent(92, "podrobnosti zde");
        builder.CloseElement();
        builder.CloseElement();

        // razeni
        builder.AddMarkupContent(93, "\r\n\r\n                    ");
        builder.AddMarkupContent(94, "<div style=\"padding: 8px 0px 8px 0px;\">Řazení seznamu</div>\r\n                    ");
        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "grid-container");
        builder.AddAttribute(97, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
        // Bound to OrderField; a stored value other than the two listed ones has no matching
        // option.
        builder.OpenElement(98, "select");
        builder.AddAttribute(99, "id", "orderfield");
        builder.AddAttribute(100, "value", BindConverter.FormatValue(OrderField, (CultureInfo)null));
        builder.AddAttribute(101, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => OrderField = value, OrderField, (CultureInfo)null));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(102, "option");
        builder.AddAttribute(103, "value", "Popis");
        builder.AddContent(104, "podle Popisu");
        builder.CloseElement();
        builder.AddMarkupContent(105, "\r\n                            ");
        builder.OpenElement(106, "option");
        builder.AddAttribute(107, "value", "Katalog");
        builder.AddContent(108, "podle Katalogu");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // tlacitka
        builder.AddMarkupContent(109, "\r\n            ");
        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "modal-content-buttons");
        builder.OpenElement(112, "div");
        builder.AddAttribute(113, "class", "grid-container");
        builder.AddAttribute(114, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");

        builder.OpenElement(115, "div");
        builder.OpenElement(116, "button");
        builder.AddAttribute(117, "class", "modal-btn-ok");
        builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OKClick));
        builder.AddMarkupContent(119, "Použít");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(120, "\r\n\r\n                    <div></div>\r\n\r\n                    ");

        builder.OpenElement(121, "div");
        builder.OpenElement(122, "button");
        builder.AddAttribute(123, "class", "modal-btn-close");
        builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseClick));
        builder.AddMarkupContent(125, "Zpět");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        }

    protected override async Task OnInitializedAsync()
        {

        pageIsInitialized = false;

        await base.OnInitializedAsync();

        // A worker local to this method supplies the stored values; it is not kept after
        // initialization.
        SkladoveZasobyFilterWorker worker = new SkladoveZasobyFilterWorker();
        await worker.Load();
        // Sklad must be assigned before SkladSkladovaSkupina. Otherwise the setter would reset the
        // loaded group to "0" whenever the warehouse differs from the initial 0.
        Sklad = worker.Sklad;
        SkladSkladovaSkupina = worker.SkladSkladovaSkupina;
        UsporneZobrazeni = worker.UsporneZobrazeni;
        UseCenaSDPH = worker.UseCenaSDPH;
        UseRychleVkladani = worker.UseRychleVkladani;
        OrderField = worker.OrderField;

        pageIsInitialized = true;
        StateHasChanged();
        }

    /// <summary>
    /// Leaves without saving; edits made in the dialog are discarded.
    /// </summary>
    private async Task CloseClick()
        {
        await ResultAction.InvokeAsync(false);
        }

    private async Task OKClick()
        {

        // A new worker is loaded before its values are overwritten, and a failed load stops here
        // with nothing saved.
        SkladoveZasobyFilterWorker worker = new SkladoveZasobyFilterWorker();

        if (await worker.Load() == false)
            {
            errorPanelText = worker.ErrorMessage;
            StateHasChanged();
            return;
            }

        // The edited values are copied one by one. The group is taken as it stands, because the
        // worker's Sklad is assigned directly and not through this component's setter.
        worker.Sklad = Sklad;
        worker.SkladSkladovaSkupina = SkladSkladovaSkupina;
        worker.UsporneZobrazeni = UsporneZobrazeni;
        worker.UseCenaSDPH = UseCenaSDPH;
        worker.UseRychleVkladani = UseRychleVkladani;
        worker.OrderField = OrderField;


        // On a failed save the error is shown and the dialog stays open so the user can retry.
        if (await worker.Save() == false)
            {
            errorPanelText = worker.ErrorMessage;
            StateHasChanged();
            return;
            }


        await ResultAction.InvokeAsync(true);
        }

    /// <summary>
    /// Passes HTML markup describing the quick-insert mode to ShowAnyMessage.
    /// </summary>
    private void HelpUseRychleVkladaniClick()
        {
        ShowAnyMessage("<p>Pokud aktivujete tento režim, při klepnutí na skladovou zásobu se karta nebude on-line otevírat v detailu, ale vloží se rovnou do košíku.</p>" +
            "<p><b style='color: white;'>Výhody:</b></p> " +
            "<p><ul><li>jde o off-line režim, v daný okamžik tedy nemusíte být připojeni k internetu a Money server nemusí být zapnutý</li>" +
            "<li>vložení do košíku je díky off-line režimu rychlejší</li></ul></p> " +
            "<p><b style='color: darkorange;'>Omezení:</b></p> " +
            "<p><ul><li>použije se vždy základní prodejní cena, <span style='color: darkorange'>výpočet podle případné cenové hladiny zákazníka není možný</span></li>" +
            "<li>ze skladové karty se nepřebírá pole [Poznámka]</li></ul></p>");
        }

    /// <summary>
    /// The dialog's int argument is ignored; clearing the shared text is all that is needed to hide
    /// it.
    /// </summary>
    private void ModalMsgClose(int value)
        {
        BaseApplication.AnyMessageText = string.Empty;
        }
    }
