/*
 * Shows a read-only detail card for one business document given as a JSON token.
 * OnInitializedAsync calls ParseData once, which uses MoneyModuleType to pick the JSON keys to
 * read and copies header data, partner and delivery addresses, totals, a VAT summary and line
 * items into private fields. BuildRenderTree then writes those fields as panels through a
 * RenderTreeBuilder, again using MoneyModuleType to decide which rows and panels appear. VAT rows
 * pass from ParseData to BuildRenderTree as a pipe- and semicolon-delimited string. Clicking an
 * item stores it in currentDetailPolozka and re-renders, swapping the item list for that item's
 * detail panel until the close button clears it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using System.Xml;

namespace MiniFrameS3.Components.Shared;

/// <summary>
/// DEtail na doklad
/// </summary>
public class DocumentCard : BaseAppPage
{
    /// <summary>
    /// Stays false until OnInitializedAsync has finished ParseData. BuildRenderTree returns without
    /// output while it is false. So a render that happens while base.OnInitializedAsync is still
    /// awaiting draws nothing, instead of a card with empty fields and the caption not yet set.
    /// </summary>
    private bool blazorParametrLoaded;
    /// <summary>
    /// DAta
    /// </summary>
    [Parameter] public JToken? Document { get; set; } = null;
    /// <summary>
    /// Typ modulu
    /// </summary>
    [Parameter] public MoneyModuleTypeEnum MoneyModuleType { get; set; } = MoneyModuleTypeEnum.FakturaVystavena;
    /// <summary>
    /// Skry nakupni cenu
    /// </summary>
    [Parameter] public bool HideNakupniCena { get; set; } = false;

    // parametry dokladu
    private string detailCaption = string.Empty;
    /// <summary>
    /// Both are read from "documentNumber" and "description" for every module type, so they are
    /// always filled when the document has those keys.
    /// </summary>
    private string cisloDokladu = string.Empty;
    private string popisDokladu = string.Empty;

    /// <summary>
    /// These stay string.Empty unless the module-type switch in ParseData fills them. For example,
    /// cisloObjednavky is read only for FakturaVystavena, and cisloFaktury only for the three stock
    /// document types.
    /// </summary>
    private string cisloObjednavky = string.Empty;
    private string cisloFaktury = string.Empty;
    private string prijatyDoklad = string.Empty;
    private string varSymbol = string.Empty;
    /// <summary>
    /// Left at DateTime.MinValue until ParseData reads "dateOfIssue". It is formatted directly with
    /// "d.M.yyyy" and no empty-date check.
    /// </summary>
    private DateTime datumVystaveni = DateTime.MinValue;
    /// <summary>
    /// One field serves two meanings. Invoices fill it from "dateOfMaturity" and show it under
    /// "Splatno". Orders, offers and inquiries fill it from "dateOfSettled" and show it under
    /// "Vyřízeno". Stock types never read it and never render it.
    /// </summary>
    private DateTime datumSplatnostiVyrizeni = DateTime.MinValue;
    private string zpDopravy = string.Empty;
    private string zpPlatby = string.Empty;
    /// <summary>
    /// Shared by both invoice directions. FakturaVystavena reads "payOn.shortCut" and shows it as
    /// "Hradit na". FakturaPrijata reads "payFrom.shortCut" and shows it as "Hradit z".
    /// </summary>
    private string hraditNa = string.Empty;
    private string vystavil = string.Empty;
    private string stredisko = string.Empty;
    private string zakazka = string.Empty;
    private string cinnost = string.Empty;
    // odberatel/dodavatel
    private string odbDod_ICO = string.Empty;
    /// <summary>
    /// The partner fields are read from "partnerAddress.*" for every module type. The panel heading
    /// that labels them as customer or supplier comes from odberatelDodavatelCaption.
    /// </summary>
    private string odbDod_DIC = string.Empty;
    private string odbDod_Nazev = string.Empty;
    private string odbDod_Ulice = string.Empty;
    private string odbDod_Misto = string.Empty;
    private string odbDod_Telefon = string.Empty;
    private string odbDod_Email = string.Empty;
    // konecny prijemce
    private string konPrij_Nazev = string.Empty;
    /// <summary>
    /// Filled from "deliveryAddress.address.*" only for FakturaVystavena, ObjednavkaPrijata,
    /// NabidkaVystavena and PoptavkaPrijata. The panel that shows them is rendered for a wider set
    /// of types, which also includes DodaciListVystaveny and Prodejka.
    /// </summary>
    private string konPrij_Ulice = string.Empty;
    private string konPrij_Misto = string.Empty;
    /// <summary>
    /// Holds "currency.code" when the document has one. Otherwise it holds the home currency symbol
    /// from the login info. The same text labels the totals, the VAT table caption and every item
    /// price.
    /// </summary>
    private string mena = string.Empty;
    // text pred a za polozkami
    private string textPredCenami = string.Empty;
    /// <summary>
    /// An empty text hides its panel, because BuildRenderTree checks string.IsNullOrEmpty before
    /// emitting it.
    /// </summary>
    private string textZaCenami = string.Empty;
    /// <summary>
    /// Read from "note" for every type except FakturaVystavena. For that type the field stays empty
    /// and the note panel is never shown.
    /// </summary>
    private string poznamka = string.Empty;
    /// <summary>
    /// Read in the document currency (no suffix) or the home currency ("Hc" suffix), depending on
    /// isCiziMena. Invoices read "amountToPay"/"amountToPayHc", and all other types read
    /// "totalWithVat"/"totalWithVatHc".
    /// </summary>
    private decimal celkemSDPH = 0;
    /// <summary>
    /// Reset to 0 on every ParseData call and filled only for the two invoice types, which are also
    /// the only types that display it.
    /// </summary>
    private decimal zbyvaUhradit = 0;

    // je cizi mena?
    private bool isCiziMena = false;
    // je zalohova faktura?
    private bool isZalohovaFaktura = false;
    // dph tabulka
    private StringBuilder sbDPHTabulka = new StringBuilder();
    // zkolem zda je dobropis?
    private bool dobropis = false;
    // zda je storno
    private bool storno = false;
    // typ faktury
    private DruhFakturyTypeEnum druhFakturyType = DruhFakturyTypeEnum.Normalni;
    // popisek odberatel/dodavatel
    private string odberatelDodavatelCaption = string.Empty;
    // kurz
    private decimal kurz = 0;
    // polozky
    private List<PolozkaDokladuList> polozky = new List<PolozkaDokladuList>();
    // polozka k deailu
    private PolozkaDokladuList? currentDetailPolozka = null;

    /// <summary>
    /// Vykresleni karty dokladu
    /// </summary>
    /// <param name="builder"></param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is emitted until initialization has parsed the document. The early return keeps
        // the half-filled fields from showing.
        if (!blazorParametrLoaded) return;

        // panelStyle caps the header panels at 460px so several fit side by side in the flex
        // container. widePanelStyle has no cap and is used for the note, the free texts and the
        // item detail.
        const string panelStyle = "background-color:#303030;width: 100%;max-width: 460px;padding: 8px;margin-right: 8px;margin-bottom: 8px;border-radius: 8px;";
        const string widePanelStyle = "background-color:#303030;width: 100%;padding: 8px;margin-right: 8px;margin-bottom: 8px;border-radius: 8px;";
        // Makes a value cell run from column 2 to the end of the four-column description grid
        // (75px 140px 6px auto). The value then takes the rest of the row after its right-aligned
        // caption.
        const string valueSpanStyle = "grid-column: 2 / span 3;";
        // Spans both columns of the two-column grids, so names, streets and headings take a full
        // row instead of a caption slot.
        const string fullSpanStyle = "grid-column: 1 / span 2;";
        const string singleColumnGridStyle = "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;";
        const string twoColumnGridStyle = "display: grid; grid-gap: 1px; grid-template-columns: 75px auto; grid-template-rows: auto;";
        // A full-width rule drawn as a bottom border across four grid columns. It fits both the
        // description grid and the four-column VAT grid, which is why it is reused in both.
        const string separatorMarkup = "<div style=\"grid-column: 1 / span 4; border-width: 1px; border-style: none none solid none;margin: 2px 0px 2px 0px;\"></div>";
        // Placeholder that replaces a formatted amount whenever HideNakupniCena masks purchase
        // prices. It is shown as literal text.
        const string hiddenPrice = "***,**";

        // nakupni doklady (skryti nakupni ceny)
        bool nakupniDoklad = MoneyModuleType == MoneyModuleTypeEnum.FakturaPrijata || MoneyModuleType == MoneyModuleTypeEnum.ObjednavkaVystavena
            || MoneyModuleType == MoneyModuleTypeEnum.NabidkaPrijata || MoneyModuleType == MoneyModuleTypeEnum.PoptavkaVystavena
            || MoneyModuleType == MoneyModuleTypeEnum.DodaciListPrijaty;
        // skladove doklady
        bool skladovyDoklad = MoneyModuleType == MoneyModuleTypeEnum.DodaciListVystaveny || MoneyModuleType == MoneyModuleTypeEnum.DodaciListPrijaty
            || MoneyModuleType == MoneyModuleTypeEnum.Prodejka;
        // faktury
        bool faktura = MoneyModuleType == MoneyModuleTypeEnum.FakturaVystavena || MoneyModuleType == MoneyModuleTypeEnum.FakturaPrijata;

        // Scratch string reused for several cells. Each use assigns it before the AddContent call
        // that reads it.
        string text;

        // Outer frame of the card: modal window, then content, then a single-column grid. These
        // three elements are closed, in reverse order, by the last three CloseElement calls of the
        // method. Each builder call carries its own fixed sequence number, and Blazor's diff uses
        // it to match frames between renders. New calls need new unique numbers, while numbers
        // repeated inside the foreach loops are expected because they mark the code position, not
        // the item.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "full-card-modal-window");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "full-card-modal-content");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "grid-container");
        builder.AddAttribute(6, "style", singleColumnGridStyle);

        // titulek
        builder.OpenElement(7, "div");
        // Headline with the caption built in ParseData, always followed by the fixed " (online)"
        // suffix.
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "control-caption-headline");
        builder.AddContent(10, detailCaption);
        builder.AddContent(11, " (online)");
        builder.CloseElement();
        builder.CloseElement();
        // Raw markup that adds an 8px vertical spacer before the panel row. The whitespace in it
        // only reaches the DOM and has no layout effect beyond the spacer.
        builder.AddMarkupContent(12, "\r\n\r\n                <div style=\"height:8px;\"></div>\r\n\r\n\r\n\r\n                ");

        // Flex container that holds every header panel, from the description through the text
        // before prices. Its CloseElement comes just before the "Položky" headline.
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "flex-container");

        // popis dokladu
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "style", panelStyle);
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "grid-container");
        // The four columns are caption, amount, a 6px gap and currency. The totals rows fill all
        // four, and the other rows use valueSpanStyle to merge the last three.
        builder.AddAttribute(19, "style", "display: grid; grid-gap: 1px; grid-template-columns: 75px 140px 6px auto; grid-template-rows: auto;");
        builder.AddMarkupContent(20, "<div class=\"groupbox-caption\" style=\"grid-column: 1 / span 4;\">Popis dokladu</div>\r\n                            ");
        builder.AddMarkupContent(21, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Doklad</div>");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "style", valueSpanStyle);
        builder.AddContent(24, cisloDokladu);
        builder.CloseElement();
        builder.AddMarkupContent(25, " \r\n                            ");
        builder.AddMarkupContent(26, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Popis</div>");
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "style", valueSpanStyle);
        builder.AddContent(29, popisDokladu);
        builder.CloseElement();
        // The order number row appears only for these three types. ParseData fills cisloObjednavky
        // only for FakturaVystavena.
        if (MoneyModuleType == MoneyModuleTypeEnum.FakturaVystavena || MoneyModuleType == MoneyModuleTypeEnum.Prodejka || MoneyModuleType == MoneyModuleTypeEnum.DodaciListVystaveny)
        {
            builder.AddMarkupContent(30, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Objednávka</div>");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "style", valueSpanStyle);
            builder.AddContent(33, cisloObjednavky);
            builder.CloseElement();
        }
        // Stock documents (delivery notes and Prodejka) show the linked invoice number.
        // ParseData's stock branch reads it from "invoiceDocumentNumber".
        if (skladovyDoklad)
        {
            builder.AddMarkupContent(34, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Faktura</div>");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "style", valueSpanStyle);
            builder.AddContent(37, cisloFaktury);
            builder.CloseElement();
        }
        // The received document number row appears for the incoming-type documents listed here.
        // ParseData reads "receivedDocumentNumber" for every non-invoice type and for
        // FakturaPrijata.
        if (MoneyModuleType == MoneyModuleTypeEnum.FakturaPrijata || MoneyModuleType == MoneyModuleTypeEnum.ObjednavkaPrijata || MoneyModuleType == MoneyModuleTypeEnum.PoptavkaPrijata
            || MoneyModuleType == MoneyModuleTypeEnum.NabidkaPrijata || MoneyModuleType == MoneyModuleTypeEnum.DodaciListPrijaty)
        {
            builder.AddMarkupContent(38, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Přij. doklad</div>");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "style", valueSpanStyle);
            builder.AddContent(41, prijatyDoklad);
            builder.CloseElement();
        }
        // The variable symbol row is shown for invoices, received orders and the stock types. The
        // value is read for every type regardless.
        if (faktura || MoneyModuleType == MoneyModuleTypeEnum.ObjednavkaPrijata || MoneyModuleType == MoneyModuleTypeEnum.DodaciListPrijaty
            || MoneyModuleType == MoneyModuleTypeEnum.DodaciListVystaveny || MoneyModuleType == MoneyModuleTypeEnum.Prodejka)
        {
            builder.AddMarkupContent(42, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Var. symbol</div>");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "style", valueSpanStyle);
            builder.AddContent(45, varSymbol);
            builder.CloseElement();
        }
        builder.AddMarkupContent(46, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Vystaveno</div>");
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "style", valueSpanStyle);
        // "d.M.yyyy" prints the day and month without leading zeros and the year with four digits,
        // joined by dots.
        builder.AddContent(49, datumVystaveni.ToString("d.M.yyyy"));
        builder.CloseElement();
        // Invoices always print the due date, even when it was never set. Other non-stock types
        // print the settled date only if BaseApplication.IsEmptyMoneyDate says it is not empty,
        // and otherwise leave the cell blank. Stock types show neither row.
        if (faktura)
        {
            builder.AddMarkupContent(50, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Splatno</div>");
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "style", valueSpanStyle);
            builder.AddContent(53, datumSplatnostiVyrizeni.ToString("d.M.yyyy"));
            builder.CloseElement();
        }
        else if (!skladovyDoklad)
        {
            text = BaseApplication.IsEmptyMoneyDate(datumSplatnostiVyrizeni) ? string.Empty : datumSplatnostiVyrizeni.ToString("d.M.yyyy");
            builder.AddMarkupContent(54, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Vyřízeno</div>");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "style", valueSpanStyle);
            builder.AddContent(57, text);
            builder.CloseElement();
        }
        builder.AddMarkupContent(58, separatorMarkup);

        // celkem s DPH
        text = celkemSDPH.ToString("N2");
        // The amount is formatted with N2 first and replaced afterwards, so masking never depends
        // on the value. Formatting uses the current culture's group and decimal separators.
        if (nakupniDoklad && HideNakupniCena) text = hiddenPrice;
        // Four cells fill one grid row: caption, amount, an empty cell under the 6px gap column,
        // and the currency.
        builder.AddMarkupContent(59, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Celkem s DPH</div>");
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "style", "text-align:right; color: gold;");
        builder.AddContent(62, text);
        builder.CloseElement();
        builder.AddMarkupContent(63, " <div></div> ");
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "style", "color: gold;");
        builder.AddContent(66, mena);
        builder.CloseElement();
        builder.AddMarkupContent(67, "\r\n                             " + separatorMarkup);

        // zbyva uhradit
        if (faktura)
        {
            text = zbyvaUhradit.ToString("N2");
            // This is narrower than the nakupniDoklad test used for the total, but it has the same
            // effect here. Inside the faktura branch, FakturaPrijata is the only invoice type that
            // belongs to nakupniDoklad.
            if (MoneyModuleType == MoneyModuleTypeEnum.FakturaPrijata && HideNakupniCena) text = hiddenPrice;
            builder.AddMarkupContent(68, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Zbývá uhradit</div>");
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "style", "text-align:right;");
            builder.AddContent(71, text);
            builder.CloseElement();
            builder.AddMarkupContent(72, " <div></div> ");
            builder.OpenElement(73, "div");
            builder.AddContent(74, mena);
            builder.CloseElement();
        }
        // Closes the description grid and then its panel.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(75, "\r\n\r\n                    ");

        // platba a cleneni
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "style", panelStyle);
        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "grid-container");
        builder.AddAttribute(80, "style", twoColumnGridStyle);
        // Stock documents have no payment rows, so their panel heading drops the payment part.
        text = skladovyDoklad ? "Členění" : "Platba a členění";
        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "groupbox-caption");
        builder.AddAttribute(83, "style", fullSpanStyle);
        builder.AddContent(84, text);
        builder.CloseElement();
        // Only issued invoices show "Hradit na". The same hraditNa field appears under "Hradit z"
        // for received invoices below.
        if (MoneyModuleType == MoneyModuleTypeEnum.FakturaVystavena)
        {
            builder.AddMarkupContent(85, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Hradit na</div>");
            builder.OpenElement(86, "div");
            builder.AddContent(87, hraditNa);
            builder.CloseElement();
        }
        // The payment method row is shown for invoices, orders, offers and inquiries but not for
        // stock documents. ParseData reads "paymentMethod" for all types.
        if (faktura || MoneyModuleType == MoneyModuleTypeEnum.ObjednavkaPrijata || MoneyModuleType == MoneyModuleTypeEnum.ObjednavkaVystavena
            || MoneyModuleType == MoneyModuleTypeEnum.NabidkaVystavena || MoneyModuleType == MoneyModuleTypeEnum.PoptavkaPrijata
            || MoneyModuleType == MoneyModuleTypeEnum.NabidkaPrijata || MoneyModuleType == MoneyModuleTypeEnum.PoptavkaVystavena)
        {
            builder.AddMarkupContent(88, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Zp. platby</div>");
            builder.OpenElement(89, "div");
            builder.AddContent(90, zpPlatby);
            builder.CloseElement();
        }
        if (MoneyModuleType == MoneyModuleTypeEnum.FakturaPrijata)
        {
            builder.AddMarkupContent(91, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Hradit z</div>");
            builder.OpenElement(92, "div");
            builder.AddContent(93, hraditNa);
            builder.CloseElement();
        }
        // The centre, job order, operation, issuer and shipping rows are emitted for every module
        // type. Values that ParseData did not read for the current type show as empty cells.
        builder.AddMarkupContent(94, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Středisko</div>");
        builder.OpenElement(95, "div");
        builder.AddContent(96, stredisko);
        builder.CloseElement();
        builder.AddMarkupContent(97, "\r\n                            ");
        builder.AddMarkupContent(98, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Zakázka</div>");
        builder.OpenElement(99, "div");
        builder.AddContent(100, zakazka);
        builder.CloseElement();
        builder.AddMarkupContent(101, "\r\n                            ");
        builder.AddMarkupContent(102, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Činnost</div>");
        builder.OpenElement(103, "div");
        builder.AddContent(104, cinnost);
        builder.CloseElement();
        builder.AddMarkupContent(105, "\r\n                            ");
        builder.AddMarkupContent(106, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Vystavil(a)</div>");
        builder.OpenElement(107, "div");
        builder.AddContent(108, vystavil);
        builder.CloseElement();
        builder.AddMarkupContent(109, "\r\n                            ");
        builder.AddMarkupContent(110, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Doprava</div>");
        builder.OpenElement(111, "div");
        builder.AddContent(112, zpDopravy);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(113, "\r\n\r\n                    ");

        // odberatel/dodavatel
        builder.OpenElement(114, "div");
        // Partner panel. Its heading is either the customer or the supplier label, set by the
        // module-type switch at the start of ParseData.
        builder.AddAttribute(115, "style", panelStyle);
        builder.OpenElement(116, "div");
        builder.AddAttribute(117, "class", "grid-container");
        builder.AddAttribute(118, "style", twoColumnGridStyle);
        builder.OpenElement(119, "div");
        builder.AddAttribute(120, "class", "groupbox-caption");
        builder.AddAttribute(121, "style", fullSpanStyle);
        builder.AddContent(122, odberatelDodavatelCaption);
        builder.CloseElement();
        builder.AddMarkupContent(123, "\r\n                            ");
        builder.OpenElement(124, "div");
        builder.AddAttribute(125, "style", "grid-column: 1 / span 2;color: gold;");
        builder.AddContent(126, odbDod_Nazev);
        builder.CloseElement();
        builder.AddMarkupContent(127, "\r\n                            ");
        builder.OpenElement(128, "div");
        builder.AddAttribute(129, "style", fullSpanStyle);
        builder.AddContent(130, odbDod_Ulice);
        builder.CloseElement();
        builder.AddMarkupContent(131, "\r\n                            ");
        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "style", fullSpanStyle);
        builder.AddContent(134, odbDod_Misto);
        builder.CloseElement();
        builder.AddMarkupContent(135, "\r\n                            ");
        builder.AddMarkupContent(136, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">IČO</div>");
        builder.OpenElement(137, "div");
        builder.AddContent(138, odbDod_ICO);
        builder.CloseElement();
        builder.AddMarkupContent(139, "\r\n                            ");
        builder.AddMarkupContent(140, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">DIČ</div>");
        builder.OpenElement(141, "div");
        builder.AddContent(142, odbDod_DIC);
        builder.CloseElement();
        builder.AddMarkupContent(143, "\r\n                            ");
        builder.AddMarkupContent(144, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Telefon</div>");
        builder.OpenElement(145, "div");
        builder.AddContent(146, odbDod_Telefon);
        builder.CloseElement();
        builder.AddMarkupContent(147, "\r\n                            ");
        builder.AddMarkupContent(148, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">E-mail</div>");
        builder.OpenElement(149, "div");
        // Lets a long e-mail address scroll inside its cell instead of widening the 75px/auto
        // grid.
        builder.AddAttribute(150, "style", "overflow: auto;");
        builder.AddContent(151, odbDod_Email);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // konecny prijemce
        if (MoneyModuleType == MoneyModuleTypeEnum.FakturaVystavena || MoneyModuleType == MoneyModuleTypeEnum.ObjednavkaPrijata || MoneyModuleType == MoneyModuleTypeEnum.NabidkaVystavena
            || MoneyModuleType == MoneyModuleTypeEnum.PoptavkaPrijata || MoneyModuleType == MoneyModuleTypeEnum.DodaciListVystaveny || MoneyModuleType == MoneyModuleTypeEnum.Prodejka)
        {
            // Delivery recipient panel for the sales-side types. For DodaciListVystaveny and
            // Prodejka, ParseData does not read the delivery address, so the three lines stay
            // empty.
            builder.OpenElement(152, "div");
            builder.AddAttribute(153, "style", panelStyle);
            builder.OpenElement(154, "div");
            builder.AddAttribute(155, "class", "grid-container");
            builder.AddAttribute(156, "style", twoColumnGridStyle);
            builder.AddMarkupContent(157, "<div class=\"groupbox-caption\" style=\"grid-column: 1 / span 2;\">Konečný příjemce</div>\r\n                            ");
            builder.OpenElement(158, "div");
            builder.AddAttribute(159, "style", fullSpanStyle);
            builder.AddContent(160, konPrij_Nazev);
            builder.CloseElement();
            builder.AddMarkupContent(161, "\r\n                            ");
            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "style", fullSpanStyle);
            builder.AddContent(164, konPrij_Ulice);
            builder.CloseElement();
            builder.AddMarkupContent(165, "\r\n                            ");
            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "style", fullSpanStyle);
            builder.AddContent(168, konPrij_Misto);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // dph tabulka
        bool showDphTabulka = !(nakupniDoklad && HideNakupniCena);
        // The VAT table is the only panel removed entirely by HideNakupniCena. Hiding a single
        // column would still let its base and VAT amounts reveal the masked total.
        if (showDphTabulka)
        {
            text = string.Format("DPH tabulka v {0}", mena);
            // The exchange rate appears only for foreign-currency documents, formatted with four
            // decimals. For example, a rate of 25.125 shows as "(kurz 25.1250)", with
            // culture-specific separators.
            string kurzText = isCiziMena ? string.Format("(kurz {0})", kurz.ToString("N4")) : string.Empty;
            builder.OpenElement(169, "div");
            builder.AddAttribute(170, "style", panelStyle);
            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "grid-container");
            builder.AddAttribute(173, "style", singleColumnGridStyle);
            builder.OpenElement(174, "div");
            builder.AddAttribute(175, "class", "groupbox-caption");
            builder.AddContent(176, text);
            builder.OpenElement(177, "span");
            builder.AddAttribute(178, "style", "font-size: 0.6em; margin-left: 6px; color: #a3a3a3;");
            builder.AddContent(179, kurzText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(180, "\r\n                            \r\n                            ");
            builder.OpenElement(181, "div");
            builder.AddAttribute(182, "class", "grid-container");
            // Four equal columns for rate, base, VAT and total including VAT, matching the four
            // caption cells and the four cells written per row.
            builder.AddAttribute(183, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto auto auto auto; grid-template-rows: auto; max-width: 400px;");
            builder.AddMarkupContent(184, "<div class=\"grid-text-caption-small-caption\" style=\"text-align: right\">sazba</div>\r\n                                ");
            builder.AddMarkupContent(185, "<div class=\"grid-text-caption-small-caption\" style=\"text-align: right\">základ</div>\r\n                                ");
            builder.AddMarkupContent(186, "<div class=\"grid-text-caption-small-caption\" style=\"text-align: right\">DPH</div>\r\n                                ");
            builder.AddMarkupContent(187, "<div class=\"grid-text-caption-small-caption\" style=\"text-align: right\">včetně DPH</div>");

            // Running totals for the summary row. They are summed from the parsed rows, not read
            // from the document.
            decimal sumZaklad = 0;
            decimal sumDPH = 0;
            decimal sumCelkem = 0;
            string cellStyle = "text-align: right; font-size: 0.9em;";
            // Reads back the string ParseData built. The '|' character separates rows and ';'
            // separates rate, base and VAT. RemoveEmptyEntries makes an empty builder produce no
            // rows, so only the totals row with zeros appears. For example,
            // "21;1000;210|12;500;60" gives rows of 1,210.00 and 560.00 and totals of 1,500.00,
            // 270.00 and 1,770.00.
            foreach (string radek in sbDPHTabulka.ToString().Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] hodnoty = radek.Split(';');
                decimal radekCelkem = 0;

                // The values were written with XmlConvert.ToString, so XmlConvert.ToDecimal parses
                // them with '.' as the decimal separator whatever the current culture. The rate is
                // shown with N0, so a fractional rate is displayed rounded to a whole number.
                decimal hodnota = XmlConvert.ToDecimal(hodnoty[0]);
                builder.OpenElement(188, "div");
                builder.AddAttribute(189, "style", cellStyle);
                builder.AddContent(190, hodnota.ToString("N0"));
                builder.AddContent(191, " %");
                builder.CloseElement();

                hodnota = XmlConvert.ToDecimal(hodnoty[1]);
                builder.OpenElement(192, "div");
                builder.AddAttribute(193, "style", cellStyle);
                builder.AddContent(194, hodnota.ToString("N2"));
                builder.CloseElement();
                // The row total including VAT is computed here as base plus VAT. The document has
                // no such per-rate value in the string.
                radekCelkem += hodnota;
                sumZaklad += hodnota;

                hodnota = XmlConvert.ToDecimal(hodnoty[2]);
                builder.OpenElement(195, "div");
                builder.AddAttribute(196, "style", cellStyle);
                builder.AddContent(197, hodnota.ToString("N2"));
                builder.CloseElement();
                radekCelkem += hodnota;
                sumDPH += hodnota;

                builder.OpenElement(198, "div");
                builder.AddAttribute(199, "style", cellStyle);
                builder.AddContent(200, radekCelkem.ToString("N2"));
                builder.CloseElement();
                sumCelkem += radekCelkem;
            }
            // The separator spans all four columns and is followed by the "celkem" row of summed
            // base, VAT and total.
            builder.AddMarkupContent(201, separatorMarkup);
            builder.OpenElement(202, "div");
            builder.AddAttribute(203, "style", cellStyle);
            builder.AddContent(204, "celkem");
            builder.CloseElement();
            builder.OpenElement(205, "div");
            builder.AddAttribute(206, "style", cellStyle);
            builder.AddContent(207, sumZaklad.ToString("N2"));
            builder.CloseElement();
            builder.OpenElement(208, "div");
            builder.AddAttribute(209, "style", cellStyle);
            builder.AddContent(210, sumDPH.ToString("N2"));
            builder.CloseElement();
            builder.OpenElement(211, "div");
            builder.AddAttribute(212, "style", cellStyle);
            builder.AddContent(213, sumCelkem.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // poznamka
        if (!string.IsNullOrEmpty(poznamka))
        {
            // The note panel is emitted only when ParseData found a non-empty note.
            // FakturaVystavena never has one here.
            builder.OpenElement(214, "div");
            builder.AddAttribute(215, "style", widePanelStyle);
            builder.OpenElement(216, "div");
            builder.AddAttribute(217, "class", "grid-container");
            builder.AddAttribute(218, "style", singleColumnGridStyle);
            builder.AddMarkupContent(219, "<div class=\"groupbox-caption\">Poznámka</div>\r\n                                ");
            builder.OpenElement(220, "div");
            builder.AddAttribute(221, "style", "overflow: auto;");
            builder.AddContent(222, poznamka);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // text pred cenami
        if (!string.IsNullOrEmpty(textPredCenami))
        {
            // The text before prices is read from "invoiceTextBeforePrices" for issued invoices
            // and from "textBeforePrices" for the other types that read it.
            builder.OpenElement(223, "div");
            builder.AddAttribute(224, "style", widePanelStyle);
            builder.OpenElement(225, "div");
            builder.AddAttribute(226, "class", "grid-container");
            builder.AddAttribute(227, "style", singleColumnGridStyle);
            builder.AddMarkupContent(228, "<div class=\"groupbox-caption\">Text před cenami</div>\r\n                              ");
            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "style", "overflow: auto;");
            builder.AddContent(231, textPredCenami);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        // Closes the flex container of the header panels. The items section that follows sits
        // directly in the single-column card grid.
        builder.CloseElement();

        builder.AddMarkupContent(232, "\r\n\r\n                  <div style=\"height:8px;\"></div>\r\n\r\n                  ");
        builder.AddMarkupContent(233, "<div><div class=\"control-caption-headline\">Položky</div></div>\r\n\r\n                  <div style=\"height:8px;\"></div>");

        // The items area has two modes. With no selected item it lists all items. Once an item is
        // clicked, only that item's detail panel is shown in place of the list.
        if (currentDetailPolozka == null)
        {
            // seznam polozek se strídáním barvy radku
            int radekIndex = 1;
            // Items are sorted by Poradi, the "sequence" value. radekIndex alternates the row
            // class: the first item raises it to 2 and gets "list-grid-record2", the second raises
            // it to 3, which resets to 1 for "list-grid-record", and so on.
            foreach (PolozkaDokladuList polozka in polozky.OrderBy(x => x.Poradi))
            {
                radekIndex++;
                if (radekIndex > 2) radekIndex = 1;
                string radekClass = radekIndex == 2 ? "list-grid-record2" : "list-grid-record";

                builder.OpenElement(234, "div");
                builder.AddAttribute(235, "class", radekClass);
                // The lambda captures the foreach variable, which C# creates anew for each
                // iteration, so each row opens its own item. An EventCallback created with this as
                // receiver also makes Blazor re-render this component after the click.
                builder.AddAttribute(236, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PolozkaDetailClick(polozka)));
                builder.OpenElement(237, "div");
                builder.AddAttribute(238, "class", "grid-container");
                // Three columns: price (45%), quantity (45%) and unit (10%). The first row uses
                // all three for the "n. description" heading.
                builder.AddAttribute(239, "style", "display: grid; grid-gap: 1px; grid-template-columns: 45% 45% 10%; grid-template-rows: auto;");
                builder.OpenElement(240, "div");
                builder.AddAttribute(241, "style", "grid-column: 1 / span 3;color: gold;");
                builder.AddContent(242, polozka.Poradi);
                builder.AddContent(243, ". ");
                builder.AddContent(244, polozka.Popis);
                builder.CloseElement();
                builder.AddMarkupContent(245, "\r\n\r\n                      ");
                builder.AddMarkupContent(246, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Cena za mj</div>\r\n                      ");
                builder.AddMarkupContent(247, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Počet mj</div>\r\n                      ");
                builder.AddMarkupContent(248, "<div class=\"list-grid-record-small-caption\" style=\"margin-left: 4px;\">Mj</div>");

                // The unit price is followed by the currency and the human-readable price type,
                // both set in a small caption span after the number.
                string typCeny = BaseApplication.GetTypCenyHumanName(polozka.TypCeny);
                string cena = polozka.CenaMJ.ToString("N2");
                // The same masking rule as the document total, so item prices cannot expose a
                // hidden purchase total.
                if (nakupniDoklad && HideNakupniCena) cena = hiddenPrice;

                builder.OpenElement(249, "div");
                builder.AddAttribute(250, "style", "text-align: right;");
                builder.AddContent(251, cena);
                builder.AddContent(252, " ");
                builder.OpenElement(253, "span");
                builder.AddAttribute(254, "class", "list-grid-record-small-caption");
                builder.AddAttribute(255, "style", "color: inherit;");
                builder.AddContent(256, mena);
                builder.AddContent(257, " ");
                builder.AddContent(258, typCeny);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(259, "\r\n                       ");
                builder.OpenElement(260, "div");
                builder.AddAttribute(261, "style", "text-align: right;");
                // The quantity is always shown with two decimals and is never masked.
                builder.AddContent(262, polozka.PocetMJ.ToString("N2"));
                builder.CloseElement();
                builder.AddMarkupContent(263, "\r\n                       ");
                builder.OpenElement(264, "div");
                builder.AddAttribute(265, "style", "margin-left: 4px;");
                builder.AddContent(266, polozka.TextMJ);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            // detail vybrane polozky
            PolozkaDokladuList detail = currentDetailPolozka;

            // The detail view reuses the list row layout for the heading and price row, then adds
            // a nested key/value grid. It reads from a local copy of currentDetailPolozka.
            builder.OpenElement(267, "div");
            builder.AddAttribute(268, "style", widePanelStyle);
            builder.OpenElement(269, "div");
            builder.AddAttribute(270, "class", "grid-container");
            builder.AddAttribute(271, "style", singleColumnGridStyle);
            builder.OpenElement(272, "div");
            builder.AddAttribute(273, "class", "groupbox-caption");
            builder.OpenElement(274, "button");
            builder.AddAttribute(275, "style", "background-color: #0086b3;");
            builder.AddAttribute(276, "class", "card-button");
            // Calls PolozkaDetailCloseClick, which clears the selection so the next render goes
            // back to the item list.
            builder.AddAttribute(277, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PolozkaDetailCloseClick));
            builder.AddMarkupContent(278, "Zavřít detail položky");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(279, "\r\n\r\n\r\n                       ");
            builder.OpenElement(280, "div");
            builder.AddAttribute(281, "class", "grid-container");
            builder.AddAttribute(282, "style", "display: grid; grid-gap: 1px; grid-template-columns: 45% 45% 10%; grid-template-rows: auto;");
            builder.OpenElement(283, "div");
            builder.AddAttribute(284, "style", "grid-column: 1 / span 3;color: gold;");
            builder.AddContent(285, detail.Poradi);
            builder.AddContent(286, ". ");
            builder.AddContent(287, detail.Popis);
            builder.CloseElement();
            builder.AddMarkupContent(288, "\r\n\r\n                      ");
            builder.AddMarkupContent(289, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Cena za mj</div>\r\n                      ");
            builder.AddMarkupContent(290, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Počet mj</div>\r\n                      ");
            builder.AddMarkupContent(291, "<div class=\"list-grid-record-small-caption\">Mj</div>");

            string typCeny = BaseApplication.GetTypCenyHumanName(detail.TypCeny);
            string cena = detail.CenaMJ.ToString("N2");
            // Masked under the same condition as the list, so opening an item's detail does not
            // reveal a hidden price.
            if (nakupniDoklad && HideNakupniCena) cena = hiddenPrice;

            builder.OpenElement(292, "div");
            builder.AddAttribute(293, "style", "text-align: right;");
            builder.AddContent(294, cena);
            builder.AddContent(295, " ");
            builder.OpenElement(296, "span");
            builder.AddAttribute(297, "class", "list-grid-record-small-caption");
            builder.AddAttribute(298, "style", "color: inherit;");
            builder.AddContent(299, mena);
            builder.AddContent(300, " ");
            builder.AddContent(301, typCeny);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(302, "\r\n                       ");
            builder.OpenElement(303, "div");
            builder.AddAttribute(304, "style", "text-align: right;");
            builder.AddContent(305, detail.PocetMJ.ToString("N2"));
            builder.CloseElement();
            builder.AddMarkupContent(306, "\r\n                       ");
            builder.OpenElement(307, "div");
            builder.AddAttribute(308, "style", "margin-left: 4px;");
            builder.AddContent(309, detail.TextMJ);
            builder.CloseElement();
            builder.AddMarkupContent(310, "\r\n\r\n                       ");
            builder.OpenElement(311, "div");
            builder.AddAttribute(312, "class", "grid-container");
            // Prefixing "grid-column: 1 / span 3;" lets the nested two-column key/value grid span
            // the full width of the three-column detail grid, under the price row.
            builder.AddAttribute(313, "style", "grid-column: 1 / span 3;" + twoColumnGridStyle);
            builder.AddMarkupContent(314, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Sleva</div>\r\n                       ");
            builder.OpenElement(315, "div");
            // The discount is shown with two decimals and a percent sign. The VAT rate below uses
            // N0 like the VAT table.
            builder.AddContent(316, detail.Sleva.ToString("N2"));
            builder.AddContent(317, "%");
            builder.CloseElement();
            builder.AddMarkupContent(318, "\r\n\r\n                       ");
            builder.AddMarkupContent(319, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Sazba DPH</div>\r\n                       ");
            builder.OpenElement(320, "div");
            builder.AddContent(321, detail.SazbaDPH.ToString("N0"));
            builder.AddContent(322, "%");
            builder.CloseElement();
            builder.AddMarkupContent(323, "\r\n\r\n                       ");
            builder.AddMarkupContent(324, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Katalog</div>\r\n                       ");
            builder.OpenElement(325, "div");
            builder.AddContent(326, detail.Katalog);
            builder.CloseElement();
            builder.AddMarkupContent(327, "\r\n\r\n                       ");
            builder.AddMarkupContent(328, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Čárový kód</div>\r\n                       ");
            builder.OpenElement(329, "div");
            builder.AddContent(330, detail.CarovyKod);
            builder.CloseElement();
            builder.AddMarkupContent(331, "\r\n\r\n                       ");
            builder.AddMarkupContent(332, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Zkratka</div>\r\n                       ");
            builder.OpenElement(333, "div");
            builder.AddContent(334, detail.Zkratka);
            builder.CloseElement();
            builder.AddMarkupContent(335, "\r\n\r\n                       ");
            builder.AddMarkupContent(336, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">PLU</div>\r\n                       ");
            builder.OpenElement(337, "div");
            builder.AddContent(338, detail.PLU);
            builder.CloseElement();
            builder.AddMarkupContent(339, "\r\n\r\n                       ");
            builder.AddMarkupContent(340, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Stredisko</div>\r\n                       ");
            builder.OpenElement(341, "div");
            builder.AddContent(342, detail.Stredisko);
            builder.CloseElement();
            builder.AddMarkupContent(343, "\r\n \r\n                       ");
            builder.AddMarkupContent(344, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Zakazka</div>\r\n                       ");
            builder.OpenElement(345, "div");
            builder.AddContent(346, detail.Zakazka);
            builder.CloseElement();
            builder.AddMarkupContent(347, "\r\n\r\n                       ");
            builder.AddMarkupContent(348, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Činnost</div>\r\n                       ");
            builder.OpenElement(349, "div");
            builder.AddContent(350, detail.Cinnost);
            builder.CloseElement();
            builder.AddMarkupContent(351, "\r\n\r\n                       ");
            builder.AddMarkupContent(352, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Poznámka</div>\r\n                       ");
            builder.OpenElement(353, "div");
            builder.AddAttribute(354, "style", "overflow: auto;");
            builder.AddContent(355, detail.Poznamka);
            builder.CloseElement();
            // Closes the nested key/value grid, the three-column grid, the single-column grid and
            // the wide panel, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // text za cenami
        builder.OpenElement(356, "div");
        // The flex container is emitted every time, and its panel only when the text after prices
        // is non-empty. An empty document still leaves an empty container.
        builder.AddAttribute(357, "class", "flex-container");
        if (!string.IsNullOrEmpty(textZaCenami))
        {
            builder.AddMarkupContent(358, "<div style=\"height:8px;\"></div>");
            builder.OpenElement(359, "div");
            builder.AddAttribute(360, "style", widePanelStyle);
            builder.OpenElement(361, "div");
            builder.AddAttribute(362, "class", "grid-container");
            builder.AddAttribute(363, "style", singleColumnGridStyle);
            builder.AddMarkupContent(364, "<div class=\"groupbox-caption\">Text za cenami</div>\r\n                            ");
            builder.OpenElement(365, "div");
            builder.AddAttribute(366, "style", "overflow: auto;");
            builder.AddContent(367, textZaCenami);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        // A fixed 500px paragraph adds blank space below the card's last content. The three
        // CloseElement calls after it close the grid, the content and the modal window opened at
        // the start.
        builder.AddMarkupContent(368, "\r\n                 \r\n\r\n\r\n                <p style=\"height: 500px\"></p>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Inicializace
    /// </summary>
    /// <returns></returns>
    protected override async Task OnInitializedAsync()
    {
        // Set to false before the await, so any render triggered while base.OnInitializedAsync is
        // pending hits the early return in BuildRenderTree.
        blazorParametrLoaded = false;
        await base.OnInitializedAsync();
        // parsni data
        ParseData();
        // Set only after ParseData returns. If ParseData throws, the flag stays false and the card
        // stays blank.
        blazorParametrLoaded = true;
    }

    /// <summary>
    /// Parsne data dokladu
    /// </summary>
    private void ParseData()
    {
        // inicializace
        dobropis = false;
        // Resets the invoice-specific flags and the remaining amount. Non-invoice types never set
        // them, so these values are what they keep.
        storno = false;
        druhFakturyType = DruhFakturyTypeEnum.Normalni;
        zbyvaUhradit = 0;
        // je cizi mena?
        isCiziMena = true;
        // vrat menu
        mena = BaseApplication.GetJTokenStringValue(Document, "currency.code");
        // An empty "currency.code" means the home currency. In that case isCiziMena becomes false,
        // and every amount key switches to its "Hc" variant (amountToPayHc, totalWithVatHc,
        // vatRateSummaryHc, unitPriceHc).
        if (string.IsNullOrEmpty(mena))
        {
            // The null-forgiving operator only silences the compiler. LoginInfo must be set before
            // this card initializes, or this line throws.
            mena = BaseApplication.LoginInfo!.SymbolDomaciMeny;
            // neni cizi mena
            isCiziMena = false;
        }

        // text titulku
        switch (MoneyModuleType)
        {
            // Sales-side types get the customer label and purchase-side types the supplier label.
            // A type not listed leaves odberatelDodavatelCaption at its current value.
            case MoneyModuleTypeEnum.FakturaVystavena:
            case MoneyModuleTypeEnum.ObjednavkaPrijata:
            case MoneyModuleTypeEnum.NabidkaVystavena:
            case MoneyModuleTypeEnum.PoptavkaPrijata:
            case MoneyModuleTypeEnum.Prodejka:
            case MoneyModuleTypeEnum.DodaciListVystaveny:
                odberatelDodavatelCaption = "Odběratel";
                break;
            case MoneyModuleTypeEnum.FakturaPrijata:
            case MoneyModuleTypeEnum.ObjednavkaVystavena:
            case MoneyModuleTypeEnum.NabidkaPrijata:
            case MoneyModuleTypeEnum.PoptavkaVystavena:
            case MoneyModuleTypeEnum.DodaciListPrijaty:
                odberatelDodavatelCaption = "Dodavatel";
                break;
        }

        // je zalohova faktura
        isZalohovaFaktura = false;
        // popiska doklad
        if ((MoneyModuleType == MoneyModuleTypeEnum.FakturaVystavena) || (MoneyModuleType == MoneyModuleTypeEnum.FakturaPrijata))
        {
            // dobropis
            dobropis = BaseApplication.GetJTokenStringValue(Document, "isCreditNote") == "true";
            // storno
            storno = BaseApplication.GetJTokenStringValue(Document, "cancel") != "WITHOUT_CANCEL";
            // druh faktury
            switch (BaseApplication.GetJTokenStringValue(Document, "invoiceType"))
            {
                // Only invoices reach this switch. An unlisted "invoiceType" value leaves
                // druhFakturyType at Normalni from the reset above and leaves detailCaption
                // unchanged.
                case "NORMAL":
                    druhFakturyType = DruhFakturyTypeEnum.Normalni;
                    detailCaption = MoneyModuleType == MoneyModuleTypeEnum.FakturaVystavena ? "Detail faktury vystavené" : "Detail faktury přijaté";
                    break;
                // All four advance and proforma variants share one branch. Setting
                // isZalohovaFaktura here later makes ParseData read items from "proformaItems"
                // instead of "items".
                case "ADVANCE":
                case "OLD_ADVANCE":
                case "PROFORMA":
                case "OLD_PROFORMA":
                    druhFakturyType = DruhFakturyTypeEnum.Zalohova;
                    detailCaption = MoneyModuleType == MoneyModuleTypeEnum.FakturaVystavena ? "Detail zálohové faktury vystavené" : "Detail zálohové faktury přijaté";
                    isZalohovaFaktura = true;
                    break;
                case "TAX_DOCUMENT":
                    druhFakturyType = DruhFakturyTypeEnum.DanDoklPrijPlat;
                    detailCaption = MoneyModuleType == MoneyModuleTypeEnum.FakturaVystavena ? "Detail vystaveného daň. dokladu k přij. platbě" : "Detail přijatého daň. dokladu k přij. platbě";
                    break;
            }
        }
        else
        {
            // Non-invoice types get a fixed caption per module type, and there is no document-kind
            // lookup in the JSON.
            switch (MoneyModuleType)
            {
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                    detailCaption = "Detail objednávky vystavené";
                    break;
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                    detailCaption = "Detail objednávky přijaté";
                    break;
                case MoneyModuleTypeEnum.NabidkaVystavena:
                    detailCaption = "Detail nabídky vystavené";
                    break;
                case MoneyModuleTypeEnum.NabidkaPrijata:
                    detailCaption = "Detail nabídky přijaté";
                    break;
                case MoneyModuleTypeEnum.PoptavkaVystavena:
                    detailCaption = "Detail poptávky vystavené";
                    break;
                case MoneyModuleTypeEnum.PoptavkaPrijata:
                    detailCaption = "Detail poptávky přijaté";
                    break;
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                    detailCaption = "Detail dodacího listu vystaveného";
                    break;
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    detailCaption = "Detail dodacího listu přijatého";
                    break;
                case MoneyModuleTypeEnum.Prodejka:
                    detailCaption = "Detail prodejky";
                    break;
            }
        }
        // dobropisy a storno
        if (dobropis == true)
        {
            // A credit note replaces the whole caption, including any advance or tax document
            // wording. The ternary tests only FakturaVystavena, and dobropis can only be true for
            // invoices, so FakturaPrijata gets the received wording.
            detailCaption = MoneyModuleType == MoneyModuleTypeEnum.FakturaVystavena ? "Detail vystaveného dobropisu" : "Detail přijatého dobropisu";
        }
        if (storno == true)
        {
            // Applied after the credit-note override, so a cancelled credit note reads as the
            // credit-note caption plus " (storno)". storno is true for any "cancel" value other
            // than "WITHOUT_CANCEL".
            detailCaption = detailCaption + " (storno)";
        }

        // cislo dokladu
        cisloDokladu = BaseApplication.GetJTokenStringValue(Document, "documentNumber");
        // popis dokladu
        popisDokladu = BaseApplication.GetJTokenStringValue(Document, "description");
        // dodatecne dokladu
        switch (MoneyModuleType)
        {
            // FAKTURA VYSTAVENA
            case MoneyModuleTypeEnum.FakturaVystavena:
                // cislo objednavky
                cisloObjednavky = BaseApplication.GetJTokenStringValue(Document, "orderNumber");
                // zpusob dopravy
                zpDopravy = BaseApplication.GetJTokenStringValue(Document, "shippingMethod");
                // KONCOVY PRIJEMCE
                konPrij_Nazev = BaseApplication.GetJTokenStringValue(Document, "deliveryAddress.address.name");
                // The delivery address is read for issued invoices. Among the other types, only
                // the order/offer/inquiry group also reads it.
                konPrij_Ulice = BaseApplication.GetJTokenStringValue(Document, "deliveryAddress.address.street");
                konPrij_Misto = BaseApplication.GetJTokenStringValue(Document, "deliveryAddress.address.municipality");
                // poznamky
                hraditNa = BaseApplication.GetJTokenStringValue(Document, "payOn.shortCut");
                textPredCenami = BaseApplication.GetJTokenStringValue(Document, "invoiceTextBeforePrices");
                // Issued invoices use the "invoiceText..." keys for the free texts. Every other
                // type that has them uses "textBeforePrices" and "textBehindPrices".
                textZaCenami = BaseApplication.GetJTokenStringValue(Document, "invoiceTextBehindPrices");
                // splatnost a vyrizeni
                datumSplatnostiVyrizeni = BaseApplication.GetJTokenDateTimeValue(Document, "dateOfMaturity");
                // konecna cena
                celkemSDPH = isCiziMena ? BaseApplication.GetJTokenDecimalValue(Document, "amountToPay") : BaseApplication.GetJTokenDecimalValue(Document, "amountToPayHc");
                // zbyva uhradit
                zbyvaUhradit = isCiziMena ? BaseApplication.GetJTokenDecimalValue(Document, "remainingAmountToPay") : BaseApplication.GetJTokenDecimalValue(Document, "remainingAmountToPayHc");
                break;
            // Received invoices read no shipping method and no delivery address, so those cells
            // stay empty. They are the only invoice type that reads a note.
            case MoneyModuleTypeEnum.FakturaPrijata:
                // prijaty doklad
                prijatyDoklad = BaseApplication.GetJTokenStringValue(Document, "receivedDocumentNumber");
                // poznamky
                hraditNa = BaseApplication.GetJTokenStringValue(Document, "payFrom.shortCut");
                poznamka = BaseApplication.GetJTokenStringValue(Document, "note");
                // splatnost a vyrizeni
                datumSplatnostiVyrizeni = BaseApplication.GetJTokenDateTimeValue(Document, "dateOfMaturity");
                // konecna cena
                celkemSDPH = isCiziMena ? BaseApplication.GetJTokenDecimalValue(Document, "amountToPay") : BaseApplication.GetJTokenDecimalValue(Document, "amountToPayHc");
                // zbyva uhradit
                zbyvaUhradit = isCiziMena ? BaseApplication.GetJTokenDecimalValue(Document, "remainingAmountToPay") : BaseApplication.GetJTokenDecimalValue(Document, "remainingAmountToPayHc");
                break;
            // These three types read "dateOfSettled" instead of a maturity date and "totalWithVat"
            // instead of "amountToPay". They have no remaining amount, so zbyvaUhradit stays 0.
            case MoneyModuleTypeEnum.ObjednavkaPrijata:
            case MoneyModuleTypeEnum.NabidkaVystavena:
            case MoneyModuleTypeEnum.PoptavkaPrijata:
                // prijaty doklad
                prijatyDoklad = BaseApplication.GetJTokenStringValue(Document, "receivedDocumentNumber");
                // zpusob dopravy
                zpDopravy = BaseApplication.GetJTokenStringValue(Document, "shippingMethod");
                // KONCOVY PRIJEMCE
                konPrij_Nazev = BaseApplication.GetJTokenStringValue(Document, "deliveryAddress.address.name");
                konPrij_Ulice = BaseApplication.GetJTokenStringValue(Document, "deliveryAddress.address.street");
                konPrij_Misto = BaseApplication.GetJTokenStringValue(Document, "deliveryAddress.address.municipality");
                // poznamky
                poznamka = BaseApplication.GetJTokenStringValue(Document, "note");
                textPredCenami = BaseApplication.GetJTokenStringValue(Document, "textBeforePrices");
                textZaCenami = BaseApplication.GetJTokenStringValue(Document, "textBehindPrices");
                // splatnost a vyrizeni
                datumSplatnostiVyrizeni = BaseApplication.GetJTokenDateTimeValue(Document, "dateOfSettled");
                // konecna cena
                celkemSDPH = isCiziMena ? BaseApplication.GetJTokenDecimalValue(Document, "totalWithVat") : BaseApplication.GetJTokenDecimalValue(Document, "totalWithVatHc");
                break;
            // Same keys as the previous group except the delivery address, which these
            // purchase-side types never read.
            case MoneyModuleTypeEnum.ObjednavkaVystavena:
            case MoneyModuleTypeEnum.NabidkaPrijata:
            case MoneyModuleTypeEnum.PoptavkaVystavena:
                // prijaty doklad
                prijatyDoklad = BaseApplication.GetJTokenStringValue(Document, "receivedDocumentNumber");
                // zpusob dopravy
                zpDopravy = BaseApplication.GetJTokenStringValue(Document, "shippingMethod");
                // poznamky
                poznamka = BaseApplication.GetJTokenStringValue(Document, "note");
                textPredCenami = BaseApplication.GetJTokenStringValue(Document, "textBeforePrices");
                textZaCenami = BaseApplication.GetJTokenStringValue(Document, "textBehindPrices");
                // splatnost a vyrizeni
                datumSplatnostiVyrizeni = BaseApplication.GetJTokenDateTimeValue(Document, "dateOfSettled");
                // konecna cena
                celkemSDPH = isCiziMena ? BaseApplication.GetJTokenDecimalValue(Document, "totalWithVat") : BaseApplication.GetJTokenDecimalValue(Document, "totalWithVatHc");
                break;
            // Stock documents read the linked invoice number but no date other than the issue
            // date. datumSplatnostiVyrizeni keeps its default, which BuildRenderTree never shows
            // for these types.
            case MoneyModuleTypeEnum.Prodejka:
            case MoneyModuleTypeEnum.DodaciListVystaveny:
            case MoneyModuleTypeEnum.DodaciListPrijaty:
                // prijaty doklad
                prijatyDoklad = BaseApplication.GetJTokenStringValue(Document, "receivedDocumentNumber");
                // cislo faktury
                cisloFaktury = BaseApplication.GetJTokenStringValue(Document, "invoiceDocumentNumber");
                // poznamky
                poznamka = BaseApplication.GetJTokenStringValue(Document, "note");
                textPredCenami = BaseApplication.GetJTokenStringValue(Document, "textBeforePrices");
                textZaCenami = BaseApplication.GetJTokenStringValue(Document, "textBehindPrices");
                // konecna cena
                celkemSDPH = isCiziMena ? BaseApplication.GetJTokenDecimalValue(Document, "totalWithVat") : BaseApplication.GetJTokenDecimalValue(Document, "totalWithVatHc");
                break;
        }

        // var symbol
        varSymbol = BaseApplication.GetJTokenStringValue(Document, "variableSymbol");
        // zpusob platby
        zpPlatby = BaseApplication.GetJTokenStringValue(Document, "paymentMethod");
        // datum vystaveni
        datumVystaveni = BaseApplication.GetJTokenDateTimeValue(Document, "dateOfIssue");
        // stredisko
        stredisko = BaseApplication.GetJTokenStringValue(Document, "centre.shortCut");
        // zakazka
        zakazka = BaseApplication.GetJTokenStringValue(Document, "jobOrder.shortCut");
        // cinnost
        cinnost = BaseApplication.GetJTokenStringValue(Document, "operation.shortCut");
        // odberatel/dodavatel
        odbDod_ICO = BaseApplication.GetJTokenStringValue(Document, "partnerAddress.identificationNumber");
        odbDod_DIC = BaseApplication.GetJTokenStringValue(Document, "partnerAddress.vatIdentificationNumber");
        // The name, street and municipality come from "businessAddress", while the phone and
        // e-mail come from "company" under the same partner.
        odbDod_Nazev = BaseApplication.GetJTokenStringValue(Document, "partnerAddress.businessAddress.name");
        odbDod_Ulice = BaseApplication.GetJTokenStringValue(Document, "partnerAddress.businessAddress.street");
        odbDod_Misto = BaseApplication.GetJTokenStringValue(Document, "partnerAddress.businessAddress.municipality");
        odbDod_Telefon = BaseApplication.GetJTokenStringValue(Document, "partnerAddress.company.phoneNumber");
        odbDod_Email = BaseApplication.GetJTokenStringValue(Document, "partnerAddress.company.email");
        // kdo vystavil
        vystavil = BaseApplication.GetJTokenStringValue(Document, "issuedUser");

        // kurz
        kurz = BaseApplication.GetJTokenDecimalValue(Document, "exchangeRate");
        // dph tabulka
        sbDPHTabulka = new StringBuilder();
        // Each VAT summary entry becomes one "rate;base;vat" segment. Home-currency documents read
        // "vatRateSummaryHc". A new StringBuilder is assigned first, so the summary is rebuilt
        // from scratch each time ParseData runs.
        foreach (JToken vatRate in Document.SelectTokens(isCiziMena ? "vatRateSummary[*]" : "vatRateSummaryHc[*]"))
        {
            // The '|' is added only between segments, checked by whether the builder already has
            // text. For example, two rates give "21;1000;210|12;500;60", with no leading or
            // trailing bar.
            if (!string.IsNullOrEmpty(sbDPHTabulka.ToString())) sbDPHTabulka.Append("|");
            // XmlConvert.ToString writes decimals in invariant form with '.' as the separator. The
            // values then never contain ';' or '|', and BuildRenderTree can read them back with
            // XmlConvert.ToDecimal.
            sbDPHTabulka.Append(String.Format("{0};{1};{2}",
                             XmlConvert.ToString(BaseApplication.GetJTokenDecimalValue(vatRate, "vatRate")),
                             XmlConvert.ToString(BaseApplication.GetJTokenDecimalValue(vatRate, "totalWithoutVat")),
                             XmlConvert.ToString(BaseApplication.GetJTokenDecimalValue(vatRate, "totalVat"))));
        }


        // polozky v dokladu
        String polozkyPath = string.Empty;
        // Delivery notes and Prodejka keep their lines under "stockItems". All other types use the
        // invoice or order item arrays.
        if ((MoneyModuleType == MoneyModuleTypeEnum.DodaciListVystaveny) || (MoneyModuleType == MoneyModuleTypeEnum.DodaciListPrijaty) || (MoneyModuleType == MoneyModuleTypeEnum.Prodejka))
        {
            polozkyPath = "stockItems";
        }
        else
        {
            // Advance and proforma invoices read "proformaItems". Every other invoice and every
            // order, offer and inquiry reads "items".
            polozkyPath = isZalohovaFaktura ? "proformaItems" : "items";
        }
        // Each array element becomes one PolozkaDokladuList appended to polozky. The list is not
        // cleared here, which relies on ParseData running once per component instance, as
        // OnInitializedAsync does.
        foreach (JToken item in Document.SelectTokens(string.Format("{0}[*]", polozkyPath)))
        {

            PolozkaDokladuList polozka = new PolozkaDokladuList();
            polozka.Poradi = BaseApplication.GetJTokenIntegerValue(item, "sequence");
            // The unit price follows the same currency rule as the totals: "unitPrice" for
            // foreign-currency documents and "unitPriceHc" otherwise.
            polozka.CenaMJ = BaseApplication.GetJTokenDecimalValue(item, isCiziMena ? "unitPrice" : "unitPriceHc");
            polozka.Sleva = BaseApplication.GetJTokenDecimalValue(item, "discountPercentage");
            polozka.SazbaDPH = BaseApplication.GetJTokenDecimalValue(item, "vatRate");
            // The raw "priceType" string is converted by GetPriceTypeFromGraphQLValue.
            // BuildRenderTree later turns the result back into display text with
            // GetTypCenyHumanName.
            polozka.TypCeny = BaseApplication.GetPriceTypeFromGraphQLValue(BaseApplication.GetJTokenStringValue(item, "priceType"));
            polozka.Popis = BaseApplication.GetJTokenStringValue(item, "description");
            polozka.CarovyKod = BaseApplication.GetJTokenStringValue(item, "barCode");
            polozka.Katalog = BaseApplication.GetJTokenStringValue(item, "catalogue");
            polozka.Zkratka = BaseApplication.GetJTokenStringValue(item, "shortCut");
            polozka.PLU = BaseApplication.GetJTokenStringValue(item, "plu");
            polozka.Poznamka = BaseApplication.GetJTokenStringValue(item, "note");
            polozka.Stredisko = BaseApplication.GetJTokenStringValue(item, "centre.shortCut");
            polozka.Zakazka = BaseApplication.GetJTokenStringValue(item, "jobOrder.shortCut");
            polozka.Cinnost = BaseApplication.GetJTokenStringValue(item, "operation.shortCut");
            polozka.TextMJ = BaseApplication.GetJTokenStringValue(item, "amountUnit");
            // The quantity and unit text are read per item. BuildRenderTree shows the quantity
            // with two decimals next to its unit.
            polozka.PocetMJ = BaseApplication.GetJTokenDecimalValue(item, "amount");
            polozky.Add(polozka);
        }
    }

    /// <summary>
    /// Kliknuti na detail polozky
    /// </summary>
    /// <param name="CurrentDetailPolozka"></param>
    private void PolozkaDetailClick(PolozkaDokladuList? CurrentDetailPolozka)
    {
        // Storing the clicked item switches the next render to the detail branch. StateHasChanged
        // asks Blazor to render this component again.
        currentDetailPolozka = CurrentDetailPolozka;
        StateHasChanged();
    }

    /// <summary>
    /// Uzavre detail polozky
    /// </summary>
    private void PolozkaDetailCloseClick()
    {
        // Clearing the selection makes the next render list all items again, in sequence order.
        currentDetailPolozka = null;
        StateHasChanged();
    }
}
