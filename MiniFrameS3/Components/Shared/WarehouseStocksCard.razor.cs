/*
 * Shows a read-only card for one warehouse stock record that arrives as JSON, and lets the user
 * put the article into the shopping cart or toggle its favourite flag. OnInitializedAsync runs
 * ParseData once, which copies the JSON values into private fields and builds the list of price
 * levels. BuildRenderTree then draws those fields by hand, using fixed sequence numbers and small
 * static helpers. Adding to the cart fills a ShoppingCartItem from the parsed fields and renders a
 * ShoppingCartItemCard alongside this card, and that card's result comes back through
 * ShoppingCartItemCardAction. Both the favourite button and a confirmed cart insert report to the
 * parent only through the integer ResultAction callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json.Linq;

namespace MiniFrameS3.Components.Shared;

/// <summary>
/// Modal card component built directly with RenderTreeBuilder, so every element and its sequence
/// number comes from BuildRenderTree and the Render helpers below.
/// </summary>
public class WarehouseStocksCard : BaseAppPage
{
    private const string PanelStyle = "background-color:#303030;width: 100%;padding: 8px;margin-right: 8px;margin-bottom: 8px;border-radius: 8px;";
    private const string SingleColumnGridStyle = "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;";
    /// <summary>
    /// Four columns to match RenderValueRow: caption, value, a 6px empty spacer cell, and unit.
    /// </summary>
    private const string FourColumnGridStyle = "display: grid; grid-gap: 1px; grid-template-columns: 110px 140px 6px auto; grid-template-rows: auto;";
    /// <summary>
    /// Spans all four columns, so it draws one horizontal line across the price grid between groups
    /// of rows.
    /// </summary>
    private const string SeparatorMarkup = "<div style=\"grid-column: 1 / span 4; border-width: 1px; border-style: none none solid none;margin: 2px 0px 2px 0px;\"></div>";
    private const string RightAligned = "text-align: right;";

    /// <summary>
    /// Set by AddToShoppingCart when the insert is refused. A non-empty value makes BuildRenderTree
    /// show a dark red panel above the card.
    /// </summary>
    private string errorPanelText = string.Empty;
    private string popis = string.Empty;
    private string zkratka = string.Empty;
    private string katalog = string.Empty;
    private string carovyKod = string.Empty;
    private string plu = string.Empty;
    private string textMJ = string.Empty;
    private string typKartyText = string.Empty;
    private int cislo = 0;
    private int sklad = 0;
    /// <summary>
    /// Stays Jednoducha, with typKartyText left empty, if the article type text in the JSON matches
    /// none of the cases in ParseData.
    /// </summary>
    private KmenovaKartaType typKarty = KmenovaKartaType.Jednoducha;
    private decimal hmotnost = 0;
    private decimal objem = 0;
    private decimal zasoba = 0;
    private decimal rezervace = 0;
    private decimal objednano = 0;
    /// <summary>
    /// Derived in ParseData from the stock, reserved and ordered quantities rather than read from
    /// the JSON.
    /// </summary>
    private decimal predpoklStav = 0;
    private decimal sazbaDPH = 0;
    private decimal nakCenaBDPH = 0;
    private decimal zaklCenaBDPH = 0;
    private decimal zaklCenaSDPH = 0;
    /// <summary>
    /// Taken from the base price entry, the one with an empty price-level shortcut. It decides
    /// whether the cart item gets the price with or without VAT, and which TypCeny value it gets.
    /// </summary>
    private bool zaklCenaVcetneDPH = false;
    private string poznamka = string.Empty;
    private string rozsirenyPopis1 = string.Empty;
    private string rozsirenaPoznamka1 = string.Empty;
    private string rozsirenyPopis2 = string.Empty;
    private string rozsirenaPoznamka2 = string.Empty;
    private string rozsirenyPopis3 = string.Empty;
    private string rozsirenaPoznamka3 = string.Empty;
    /// <summary>
    /// Decimal places for the unit quantity, mapped from the article's decimal-places text. It
    /// stays 0 when the text is unknown, and is only passed on to the cart item.
    /// </summary>
    private int pocetDesMist = 0;
    /// <summary>
    /// Holds every definition sale price from the JSON, including the base price entry with an
    /// empty Zkratka. The Ceny panel skips that entry, but the whole list is handed to
    /// ShoppingCartItemCard.
    /// </summary>
    private List<CenovaHladinaList> cenoveHladiny = new();
    /// <summary>
    /// Null until AddToShoppingCart passes all its checks. It is the item handed to
    /// ShoppingCartItemCard as CurrentItem.
    /// </summary>
    private ShoppingCartItem? currentShoppingCartItem = null;

    /// <summary>
    /// Raw JSON of one stock record. It is read only in ParseData during initialization, so a later
    /// change to this parameter does not update the displayed fields.
    /// </summary>
    [Parameter]
    public JToken WarehouseStocks { get; set; } = null!;

    /// <summary>
    /// Grid row this card was opened from. Its Oblibena flag picks the favourite button's colour
    /// and text, and its ID is sent back by FavouriteClick.
    /// </summary>
    [Parameter]
    public SkladoveZasobyList CurrentGridRecord { get; set; } = null!;

    /// <summary>
    /// Receives the row ID to mark as favourite, the negated ID to clear that flag, or 0 after a
    /// confirmed cart insert.
    /// </summary>
    [Parameter]
    public EventCallback<int> ResultAction { get; set; }

    /// <summary>
    /// While true, BuildRenderTree emits the cart item card ahead of this card's modal window.
    /// </summary>
    public bool ShowShoppingCartItemCard { get; set; } = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // pageIsReady becomes true only after ParseData has run, so no render draws half-filled
        // fields.
        if (!pageIsReady)
        {
            return;
        }

        if (this.ShowShoppingCartItemCard)
        {
            builder.OpenComponent<ShoppingCartItemCard>(0);
            // The item, the price levels and the callback all come from fields prepared by
            // AddToShoppingCart and ParseData.
            builder.AddComponentParameter(1, "CurrentItem", this.currentShoppingCartItem);
            builder.AddComponentParameter(2, "AddNew", true);
            builder.AddComponentParameter(3, "ReadOnlyMode", false);
            builder.AddComponentParameter(4, "CenoveHladiny", this.cenoveHladiny);
            // The child card reports its outcome as a string, handled in
            // ShoppingCartItemCardAction.
            builder.AddComponentParameter(5, "ResultAction", EventCallback.Factory.Create<string>(this, this.ShoppingCartItemCardAction));
            builder.CloseComponent();
        }

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "full-card-modal-window");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "full-card-modal-content");

        if (!string.IsNullOrEmpty(this.errorPanelText))
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "grid-container");
            builder.AddAttribute(12, "style", SingleColumnGridStyle);
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "card-info-panel");
            builder.AddAttribute(15, "style", "background-color: darkred;");
            builder.AddContent(16, this.errorPanelText);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "grid-container");
        builder.AddAttribute(19, "style", SingleColumnGridStyle);

        builder.OpenElement(20, "div");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "control-caption-headline");
        builder.AddContent(23, "Karta zásoby č. ");
        builder.AddContent(24, this.cislo);
        builder.AddContent(25, " (online)");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(26, "<div style=\"height:8px;\"></div>");

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "flex-container");

        // Kmenová karta
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "style", PanelStyle);
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "grid-container");
        builder.AddAttribute(33, "style", "display: grid; grid-gap: 1px; grid-template-columns: 110px auto; grid-template-rows: auto;");
        builder.AddMarkupContent(34, "<div class=\"groupbox-caption\" style=\"grid-column: 1 / span 2;\">Kmenová karta</div>");
        // Caption and value pairs fill the two-column grid row by row. Each pair reserves ten
        // sequence numbers: the caption uses base to base+3 and the value uses base+4 to base+6.
        RenderCaption(builder, 40, "Popis");
        RenderValue(builder, 44, this.popis, "color: gold;");
        RenderCaption(builder, 50, "Zkratka");
        RenderValue(builder, 54, this.zkratka, null);
        RenderCaption(builder, 60, "Katalog");
        RenderValue(builder, 64, this.katalog, null);
        RenderCaption(builder, 70, "Čárový kód");
        RenderValue(builder, 74, this.carovyKod, null);
        RenderCaption(builder, 80, "PLU");
        RenderValue(builder, 84, this.plu, null);
        RenderCaption(builder, 90, "Hlavní mj");
        RenderValue(builder, 94, this.textMJ, null);
        RenderCaption(builder, 100, "Typ karty");
        RenderValue(builder, 104, this.typKartyText, null);
        RenderCaption(builder, 110, "Hmotnost");
        // N3 gives three decimals with group separators in the current culture; for example, 1.5
        // is shown as "1.500 kg".
        RenderValue(builder, 114, this.hmotnost.ToString("N3") + " kg", null);
        RenderCaption(builder, 120, "Objem");
        RenderValue(builder, 124, this.objem.ToString("N3") + " l", null);
        builder.OpenElement(130, "div");
        // Places the button in the value column, under the values.
        builder.AddAttribute(131, "style", "grid-column: 2 / span 1; margin-top: 9px;");
        builder.OpenElement(132, "button");
        builder.AddAttribute(133, "class", "card-button");
        builder.AddAttribute(134, "style", "width: inherit; padding: 3px; background-color: #4CAF50;");
        // Opens the cart flow through AddToShoppingCart, which may show an error panel instead.
        builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.AddToShoppingCart));
        builder.AddContent(136, "Vložit do košíku");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Stavy
        builder.OpenElement(140, "div");
        builder.AddAttribute(141, "style", PanelStyle);
        builder.OpenElement(142, "div");
        builder.AddAttribute(143, "class", "grid-container");
        builder.AddAttribute(144, "style", FourColumnGridStyle);
        builder.AddMarkupContent(145, "<div class=\"groupbox-caption\" style=\"grid-column: 1 / span 4;\">Stavy</div>");
        // Positive stock is coloured coral in both the value cell and the unit cell, while zero or
        // negative stock keeps the default colour.
        string stockStyle = this.zasoba > 0 ? "color: coral;" : string.Empty;
        // Each RenderValueRow uses sequence numbers base to base+10, so rows are spaced 15 apart;
        // this row takes 150 to 160, and the next row starts at 165.
        RenderValueRow(builder, 150, "Stav zásoby", this.zasoba.ToString(), RightAligned + stockStyle, this.textMJ, stockStyle);
        RenderValueRow(builder, 165, "Rezervováno", this.rezervace.ToString(), RightAligned, this.textMJ, null);
        RenderValueRow(builder, 180, "Objednáno", this.objednano.ToString(), RightAligned, this.textMJ, null);
        RenderValueRow(builder, 195, "Předp. stav", this.predpoklStav.ToString(), RightAligned, this.textMJ, null);
        builder.CloseElement();
        builder.CloseElement();

        // Ceny
        builder.OpenElement(210, "div");
        builder.AddAttribute(211, "style", PanelStyle);
        builder.OpenElement(212, "div");
        builder.AddAttribute(213, "class", "grid-container");
        builder.AddAttribute(214, "style", FourColumnGridStyle);
        builder.AddMarkupContent(215, "<div class=\"groupbox-caption\" style=\"grid-column: 1 / span 4;\">Ceny</div>");
        // For a set card the price rows are replaced by a notice, and AddToShoppingCart refuses
        // sets as well.
        if (this.typKarty == KmenovaKartaType.Sada)
        {
            builder.AddMarkupContent(216, "<div style=\"grid-column: 1 / span 4;\">u karet typu \"sada\" není zobrazení cen podporováno</div>");
        }
        else
        {
            string domaciMena = BaseApplication.LoginInfo.SymbolDomaciMeny;
            RenderValueRow(builder, 220, "Sazba DPH prodej", this.sazbaDPH.ToString("N0"), RightAligned, "%", null);
            // Without the AR_PorizovaciCeny flag in the login info, the purchase price is masked
            // with asterisks instead of being formatted.
            string nakCenaText = BaseApplication.LoginInfo.AR_PorizovaciCeny ? this.nakCenaBDPH.ToString("N4") : "***,****";
            RenderValueRow(builder, 235, "Nák. cena bez DPH", nakCenaText, RightAligned, domaciMena, null);
            builder.AddMarkupContent(250, SeparatorMarkup);
            RenderValueRow(builder, 255, "Prod. cena bez DPH", this.zaklCenaBDPH.ToString("N4"), RightAligned, domaciMena, null);
            RenderValueRow(builder, 270, "Prod. cena s DPH", this.zaklCenaSDPH.ToString("N4"), "text-align: right;color: gold;", domaciMena, "color: gold;");
            builder.AddMarkupContent(285, SeparatorMarkup);

            // Adds one pair of rows per named price level, reusing sequence numbers 290 and 305 on
            // each pass in the way loop content in a render tree does.
            foreach (CenovaHladinaList hladina in this.cenoveHladiny)
            {
                // The base price entry has an empty shortcut and is already shown above as the
                // sale price rows, so it is skipped here.
                if (string.IsNullOrEmpty(hladina.Zkratka))
                {
                    continue;
                }

                // A level without its own currency code falls back to the home currency symbol
                // from the login info.
                string mena = string.IsNullOrEmpty(hladina.Mena) ? domaciMena : hladina.Mena;
                RenderValueRow(builder, 290, hladina.Zkratka + " bez DPH", hladina.CenaBDPH.ToString("N4"), "max-width: 140px;text-align: right;", mena, null);
                RenderValueRow(builder, 305, hladina.Zkratka + " s DPH", hladina.CenaSDPH.ToString("N4"), "max-width: 140px;text-align: right;", mena, null);
            }
        }
        builder.CloseElement();
        builder.CloseElement();

        // Each text panel appears only when it has content. An extended description panel appears
        // when either its description or its note is non-empty, and it then shows both cells.
        if (!string.IsNullOrEmpty(this.poznamka))
        {
            RenderTextPanel(builder, 320, "Poznámka", this.poznamka);
        }

        if (!string.IsNullOrEmpty(this.rozsirenyPopis1) || !string.IsNullOrEmpty(this.rozsirenaPoznamka1))
        {
            RenderTextPanel(builder, 340, "Rozšířený popis 1", this.rozsirenyPopis1, this.rozsirenaPoznamka1);
        }

        if (!string.IsNullOrEmpty(this.rozsirenyPopis2) || !string.IsNullOrEmpty(this.rozsirenaPoznamka2))
        {
            RenderTextPanel(builder, 360, "Rozšířený popis 2", this.rozsirenyPopis2, this.rozsirenaPoznamka2);
        }

        if (!string.IsNullOrEmpty(this.rozsirenyPopis3) || !string.IsNullOrEmpty(this.rozsirenaPoznamka3))
        {
            RenderTextPanel(builder, 380, "Rozšířený popis 3", this.rozsirenyPopis3, this.rozsirenaPoznamka3);
        }

        // Both the colour and the label switch on the row's current favourite state, matching the
        // sign FavouriteClick sends.
        string favouriteColor = this.CurrentGridRecord.Oblibena ? "darkgoldenrod" : "#157EFB";
        string favouriteText = this.CurrentGridRecord.Oblibena ? "Zrušit příznak oblíbené položky" : "Označit jako oblíbenou položku";
        builder.OpenElement(400, "div");
        builder.AddAttribute(401, "style", "margin-top: 9px;");
        builder.OpenElement(402, "button");
        builder.AddAttribute(403, "class", "card-button");
        builder.AddAttribute(404, "style", "width: inherit; padding: 3px; background-color: " + favouriteColor + ";");
        builder.AddAttribute(405, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.FavouriteClick));
        builder.AddContent(406, favouriteText);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Adds 500px of empty space below the card content.
        builder.AddMarkupContent(410, "<p style=\"height: 500px\"></p>");

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes one right-aligned caption cell and uses sequence numbers from sequence to sequence+3.
    /// </summary>
    private static void RenderCaption(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "list-grid-record-small-caption");
        builder.AddAttribute(sequence + 2, "style", RightAligned);
        builder.AddContent(sequence + 3, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence to sequence+2. The style attribute is left out when style is null, but
    /// sequence+1 stays reserved so the following numbers do not shift.
    /// </summary>
    private static void RenderValue(RenderTreeBuilder builder, int sequence, string? text, string? style)
    {
        builder.OpenElement(sequence, "div");
        if (style != null)
        {
            builder.AddAttribute(sequence + 1, "style", style);
        }
        builder.AddContent(sequence + 2, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Emits four grid cells: caption, value, an empty spacer for the 6px column, and unit. It uses
    /// sequence through sequence+10, so with base 150 it takes 150 to 160.
    /// </summary>
    private static void RenderValueRow(RenderTreeBuilder builder, int sequence, string caption, string? value, string valueStyle, string? unit, string? unitStyle)
    {
        RenderCaption(builder, sequence, caption);
        RenderValue(builder, sequence + 4, value, valueStyle);
        builder.AddMarkupContent(sequence + 7, "<div></div>");
        RenderValue(builder, sequence + 8, unit, unitStyle);
    }

    /// <summary>
    /// Builds a panel with a caption cell followed by one scrollable cell per text. An empty text
    /// still produces an empty cell.
    /// </summary>
    private static void RenderTextPanel(RenderTreeBuilder builder, int sequence, string caption, params string[] texts)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "style", PanelStyle);
        builder.OpenElement(sequence + 2, "div");
        builder.AddAttribute(sequence + 3, "class", "grid-container");
        builder.AddAttribute(sequence + 4, "style", SingleColumnGridStyle);
        builder.OpenElement(sequence + 5, "div");
        builder.AddAttribute(sequence + 6, "class", "groupbox-caption");
        builder.AddContent(sequence + 7, caption);
        builder.CloseElement();
        foreach (string text in texts)
        {
            // All text cells share sequence+8, as loop content does.
            RenderValue(builder, sequence + 8, text, "overflow: auto;");
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Cleared before the await so that any render during base initialization draws nothing.
        pageIsReady = false;
        await base.OnInitializedAsync();

        // ParseData is synchronous and runs only here, once per component instance.
        ParseData();

        pageIsReady = true;
    }
 
    /// <summary>
    /// Reads every value through the BaseApplication JToken helpers with dotted paths such as
    /// "warehouse.id". The sales VAT rate must be read before the price loop, because every price
    /// conversion uses it.
    /// </summary>
    private void ParseData()
    {
        this.cislo = BaseApplication.GetJTokenIntegerValue(this.WarehouseStocks, "articleId");
        this.sklad = BaseApplication.GetJTokenIntegerValue(this.WarehouseStocks, "warehouse.id");
        this.popis = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "description");
        this.zkratka = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "shortCut");
        this.katalog = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "catalogue");
        this.carovyKod = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "barCode");
        this.plu = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "plu");
        this.textMJ = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "mainMeasureUnit");

        // ToUpper lets the comparison ignore the case of the JSON text. The same local is reused
        // later for the decimal-places text.
        string typ = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "article.articleItemType").ToUpper();
        switch (typ)
        {
            case "SIMPLE_CARD":
                this.typKarty = KmenovaKartaType.Jednoducha;
                this.typKartyText = "jednoduchá karta";
                break;
            case "SERVICE":
                this.typKarty = KmenovaKartaType.Sluzba;
                this.typKartyText = "služba";
                break;
            case "SET":
                this.typKarty = KmenovaKartaType.Sada;
                this.typKartyText = "sada";
                break;
            case "COMPLETE":
                this.typKarty = KmenovaKartaType.Komplet;
                this.typKartyText = "komplet";
                break;
            case "PRODUCT":
                this.typKarty = KmenovaKartaType.Vyrobek;
                this.typKartyText = "výrobek";
                break;
        }

        this.hmotnost = BaseApplication.GetJTokenDecimalValue(this.WarehouseStocks, "article.weight");
        this.objem = BaseApplication.GetJTokenDecimalValue(this.WarehouseStocks, "article.volume");

        this.zasoba = BaseApplication.GetJTokenDecimalValue(this.WarehouseStocks, "stockQuantity");
        this.rezervace = BaseApplication.GetJTokenDecimalValue(this.WarehouseStocks, "reserved");
        this.objednano = BaseApplication.GetJTokenDecimalValue(this.WarehouseStocks, "ordered");
        // Expected stock is stock minus reserved plus ordered; for example, 10 in stock, 3
        // reserved and 5 ordered gives 12.
        this.predpoklStav = this.zasoba - this.rezervace + this.objednano;

        this.sazbaDPH = BaseApplication.GetJTokenDecimalValue(this.WarehouseStocks, "salesVatRate");
        this.nakCenaBDPH = BaseApplication.GetJTokenDecimalValue(this.WarehouseStocks, "lastPurchasePrice");

        // Each definition sale price entry becomes one CenovaHladinaList, appended in JSON order.
        IEnumerable<JToken> cenove = WarehouseStocks.SelectTokens("definitionSalePrices[*]");
        foreach (JToken jCenova in cenove)
        {
            bool withVat = BaseApplication.GetJTokenBooleanValue(jCenova, "isWithVat");
            string currency = BaseApplication.GetJTokenStringValue(jCenova, "currency.code");
            string zkratka = BaseApplication.GetJTokenStringValue(jCenova, "priceLevel.shortCut");

            // The price stays 0 if the entry has no salePrices item with sequence 1. Only the
            // first such item is used.
            decimal cena = 0;
            foreach (JToken jinnerCena in jCenova.SelectTokens("salePrices[*]"))
            {
                int cisloRadku = BaseApplication.GetJTokenIntegerValue(jinnerCena, "sequence");
                if (cisloRadku == 1)
                {
                    cena = BaseApplication.GetJTokenDecimalValue(jinnerCena, "price");
                    break;
                }
            }

            // An entry with no price-level shortcut is the base price and fills the zaklCena
            // fields. If several such entries exist, the last one wins.
            if (string.IsNullOrEmpty(zkratka))
            {
                this.zaklCenaVcetneDPH = withVat;
                // CalculateCena receives the raw price, whether that price includes VAT, and the
                // VAT rate. Its last argument selects the value stored without VAT (false) or with
                // VAT (true).
                this.zaklCenaBDPH = BaseApplication.CalculateCena(cena, withVat, this.sazbaDPH, false);
                this.zaklCenaSDPH = BaseApplication.CalculateCena(cena, withVat, this.sazbaDPH, true);

                var hladina = new CenovaHladinaList();
                hladina.Zkratka = string.Empty;
                hladina.Mena = currency;
                hladina.CenaVcetneDPH = withVat;
                hladina.CenaBDPH = this.zaklCenaBDPH;
                hladina.CenaSDPH = this.zaklCenaSDPH;

                this.cenoveHladiny.Add(hladina);
            }
            else
            {
                var hladina = new CenovaHladinaList();
                hladina.Zkratka = zkratka;
                hladina.Mena = currency;
                hladina.CenaVcetneDPH = withVat;
                hladina.CenaBDPH = BaseApplication.CalculateCena(cena, withVat, this.sazbaDPH, false);
                hladina.CenaSDPH = BaseApplication.CalculateCena(cena, withVat, this.sazbaDPH, true);

                this.cenoveHladiny.Add(hladina);
            }
        }

        // Maps the unit's decimal-places text to a count from 0 to 4; unmatched text leaves the
        // previous value, 0 by default.
        typ = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "article.decimalPlacesMeasureUnit").ToUpper();
        switch (typ)
        {
            case "UNDEFINED":
                this.pocetDesMist = 0;
                break;
            case "TENTHS":
                this.pocetDesMist = 1;
                break;
            case "HUNDRETHS":
                this.pocetDesMist = 2;
                break;
            case "THOUSANDTHS":
                this.pocetDesMist = 3;
                break;
            case "TEN_THOUSANDTHS":
                this.pocetDesMist = 4;
                break;
        }

        // These texts only decide which text panels BuildRenderTree shows; the note is also copied
        // to the cart item.
        this.poznamka = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "note");
        this.rozsirenyPopis1 = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "article.extendedDescription1");
        this.rozsirenaPoznamka1 = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "article.note1");
        this.rozsirenyPopis2 = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "article.extendedDescription2");
        this.rozsirenaPoznamka2 = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "article.note2");
        this.rozsirenyPopis3 = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "article.extendedDescription3");
        this.rozsirenaPoznamka3 = BaseApplication.GetJTokenStringValue(this.WarehouseStocks, "article.note3");
    }

    /// <summary>
    /// The sign of the ID tells the parent what to do. A favourite record sends its negated ID to
    /// clear the flag, and any other record sends its ID to set it; for example, ID 25 on a
    /// favourite row sends -25.
    /// </summary>
    private async Task FavouriteClick()
    {
        if (this.CurrentGridRecord.Oblibena)
        {
            await this.ResultAction.InvokeAsync(this.CurrentGridRecord.ID * -1);
        }
        else
        {
            await this.ResultAction.InvokeAsync(this.CurrentGridRecord.ID);
        }
    }

    /// <summary>
    /// Checks run in a fixed order: set card type, cart access right, then cart licence. The first
    /// failing check sets the error text and re-renders without opening the item card.
    /// </summary>
    private void AddToShoppingCart()
    {
        if (this.typKarty == KmenovaKartaType.Sada)
        {
            this.errorPanelText = "Karty typu \"sada\" nejsou podporovány a nelze je vložit do košíku.";
            this.StateHasChanged();

            return;
        }

        if (!BaseApplication.LoginInfo.AR_Kosik)
        {
            this.errorPanelText = Common.Utils.GetAccessDeniedText();
            this.StateHasChanged();

            return;
        }

        if (!BaseApplication.LoginInfo.LicKosik)
        {
            this.errorPanelText = Common.Utils.GetLicenseDeniedText();
            this.StateHasChanged();

            return;
        }

        // Builds a new item from the parsed fields with a quantity of one and no discount, cost
        // centre, job, activity or price level.
        this.currentShoppingCartItem = new ShoppingCartItem();
        this.currentShoppingCartItem.Popis = this.popis;
        this.currentShoppingCartItem.Katalog = this.katalog;
        this.currentShoppingCartItem.PLU = this.plu;
        this.currentShoppingCartItem.Zkratka = this.zkratka;
        this.currentShoppingCartItem.CarovyKod = this.carovyKod;
        this.currentShoppingCartItem.Poznamka = this.poznamka;

        this.currentShoppingCartItem.CisloKmKarty = this.cislo;
        this.currentShoppingCartItem.CisloSkladu = this.sklad;
        // Both GUIDs are the empty GUID string, so the item carries only the numeric card and
        // warehouse numbers.
        this.currentShoppingCartItem.GUIDSkladu = Guid.Empty.ToString();
        this.currentShoppingCartItem.GUIDKmKarty = Guid.Empty.ToString();
        this.currentShoppingCartItem.PocetMJ = 1;
        this.currentShoppingCartItem.TextMJ = this.textMJ;
        // The unit price keeps the base price in the form it was defined in: the with-VAT value
        // when the base entry included VAT, otherwise the without-VAT value.
        this.currentShoppingCartItem.CenaMJ = this.zaklCenaVcetneDPH ? this.zaklCenaSDPH : this.zaklCenaBDPH;
        this.currentShoppingCartItem.SazbaDPH = this.sazbaDPH;
        // Set to 4 when the base price was defined with VAT, otherwise 0.
        this.currentShoppingCartItem.TypCeny = this.zaklCenaVcetneDPH ? 4 : 0;
        this.currentShoppingCartItem.Sleva = 0;
        this.currentShoppingCartItem.Stredisko = string.Empty;
        this.currentShoppingCartItem.Zakazka = string.Empty;
        this.currentShoppingCartItem.Cinnost = string.Empty;
        this.currentShoppingCartItem.HladinaZkratka = string.Empty;
        // The discount base equals the unit price, since Sleva is 0.
        this.currentShoppingCartItem.ZakladSlevy = this.currentShoppingCartItem.CenaMJ;
        this.currentShoppingCartItem.PocetDesMist = this.pocetDesMist;

        // The re-render makes BuildRenderTree emit ShoppingCartItemCard in add-new mode with this
        // item.
        this.ShowShoppingCartItemCard = true;
        this.StateHasChanged();
    }

    /// <summary>
    /// Called by the item card when it finishes. It hides that card first whatever the result, and
    /// continues only when the result is "1".
    /// </summary>
    private async Task ShoppingCartItemCardAction(string Result)
    {
        this.ShowShoppingCartItemCard = false;
        this.StateHasChanged();

        if (Result == "1")
        {
            // The hint about where to find the cart is shown only when IsFirstShoppingCartItem
            // returns true.
            if (await this.IsFirstShoppingCartItem())
            {
                this.ShowAnyMessage("<p>Položka byla vložena do košíku. Stav košíku můžete kdykoliv zobrazit volbou <b style='color: darkorange;'>Funkce > Košík</b></p>");
            }

            // Reports 0 to the parent after a confirmed insert.
            await this.ResultAction.InvokeAsync(0);
        }
    }
}
