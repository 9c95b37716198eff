/*
 * Shows a paged, searchable list of warehouse stock records from a local SQLite table and keeps
 * that table in step with a remote GraphQL service. OnInitializedAsync restores saved return
 * state, loads the local warehouse and group lists and the filter, reads the first page and may
 * start an automatic update. BuildRenderTree then draws the list and any pop-up whose Show flag is
 * on. MakeUpdate refreshes warehouses and groups, then pages through stock changes per selected
 * warehouse and upserts them. Setting pageCount to -1 makes the next GetData recount rows.
 */
using MiniFrameS3.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using static MiniFrameS3.Components.Shared.Common;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Data.Sqlite;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Xml;
using System.Text.Json.Nodes;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Animations;
namespace MiniFrameS3.Components.Pages;

/// <summary>
/// Reached at /warehousestockslist. LoadCallBackProperty compares a returning CallBackObject's
/// BackObject with this same path.
/// </summary>
[Route("/warehousestockslist")]
public class WarehouseStocksList : BaseAppPage
{
    /// <summary>
    /// Rows of the page now shown. GetData replaces this with a new list on each read, holding at
    /// most MaxCountInPage rows because of the query's LIMIT.
    /// </summary>
    private List<SkladoveZasobyList> skladoveZasobyList = new List<SkladoveZasobyList>();
    /// <summary>
    /// Copied from the stored FirstUpdate setting. While true, the FirstUpdateInfo panel replaces
    /// navbar and grid, and CheckAutoUpdate does nothing.
    /// </summary>
    bool showFirstUpdateInfo = false;
    /// <summary>
    /// Detail of the clicked stock, the first item of data.warehouseStocks.items, handed to
    /// WarehouseStocksCard. A null after a lookup means the service no longer returns that stock.
    /// </summary>
    JToken? warehouseStocksDetail = null;
    /// <summary>
    /// One-based page number. GetSQLOffset turns it, with the page size, into the OFFSET of the
    /// page query.
    /// </summary>
    int pageIndex = 1;
    /// <summary>
    /// Page count for the current keyword and filter, or -1 for unknown. GetData runs its COUNT
    /// query only while this is -1, so search, filter and update each set it back to -1.
    /// </summary>
    int pageCount = -1;

    /// <summary>
    /// Used here only to call the page script OnScrollEvent, after start-up and after every page
    /// read.
    /// </summary>
    [Inject]
    private IJSRuntime JsRuntime { get; set; }
    /// <summary>
    /// Sends the user to /mainpanel or to a selection page. Every call here passes forceLoad false
    /// and replace false.
    /// </summary>
    [Inject]
    private NavigationManager navManager { get; set; }
    /// <summary>
    /// True while GetData reads. BuildRenderTree then skips navbars and grid but still draws any
    /// open pop-up.
    /// </summary>
    bool loadingData = true;

    /// <summary>
    /// Keyword as typed, without the % wildcards that GetData adds. When it is non-empty the search
    /// button is coloured, and the next click on it clears the search.
    /// </summary>
    string searchKeyword = string.Empty;

    /// <summary>
    /// Each Show flag below turns one pop-up on in BuildRenderTree. Handlers set a flag and either
    /// call StateHasChanged or rely on the re-render Blazor does after an event callback.
    /// </summary>
    public bool ShowSearchWindow { get; set; }
    public bool ShowPageShiftWindow { get; set; }
    public bool ShowOtherFunctionsWindow { get; set; }
    public bool ShowSkladoveZasobyUpdateSettings { get; set; }
    public bool ShowSkladoveZasobyFilter { get; set; }
    /// <summary>
    /// Set only after SetModule accepts EditWarehouseStocksCard. ZasobaDetailCloseClick clears it
    /// after switching the module back.
    /// </summary>
    public bool ShowDetailWindow { get; set; }
    public bool ShowShoppingCart { get; set; }
    public bool ShowShoppingCartItemCard { get; set; }
    /// <summary>
    /// Title of the top navbar. UpdateNavBarCaption rebuilds it with the last update time.
    /// </summary>
    string topNavbarCaption = string.Empty;


    /// <summary>
    /// Copy of the stored last update time, taken by UpdateNavBarCaption. CheckAutoUpdate measures
    /// the auto-update interval from it, so the caption must be refreshed before that check.
    /// </summary>
    DateTime lastDateTimeUpdate = DateTime.MinValue;

    /// <summary>
    /// Holds the saved list filter read by GetData and BuildRenderTree: Sklad,
    /// SkladSkladovaSkupina, OrderField, UseCenaSDPH, UsporneZobrazeni and UseRychleVkladani. Load
    /// must succeed before the first GetData.
    /// </summary>
    SkladoveZasobyFilterWorker filter = new SkladoveZasobyFilterWorker();

    /// <summary>
    /// Warehouses and groups read from the local Sklady and SkladoveSkupiny tables, ordered by
    /// Nazev, and given to the filter window.
    /// </summary>
    List<Sklad>? seznamSkladu;
    List<SkladovaSkupina>? seznamSkupin;
    /// <summary>
    /// Maps "Sklad/Cislo" keys such as "3/12" to group names, so each grid row gets its group name
    /// without a query.
    /// </summary>
    Dictionary<string, string> skupinyDictForRendering = new Dictionary<string, string>();

    /// <summary>
    /// Lists fetched by LoadSkladyAndSkupinyFromMoney. SaveSkladyAndSkupinyToLocalDB walks both, so
    /// they must be filled first, and the update settings window lists these warehouses.
    /// </summary>
    List<Sklad>? seznamSkladuFromMoney;
    List<SkladovaSkupina>? seznamSkupinFromMoney;

    /// <summary>
    /// Cart item prefilled by ZasobaDetailClick in quick-insert mode and opened in
    /// ShoppingCartItemCard as a new item.
    /// </summary>
    ShoppingCartItem? currentShoppingCartItem;
    /// <summary>
    /// Record last clicked in the grid. ShoppingCartItemCardAction reopens its detail when the item
    /// card returns "2".
    /// </summary>
    SkladoveZasobyList? currentRecordDetail;

    /// <summary>
    /// State saved before navigating to a selection page, passed back to ShoppingCartCard on return
    /// and cleared when the cart closes.
    /// </summary>
    string shoppingCallBackData = string.Empty;

    /// <summary>
    /// Builds the page by hand in this order: BaseAppRoutines with no condition, a working
    /// container holding the open pop-ups, then, once data is loaded, the top navbar, the bottom
    /// navbar and one card per record. Sequence numbers belong to source positions, so the
    /// per-record block reuses the same numbers on each pass and rows are matched by position when
    /// the list changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // BaseAppRoutines gets the shared refresh sign and reports main-button clicks, which
        // MainButtonClick handles by number.
        builder.OpenComponent<BaseAppRoutines>(0);
        builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
        builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
        builder.CloseComponent();

        // Until pageIsReady is set at the end of OnInitializedAsync, only BaseAppRoutines renders.
        if (!pageIsReady) return;

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "working-container");

        // Pop-ups come before the list so they still show while loadingData hides the grid.
        // Several can be open at once if their flags are set.
        if (ShowSearchWindow)
        {
            builder.OpenComponent<SearchWindow>(5);
            builder.AddComponentParameter(6, "Caption", "Zadejte hledané slovo");
            builder.AddComponentParameter(7, "SearchAction", EventCallback.Factory.Create<string>(this, SearchAction));
            builder.CloseComponent();
        }
        if (ShowPageShiftWindow)
        {
            builder.OpenComponent<MiniFrameS3.Components.Shared.PageShift>(8);
            // PageShift gets the current position and can jump to the first or last page through
            // GoToStartPage and GoToEndPage.
            builder.AddComponentParameter(9, "CurrentPageIndex", pageIndex);
            builder.AddComponentParameter(10, "CurrentPageCount", pageCount);
            builder.AddComponentParameter(11, "RefreshCurrentPage", EventCallback.Factory.Create<int>(this, RefreshCurrentPage));
            builder.AddComponentParameter(12, "GoToStartPage", EventCallback.Factory.Create<int>(this, GoToStartPage));
            builder.AddComponentParameter(13, "GoToEndPage", EventCallback.Factory.Create<int>(this, GoToEndPage));
            builder.CloseComponent();
        }
        if (ShowOtherFunctionsWindow)
        {
            builder.OpenComponent<PopUpMenu>(14);
            builder.AddComponentParameter(15, "Caption", "Funkce");
            builder.AddComponentParameter(16, "WindowStyle", "height: 180px;");
            // The codes after each label, "1" and "2", are the values OtherFunctionsAction
            // switches on. Both sides must change together.
            builder.AddComponentParameter(17, "MenuRecords", "Nastavení aktualizace;1|Košík;2");
            builder.AddComponentParameter(18, "PopUpMenuAction", EventCallback.Factory.Create<string>(this, OtherFunctionsAction));
            builder.CloseComponent();
        }
        if (ShowSkladoveZasobyUpdateSettings)
        {
            builder.OpenComponent<SkladoveZasobyUpdateSettings>(19);
            builder.AddComponentParameter(20, "ResultAction", EventCallback.Factory.Create<bool>(this, SkladoveZasobyUpdateSettingsAction));
            // The settings window lists warehouses from the service, so ShowUpdateSettings loads
            // seznamSkladuFromMoney before it sets this flag.
            builder.AddComponentParameter(21, "SeznamSkladu", seznamSkladuFromMoney);
            builder.CloseComponent();
        }
        if (ShowSkladoveZasobyFilter)
        {
            builder.OpenComponent<SkladoveZasobyFilter>(22);
            // The filter window uses the local lists loaded at start-up and needs no service call.
            builder.AddComponentParameter(23, "SeznamSkladu", seznamSkladu);
            builder.AddComponentParameter(24, "SeznamSkupin", seznamSkupin);
            builder.AddComponentParameter(25, "ResultAction", EventCallback.Factory.Create<bool>(this, SkladoveZasobyFilterAction));
            builder.CloseComponent();
        }
        if (ShowDetailWindow)
        {
            builder.OpenComponent<WarehouseStocksCard>(26);
            // ResultAction returns an int whose sign carries the favourite toggle; see
            // WarehouseStocksCardAction.
            builder.AddComponentParameter(27, "WarehouseStocks", warehouseStocksDetail);
            builder.AddComponentParameter(28, "CurrentGridRecord", currentRecordDetail);
            builder.AddComponentParameter(29, "ResultAction", EventCallback.Factory.Create<int>(this, WarehouseStocksCardAction));
            builder.CloseComponent();
        }
        if (ShowShoppingCart)
        {
            builder.OpenComponent<ShoppingCartCard>(30);
            builder.AddComponentParameter(31, "ResultAction", EventCallback.Factory.Create<string>(this, ShoppingCartCloseClick));
            // ShoppingCallBackData is filled only when returning from /businessdirectorylist or
            // /documentlist, so the cart can carry on with the saved operation.
            builder.AddComponentParameter(32, "ShoppingCallBackData", shoppingCallBackData);
            builder.AddComponentParameter(33, "KosikID", 0);
            builder.CloseComponent();
        }
        if (ShowShoppingCartItemCard)
        {
            builder.OpenComponent<ShoppingCartItemCard>(34);
            builder.AddComponentParameter(35, "CurrentItem", currentShoppingCartItem);
            // The item card opens as a new, editable item with no price levels. Its
            // ShowDetailZasoba follows quick-insert mode.
            builder.AddComponentParameter(36, "AddNew", true);
            builder.AddComponentParameter(37, "ReadOnlyMode", false);
            builder.AddComponentParameter(38, "CenoveHladiny", (List<CenovaHladinaList>?)null);
            builder.AddComponentParameter(39, "ResultAction", EventCallback.Factory.Create<string>(this, ShoppingCartItemCardAction));
            builder.AddComponentParameter(40, "ShowDetailZasoba", filter.UseRychleVkladani);
            builder.CloseComponent();
        }

        // While loadingData is true, only the pop-ups above are drawn.
        if (!loadingData)
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "top-navbar");
            builder.OpenElement(43, "div");
            builder.AddContent(44, topNavbarCaption);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(45, "<div style=\"height:48px\"></div>");

            // Until a first update has been done, the info panel replaces the bottom navbar and
            // grid, so paging, search and filter are not offered.
            if (showFirstUpdateInfo)
            {
                builder.OpenComponent<FirstUpdateInfo>(46);
                builder.CloseComponent();
            }
            else
            {
                // Bottom navbar: previous, page counter, next, search and filter.
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "bottom-navbar");

                builder.OpenElement(49, "button");
                builder.AddAttribute(50, "id", "bottom-navbar-button-previous");
                // PreviousPage and NextPage ignore clicks at either end and while a download runs.
                builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                builder.AddMarkupContent(52, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/left-arrow.png')\"></span>");
                builder.CloseElement();
                builder.AddMarkupContent(53, " ");

                builder.OpenElement(54, "button");
                builder.AddAttribute(55, "style", "color:gray;");
                builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PageShift));
                // The counter shows pageIndex/pageCount, e.g. "2/5", and clicking it opens the
                // PageShift window.
                builder.AddContent(57, pageIndex);
                builder.AddContent(58, "/");
                builder.AddContent(59, pageCount);
                builder.CloseElement();
                builder.AddMarkupContent(60, " ");

                builder.OpenElement(61, "button");
                builder.AddAttribute(62, "id", "bottom-navbar-button-next");
                builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                builder.AddMarkupContent(64, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/right-arrow.png');\"></span>");
                builder.CloseElement();

                string buttonStyle = string.Empty;
                string iconStyle = "background-image: url('/images/searchbtn.png');margin-right: 12px";
                // An active keyword turns the search button dark orange and swaps its icon,
                // showing that the list is narrowed.
                if (!string.IsNullOrEmpty(searchKeyword))
                {
                    buttonStyle = "color: darkorange;";
                    iconStyle = "background-image: url('/images/search-activebtn.png');margin-right: 12px";
                }
                builder.OpenElement(65, "button");
                builder.AddAttribute(66, "id", "bottom-navbar-button-search");
                builder.AddAttribute(67, "style", buttonStyle);
                builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchClick));
                builder.OpenElement(69, "span");
                builder.AddAttribute(70, "class", "bottom-navbar-button-icon");
                builder.AddAttribute(71, "style", iconStyle);
                builder.CloseElement();
                builder.AddMarkupContent(72, "<span id=\"list-button-search-text\">Najít</span>");
                builder.CloseElement();

                buttonStyle = string.Empty;
                iconStyle = "background-image: url('/images/filterbtn.png');margin-right: 12px";
                // A non-default filter marks the filter button the same way.
                if (!filter.IsDefaultFilter())
                {
                    buttonStyle = "color: darkorange;";
                    iconStyle = "background-image: url('/images/filter-activebtn.png');margin-right: 12px";
                }
                builder.OpenElement(73, "button");
                builder.AddAttribute(74, "id", "bottom-navbar-button-filter");
                builder.AddAttribute(75, "style", buttonStyle);
                builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FilterClick));
                builder.OpenElement(77, "span");
                builder.AddAttribute(78, "class", "bottom-navbar-button-icon");
                builder.AddAttribute(79, "style", iconStyle);
                builder.CloseElement();
                builder.AddMarkupContent(80, "<span id=\"note-list-button-filter-text\">Filtr</span>");
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "grid-container");
                builder.AddAttribute(83, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");

                // rowIndex alternates the row class. It starts at 1, the first row raises it to 2
                // (list-grid-record2), and the second raises it to 3, which wraps to 1
                // (list-grid-record). Rows therefore alternate, starting with list-grid-record2.
                int rowIndex = 1;
                if (skladoveZasobyList != null)
                {
                    foreach (SkladoveZasobyList stockRecord in skladoveZasobyList)
                    {
                        rowIndex++;
                        if (rowIndex > 2) rowIndex = 1;
                        string rowClass = rowIndex == 2 ? "list-grid-record2" : "list-grid-record";

                        builder.OpenElement(84, "div");
                        builder.AddAttribute(85, "class", rowClass);
                        // The lambda captures this pass's stockRecord, so each card opens its own
                        // record. IgnoreRychleVkladani is false, so quick-insert mode applies.
                        builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ZasobaDetailClick(stockRecord, false)));
                        builder.OpenElement(87, "div");
                        builder.AddAttribute(88, "class", "grid-container");
                        builder.AddAttribute(89, "style", "display: grid; grid-gap: 1px; grid-template-columns: 30% 30% 30% 10%; grid-template-rows: auto;");

                        // Favourites get their own icon. GetData also sorts them to the top.
                        string favouriteClass = stockRecord.Oblibena ? "favourite-image" : "mark2-gold-image";
                        builder.OpenElement(90, "div");
                        builder.AddAttribute(91, "style", "grid-column: 1 / span 4;");
                        builder.OpenElement(92, "span");
                        builder.AddAttribute(93, "class", favouriteClass);
                        builder.AddAttribute(94, "style", "margin-right: 5px; margin-top: -3px;");
                        builder.CloseElement();
                        builder.OpenElement(95, "span");
                        builder.AddAttribute(96, "style", "color:gold;");
                        builder.AddContent(97, stockRecord.Popis);
                        builder.CloseElement();
                        builder.CloseElement();

                        // Second line: warehouse number and group name.
                        builder.OpenElement(99, "div");
                        builder.AddAttribute(100, "class", "list-grid-record-small-caption");
                        builder.AddAttribute(101, "style", "grid-column: 1 / span 4;");
                        builder.AddContent(102, "Sklad ");
                        builder.OpenElement(103, "span");
                        builder.AddAttribute(104, "style", "color:#a3a3a3;");
                        builder.AddContent(105, stockRecord.Sklad);
                        builder.CloseElement();
                        builder.AddContent(106, " Skup. ");
                        builder.OpenElement(107, "span");
                        builder.AddAttribute(108, "style", "color:#a3a3a3;");
                        // The group name is looked up by warehouse and group number. An unknown
                        // pair shows as empty.
                        builder.AddContent(109, GetNazevSkupiny(stockRecord));
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.AddMarkupContent(111, "<div class=\"list-grid-record-small-caption\" style=\"grid-column: 1 / span 4;\">Katalog</div>");
                        builder.OpenElement(112, "div");
                        builder.AddAttribute(113, "style", "grid-column: 1 / span 4;");
                        builder.AddContent(114, stockRecord.Katalog);
                        builder.CloseElement();

                        // Stock above zero is shown in coral. Zero or negative stock keeps the
                        // default colour.
                        string stockStyle = stockRecord.Zasoba > 0 ? "color:coral;" : string.Empty;

                        // UsporneZobrazeni shows one price, chosen by UseCenaSDPH, plus stock and
                        // unit. Otherwise the card shows reservation, ordered, stock, unit, VAT
                        // rate, both prices, currency, PLU, Zkratka and barcode, in four columns,
                        // captions above values.
                        if (filter.UsporneZobrazeni)
                        {
                            // The caption follows UseCenaSDPH so it matches the price picked just
                            // below.
                            string priceCaption = filter.UseCenaSDPH ? "Cena s DPH" : "Cena bez DPH";
                            builder.OpenElement(115, "div");
                            builder.AddAttribute(116, "class", "list-grid-record-small-caption");
                            builder.AddAttribute(117, "style", "grid-column: 1 / span 2;text-align: right;");
                            builder.AddContent(118, priceCaption);
                            builder.CloseElement();
                            builder.AddMarkupContent(120, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Stav zásoby</div>");
                            builder.AddMarkupContent(121, "<div class=\"list-grid-record-small-caption\">Mj</div>");

                            // N2 gives two decimals with the current culture's separators, e.g.
                            // 1234.5 prints as 1,234.50 under en-US.
                            string priceText = filter.UseCenaSDPH ? stockRecord.ZaklCenaSDPH.ToString("N2") : stockRecord.ZaklCenaBDPH.ToString("N2");
                            builder.OpenElement(122, "div");
                            builder.AddAttribute(123, "style", "grid-column: 1 / span 2;text-align: right;");
                            builder.OpenElement(124, "span");
                            builder.AddAttribute(125, "style", "color:gold;");
                            builder.AddContent(126, priceText);
                            builder.AddContent(127, " ");
                            // The price is labelled with the home currency symbol from LoginInfo,
                            // not a currency stored with the record.
                            builder.AddContent(128, BaseApplication.LoginInfo.SymbolDomaciMeny);
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(129, "div");
                            builder.AddAttribute(130, "style", "text-align: right;");
                            builder.OpenElement(131, "span");
                            builder.AddAttribute(132, "style", stockStyle);
                            builder.AddContent(133, stockRecord.Zasoba.ToString("N2"));
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(135, "div");
                            builder.AddAttribute(136, "style", "margin-left: 3px;" + stockStyle);
                            builder.AddContent(137, stockRecord.TextMJ);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.AddMarkupContent(138, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Rezervace</div>");
                            builder.AddMarkupContent(139, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Objednáno</div>");
                            builder.AddMarkupContent(140, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Stav zásoby</div>");
                            builder.AddMarkupContent(141, "<div class=\"list-grid-record-small-caption\">Mj</div>");

                            builder.OpenElement(142, "div");
                            builder.AddAttribute(143, "style", "text-align: right;");
                            builder.AddContent(144, stockRecord.Rezervace.ToString("N2"));
                            builder.CloseElement();

                            builder.OpenElement(146, "div");
                            builder.AddAttribute(147, "style", "text-align: right;");
                            builder.AddContent(148, stockRecord.Objednano.ToString("N2"));
                            builder.CloseElement();

                            builder.OpenElement(149, "div");
                            builder.AddAttribute(150, "style", "text-align: right;");
                            builder.OpenElement(151, "span");
                            builder.AddAttribute(152, "style", stockStyle);
                            builder.AddContent(153, stockRecord.Zasoba.ToString("N2"));
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(155, "div");
                            builder.AddAttribute(156, "style", "margin-left: 3px;" + stockStyle);
                            builder.AddContent(157, stockRecord.TextMJ);
                            builder.CloseElement();

                            builder.AddMarkupContent(158, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Sazba DPH</div>");
                            builder.AddMarkupContent(159, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Cena bez DPH</div>");
                            builder.AddMarkupContent(160, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Cena s DPH</div>");
                            builder.AddMarkupContent(161, "<div class=\"list-grid-record-small-caption\">Měna</div>");

                            builder.OpenElement(162, "div");
                            builder.AddAttribute(163, "style", "text-align: right;");
                            // The VAT rate prints with no decimals, e.g. 21.00 as "21 %".
                            builder.AddContent(164, stockRecord.SazbaDPH.ToString("N0"));
                            builder.AddMarkupContent(165, " %");
                            builder.CloseElement();

                            builder.OpenElement(167, "div");
                            builder.AddAttribute(168, "style", "text-align: right;");
                            builder.AddContent(169, stockRecord.ZaklCenaBDPH.ToString("N2"));
                            builder.CloseElement();

                            builder.OpenElement(171, "div");
                            builder.AddAttribute(172, "style", "text-align: right;");
                            builder.OpenElement(173, "span");
                            builder.AddAttribute(174, "style", "color:gold;");
                            builder.AddContent(175, stockRecord.ZaklCenaSDPH.ToString("N2"));
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(177, "div");
                            builder.AddAttribute(178, "style", "margin-left: 3px;");
                            builder.OpenElement(179, "span");
                            builder.AddAttribute(180, "style", "color:gold;");
                            builder.AddContent(181, BaseApplication.LoginInfo.SymbolDomaciMeny);
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.AddMarkupContent(182, "<div class=\"list-grid-record-small-caption\">PLU</div>");
                            builder.AddMarkupContent(183, "<div class=\"list-grid-record-small-caption\">Zkratka</div>");
                            builder.AddMarkupContent(184, "<div class=\"list-grid-record-small-caption\" style=\"grid-column: 3 / span 2;\">Čárový kód</div>");

                            builder.OpenElement(185, "div");
                            builder.AddContent(186, stockRecord.PLU);
                            builder.CloseElement();

                            builder.OpenElement(188, "div");
                            builder.AddContent(189, stockRecord.Zkratka);
                            builder.CloseElement();

                            builder.OpenElement(191, "div");
                            builder.AddAttribute(192, "style", "grid-column: 3 / span 2;");
                            builder.AddContent(193, stockRecord.CarovyKod);
                            builder.CloseElement();
                        }

                        // Closes the inner grid and the clickable card. An 8px gap follows each
                        // record.
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(194, "<div style=\"height: 8px;\"></div>");
                    }
                }

                builder.CloseElement();
                builder.AddMarkupContent(195, "<p style=\"height: 48px\"></p>");
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Runs start-up in a fixed order. A failed step returns early and leaves pageIsReady false, so
    /// only BaseAppRoutines renders.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {

        // Cleared first so that only BaseAppRoutines renders until all the data below is in place.
        pageIsReady = false;
        await base.OnInitializedAsync();

        // If SetModule returns false, start-up stops here and the page content stays unrendered.
        if (!SetModule(AppModuleTypeEnum.WarehouseStocksList)) return;
        // Without a selected agenda the user is sent back to /mainpanel.
        if (!CheckSelectedAgenda())
        {
            navManager.NavigateTo("/mainpanel", false, false);
            return;
        }

        // Must run before GetData so that a page index and keyword saved before leaving for a
        // selection page go into the first query.
        LoadCallBackProperty();

        // Both the access right and the licence for stocks are needed. If either is missing, the
        // user goes back to /mainpanel.
        if (!BaseApplication.LoginInfo.AR_SkladoveZasoby || !BaseApplication.LoginInfo.LicSkladoveZasoby)
        {
            HideProgress();
            navManager.NavigateTo("/mainpanel", false, false);
            return;
        }

        //Načítání demo verze vzorových dat
        if (BaseApplication.DEMOVersion)
        {
            // Demo mode loads sample detail JSON into demoDataDict, keyed by ID_SkSezZs.
            // ZasobaDetailClick and MakeUpdateDEMOVersion read it.
            await FillDemoDataDict("DEMO_WarehouseStocksList.txt");
        }

        //Načtu data ze skladů a skupin z lokální DB
        if (!await LoadSkladyAndSkupinyFromLocalDB())
        {
            HideProgress();
            return;
        }

        //Načtu settings filtru
        if (!await filter.Load())
        {
            HideProgress();
            // A filter load failure shows the filter's own error text, and the page stays
            // unrendered.
            ShowErrorMessage(filter.ErrorMessage);
            StateHasChanged();
            return;
        }

        //Načtu data z aktuální stránky
        await GetData();

        //Updatuji caption 
        await UpdateNavBarCaption();

        //Provedu kontrolu autoupdate
        await CheckAutoUpdate();

        // Set only after data, caption and the auto-update check are done, so the first full
        // render shows the final list and caption.
        pageIsReady = true;

        // Calls the page's JavaScript OnScrollEvent, as GetData does after each read.
        await JsRuntime.InvokeVoidAsync("OnScrollEvent");
    }

    /// <summary>
    /// Reads one page of SkladoveZasoby into skladoveZasobyList. The WHERE clause joins the filter
    /// with the keyword search. Rows are counted only when pageCount is -1. Rows sort favourites
    /// first, then by the filter's OrderField. loadingData stays true during the read, which hides
    /// the grid.
    /// </summary>
    private async Task GetData()
    {
        ShowProgress();
        loadingData = true;

        string KeywordPart = searchKeyword;
        string wherePart = string.Empty;
        if (!filter.IsDefaultFilter())
        {
            // SkladSkladovaSkupina is "0" when unused, otherwise "sklad/skupina". For example,
            // "3/12" gives WHERE ([Sklad] = 3) AND ([Skupina] = 12). A pair wins over
            // filter.Sklad, which is used only when there is no pair and its value is non-zero.
            if (filter.SkladSkladovaSkupina != "0")
            {
                wherePart = string.Format(" WHERE ([Sklad] = {0}) AND ([Skupina] = {1})", filter.SkladSkladovaSkupina.Split('/')[0], filter.SkladSkladovaSkupina.Split('/')[1]);
            }
            else if (filter.Sklad != 0)
            {
                wherePart = string.Format(" WHERE ([Sklad] = {0})", filter.Sklad);
            }
        }
        if (!string.IsNullOrEmpty(KeywordPart))
        {
            // The keyword is wrapped in % wildcards for a contains match unless they are already
            // there. "drill" becomes "%drill%", and "%drill" also becomes "%drill%".
            if (!KeywordPart.StartsWith("%")) KeywordPart = "%" + KeywordPart;
            if (!KeywordPart.EndsWith("%")) KeywordPart += "%";

            // Matches against the *_Lower columns. MakeUpdate fills them with
            // GetNormalizeStringForFind of each text, and the keyword goes through the same
            // function before binding, so both sides are compared in the same form.
            string searchPart = "([Popis_Lower] LIKE @Keyword) OR ([Zkratka_Lower] LIKE @Keyword) OR ([TextMJ_Lower] LIKE @Keyword) OR ([PLU_Lower] LIKE @Keyword) OR ([Katalog_Lower] LIKE @Keyword) OR ([CarovyKod_Lower] LIKE @Keyword)";

            // The search is ANDed with a filter clause when there is one; otherwise it becomes the
            // whole WHERE.
            if (!string.IsNullOrEmpty(wherePart))
            {
                wherePart = $"{wherePart} AND ({searchPart})";
            }
            else
            {
                wherePart = $" WHERE {searchPart}";
            }
        }
        // Counting happens only after a reset to -1. Moving between pages reuses the known count.
        if (pageCount == -1)
        {
            int recordCount = 0;
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                // COUNT(*) uses the same WHERE clause as the page query, so pageCount fits what is
                // listed.
                cmd.CommandText = string.Format("SELECT COUNT(*) AS RecordCount FROM SkladoveZasoby{0}", wherePart);
                if (!string.IsNullOrEmpty(KeywordPart))
                {
                    // The count query needs the @Keyword binding too, since it shares wherePart
                    // with the page query.
                    cmd.Parameters.AddWithValue("@Keyword", BaseApplication.GetNormalizeStringForFind(KeywordPart));
                }
                object? result = await cmd.ExecuteScalarAsync();
                if (result != null)
                {
                    recordCount = Convert.ToInt32(result.ToString());
                }
            }
            // GetPageCount turns the record count and page size into the count shown as
            // pageIndex/pageCount.
            pageCount = GetPageCount(recordCount, BaseApplication.MaxCountInPage);
        }

        //Vyberu data ze skladu
        skladoveZasobyList = new List<SkladoveZasobyList>();
        using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
        {
            // Favourites come first (Oblibena DESC), then the filter's OrderField, both with the
            // CZECH collation, which SQLite needs registered on AgendaConnection. LIMIT is the
            // page size and GetSQLOffset gives the offset for pageIndex.
            cmd.CommandText = string.Format("SELECT * FROM SkladoveZasoby{0} ORDER BY Oblibena COLLATE CZECH DESC, {1} COLLATE CZECH ASC LIMIT {2} OFFSET {3}", wherePart, filter.OrderField, BaseApplication.MaxCountInPage, GetSQLOffset(pageIndex, BaseApplication.MaxCountInPage));
            if (!string.IsNullOrEmpty(KeywordPart))
            {
                cmd.Parameters.AddWithValue("@Keyword", BaseApplication.GetNormalizeStringForFind(KeywordPart));
            }
            SqliteDataReader rdr = await cmd.ExecuteReaderAsync();
            while (rdr.Read())
            {
                SkladoveZasobyList sklad = new SkladoveZasobyList();
                // Columns are read by name through the System.Data reader extensions, so their
                // order in the table does not matter.
                sklad.ID = rdr.GetInt32("ID");
                sklad.ID_SkSezZs = rdr.GetInt32("ID_SkSezZs");
                sklad.Sklad = rdr.GetInt32("Sklad");
                sklad.Cislo = rdr.GetInt32("Cislo");
                sklad.Skupina = rdr.GetInt32("Skupina");
                sklad.Popis = rdr.GetString("Popis");
                sklad.Katalog = rdr.GetString("Katalog");
                sklad.Zasoba = rdr.GetDecimal("Zasoba");
                sklad.Rezervace = rdr.GetDecimal("Rezervace");
                sklad.Objednano = rdr.GetDecimal("Objednano");
                sklad.TextMJ = rdr.GetString("TextMJ");
                sklad.ZaklCenaBDPH = rdr.GetDecimal("ZaklCenaBDPH");
                sklad.ZaklCenaSDPH = rdr.GetDecimal("ZaklCenaSDPH");
                sklad.Zkratka = rdr.GetString("Zkratka");
                sklad.PLU = rdr.GetString("PLU");
                sklad.CarovyKod = rdr.GetString("CarovyKod");
                sklad.SazbaDPH = rdr.GetDecimal("SazbaDPH");
                sklad.Oblibena = rdr.GetBoolean("Oblibena");
                skladoveZasobyList.Add(sklad);
            }
        }

        // Cleared before HideProgress so the next render draws the grid.
        loadingData = false;
        HideProgress();

        await JsRuntime.InvokeVoidAsync("OnScrollEvent");
    }
    #region [ Názvy skladů a skupin ]
    /// <summary>
    /// Rebuilds seznamSkladu, seznamSkupin and skupinyDictForRendering from the local tables, each
    /// ordered by Nazev. Returns true once both reads finish; a database exception is not caught
    /// here.
    /// </summary>
    private async Task<bool> LoadSkladyAndSkupinyFromLocalDB()
    {
        bool Result = false;

        //Funkce načte seznam skladů a skupin z lokální DB

        //Načítám sklady z lokální DB
        seznamSkladu = new List<Sklad>();
        using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
        {
            // Nazev sorts with the CZECH collation, the same one GetData uses.
            cmd.CommandText = "SELECT * FROM Sklady ORDER BY Nazev COLLATE CZECH ASC"; 
            SqliteDataReader rdr = await cmd.ExecuteReaderAsync();
            while (rdr.Read())
            {
                Sklad newRec = new Sklad();
                newRec.Cislo = rdr.GetInt32("Cislo");
                newRec.Nazev = rdr.GetString("Nazev");
                seznamSkladu.Add(newRec);
            }
        }

        //Načítám skupiny z lokální DB
        seznamSkupin = new List<SkladovaSkupina>();
        skupinyDictForRendering = new Dictionary<string, string>(); //dictionary pro rychlé načítání názvů skupin do tabulky skladů pro zobrazení
        using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
        {
            cmd.CommandText = "SELECT * FROM SkladoveSkupiny ORDER BY Nazev COLLATE CZECH ASC";
            SqliteDataReader rdr = await cmd.ExecuteReaderAsync();
            while (rdr.Read())
            {
                SkladovaSkupina newRec = new SkladovaSkupina();
                newRec.Cislo = rdr.GetInt32("Cislo");
                newRec.Sklad = rdr.GetInt32("Sklad");
                newRec.Nazev = rdr.GetString("Nazev");
                seznamSkupin.Add(newRec);

                // The key is warehouse number, slash, group number: the same form GetNazevSkupiny
                // builds and filter.SkladSkladovaSkupina holds. A group is identified by the pair,
                // as in the SELECT by Cislo and Sklad in SaveSkladyAndSkupinyToLocalDB.
                string searchKey = string.Format("{0}/{1}", newRec.Sklad, newRec.Cislo);
                // Only the first name read for a key is kept, in Nazev order. ContainsKey avoids
                // the exception Dictionary.Add throws on a duplicate key.
                if (!skupinyDictForRendering.ContainsKey(searchKey))
                {
                    skupinyDictForRendering.Add(searchKey, newRec.Nazev);
                }
            }
        }

        Result = true;
        return Result;
    }
    /// <summary>
    /// Mirrors seznamSkladuFromMoney and seznamSkupinFromMoney into Sklady and SkladoveSkupiny by
    /// mark and sweep. Every UpdateFlag is cleared; then each selected warehouse, and each group of
    /// one, is inserted or updated with the flag true; then rows still false are deleted.
    /// Unselected warehouses thus vanish locally. LoadSkladyAndSkupinyFromMoney must run first.
    /// </summary>
    private async Task<bool> SaveSkladyAndSkupinyToLocalDB()
    {

        bool Result = false;

        SkladoveZasobyUpdateSettingsWorker settingsWorker = new SkladoveZasobyUpdateSettingsWorker();
        // Without settings the selection is unknown, so no table is touched and false is returned.
        if (!await settingsWorker.Load())
        {
            return Result;
        }

        //Finalizace vkládání
        try
        {
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE Sklady SET UpdateFlag = @UpdateFlag";
                // Clearing every flag first is what lets the closing DELETE remove rows that were
                // not written in this pass.
                cmd.Parameters.AddWithValue("@UpdateFlag", false);
                await cmd.ExecuteNonQueryAsync();
            }
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE SkladoveSkupiny SET UpdateFlag = @UpdateFlag";
                cmd.Parameters.AddWithValue("@UpdateFlag", false);
                await cmd.ExecuteNonQueryAsync();
            }
        }
        catch (Exception ex)
        {
            ShowErrorMessage(String.Format("Při ukládání záznamů v tabulce Sklady a SkladoveSkupiny došlo k chybě. {0}", ex.Message));
            return Result;
        }

        int currentUpdateID = 0;
        bool isNewRec = false;

        foreach (Sklad rec in seznamSkladuFromMoney)
        {
            // SkladyIDs holds numbers in angle brackets, e.g. "<3><13>". Searching for "<3>"
            // matches warehouse 3 but not 13, which a bare "3" would also match.
            if (settingsWorker.SkladyIDs.Contains(string.Format("<{0}>", rec.Cislo)))
            {
                currentUpdateID = 0;
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // Looks up the local row by Cislo. With no row, currentUpdateID stays 0.
                    cmd.CommandText = "SELECT ID FROM Sklady WHERE Cislo = @Cislo";
                    cmd.Parameters.AddWithValue("@Cislo", rec.Cislo);
                    object? result = await cmd.ExecuteScalarAsync();
                    if (result != null)
                    {
                        currentUpdateID = Convert.ToInt32(result.ToString());
                    }
                }

                // An ID of 0 picks INSERT; any other ID picks an UPDATE of that row.
                isNewRec = currentUpdateID == 0;

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    if (isNewRec)
                    {
                        cmd.CommandText = "INSERT INTO Sklady (Cislo, Nazev, UpdateFlag) VALUES (@Cislo, @Nazev, @UpdateFlag)";
                    }
                    else
                    {
                        cmd.CommandText = "UPDATE Sklady SET Cislo = @Cislo, Nazev = @Nazev, UpdateFlag = @UpdateFlag WHERE ID = @ID";
                    }
                    cmd.Parameters.AddWithValue("@Cislo", rec.Cislo);
                    cmd.Parameters.AddWithValue("@Nazev", rec.Nazev);
                    // UpdateFlag true keeps this row from the closing DELETE.
                    cmd.Parameters.AddWithValue("@UpdateFlag", true);
                    if (!isNewRec)
                    {
                        cmd.Parameters.AddWithValue("@ID", currentUpdateID);
                    }
                    await cmd.ExecuteNonQueryAsync();
                }
            }
        }


        foreach (SkladovaSkupina rec in seznamSkupinFromMoney)
        {
            // A group is kept only when its own warehouse is selected, using the same bracketed
            // match.
            if (settingsWorker.SkladyIDs.Contains(string.Format("<{0}>", rec.Sklad)))
            {
                currentUpdateID = 0;
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // Groups are matched on the Cislo and Sklad pair, the same pair that keys
                    // skupinyDictForRendering.
                    cmd.CommandText = "SELECT ID FROM SkladoveSkupiny WHERE (Cislo = @Cislo) AND (Sklad = @Sklad)";
                    cmd.Parameters.AddWithValue("@Cislo", rec.Cislo);
                    cmd.Parameters.AddWithValue("@Sklad", rec.Sklad);
                    object? result = await cmd.ExecuteScalarAsync();
                    if (result != null)
                    {
                        currentUpdateID = Convert.ToInt32(result.ToString());
                    }
                }

                isNewRec = currentUpdateID == 0;

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    if (isNewRec)
                    {
                        cmd.CommandText = "INSERT INTO SkladoveSkupiny (Cislo, Sklad, Nazev, UpdateFlag) VALUES (@Cislo, @Sklad, @Nazev, @UpdateFlag)";
                    }
                    else
                    {
                        cmd.CommandText = "UPDATE SkladoveSkupiny SET Cislo = @Cislo, Sklad = @Sklad, Nazev = @Nazev, UpdateFlag = @UpdateFlag WHERE ID = @ID";
                    }
                    cmd.Parameters.AddWithValue("@Cislo", rec.Cislo);
                    cmd.Parameters.AddWithValue("@Sklad", rec.Sklad);
                    cmd.Parameters.AddWithValue("@Nazev", rec.Nazev);
                    cmd.Parameters.AddWithValue("@UpdateFlag", true);
                    if (!isNewRec)
                    {
                        cmd.Parameters.AddWithValue("@ID", currentUpdateID);
                    }
                    await cmd.ExecuteNonQueryAsync();
                }
            }
        }

        // Two passes: i = 0 for Sklady and i = 1 for SkladoveSkupiny. Each deletes rows whose
        // UpdateFlag stayed false. The table name is formatted in because an SQL parameter cannot
        // name a table.
        for(int i = 0 ; i <= 1 ; i++)
        {
            string tableName = i == 0 ? "Sklady" : "SkladoveSkupiny";

            //Vymažu z databáze záznamy označené updateflag = false z důvodu, že neexistují již v centrále
            try
            {
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {                    
                    cmd.CommandText = string.Format("DELETE FROM {0} WHERE UpdateFlag = @UpdateFlag", tableName);
                    cmd.Parameters.AddWithValue("@UpdateFlag", false);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(String.Format("Při finalizaci tabulky skladů a skupin došlo k chybě. {0}", ex.Message));
                return Result;
            }
        }

        Result = true;
        return Result;
    }
    /// <summary>
    /// Fills seznamSkladuFromMoney and seznamSkupinFromMoney from the service, or from packaged
    /// demo files in demo mode. Both lists are recreated first, so a failed call leaves them empty
    /// rather than holding old data. Returns false with an error message when the call returns
    /// nothing or the response cannot be converted.
    /// </summary>
    private async Task<bool> LoadSkladyAndSkupinyFromMoney()
    {
        bool Result = false;

        seznamSkladuFromMoney = new List<Sklad>();
        seznamSkupinFromMoney = new List<SkladovaSkupina>();

        //Demo varianta
        if (BaseApplication.DEMOVersion)
        {
            using (Stream stream = await FileSystem.OpenAppPackageFileAsync("DEMO_Sklad.txt"))
            using (StreamReader reader = new StreamReader(stream))
            {
                // The demo warehouse file is read whole as one record "cislo;nazev". The group
                // file holds records "cislo;sklad;nazev" separated by %LINE%.
                string line = await reader.ReadToEndAsync();
                Sklad cisSkl = new Sklad();
                cisSkl.Cislo = Convert.ToInt32(line.Split(';')[0]);
                cisSkl.Nazev = line.Split(';')[1];
                seznamSkladuFromMoney.Add(cisSkl);
                using (Stream stream2 = await FileSystem.OpenAppPackageFileAsync("DEMO_SkladovaSkupina.txt"))
                using (StreamReader reader2 = new StreamReader(stream2))
                {
                    string demoLines = await reader2.ReadToEndAsync();
                    string[] demoArray = demoLines.Split(new string[] { "%LINE%" }, StringSplitOptions.None);
                    foreach (string item in demoArray)
                    {
                        SkladovaSkupina cisSkup = new SkladovaSkupina();
                        cisSkup.Cislo = Convert.ToInt32(item.Split(';')[0]);
                        cisSkup.Sklad = Convert.ToInt32(item.Split(';')[1]);
                        cisSkup.Nazev = item.Split(';')[2];
                        seznamSkupinFromMoney.Add(cisSkup);
                    }
                }
            }
            //pročkání simulace stahování dat
            await Task.Delay(1000);
            Result = true;
            return Result;
        }
        //Konec demo varianty

        string graphQLQuery = "{ warehouses( take: 1000, order: { name: ASC }) { items { id name warehouseType warehouseGroups { name id warehouseGroups { name id warehouseGroups { name id warehouseGroups { name id warehouseGroups { name id } warehouseGroups { name id warehouseGroups { name id warehouseGroups { name id warehouseGroups { name id } } } } } } } } } } }";
        // Asks for up to 1000 warehouses ordered by name, with their nested warehouseGroups. How
        // deep the query nests warehouseGroups limits how deep a group tree can be read.
        string resultData = await BaseApplication.S3APIWorker.CallAPI(graphQLQuery, BaseApplication.LoginInfo.LastAgendaID);
        if (string.IsNullOrEmpty(resultData))
        {
            // An empty result means the call failed; the worker's ErrorMessage is added to the
            // text.
            ShowErrorMessage(String.Format("Při načítání seznamu skladů došlo k chybě. {0}", BaseApplication.S3APIWorker.ErrorMessage));
            return Result;
        }

        XmlDocument? xml = null;
        try
        {
            // The JSON response is turned into XML so the nodes below can be walked with XPath.
            xml = BaseApplication.ConvertGraphQLResponseToXML(resultData);
        }
        catch (Exception ex)
        {
            ShowErrorMessage(String.Format("Při parsování dat došlo k chybě. {0}", ex.Message));
            return Result;
        }
        
        // Each root/data/warehouses/items node is one warehouse; its id and name become Cislo and
        // Nazev.
        foreach (XmlNode xmlNode in xml.SelectNodes("root/data/warehouses/items"))
        {
            // Only warehouses whose warehouseType is NORMAL, compared without regard to case
            // through ToUpper, are kept. Other warehouses are skipped with all their groups.
            if (xmlNode.SelectSingleNode("warehouseType").InnerText.ToUpper() == "NORMAL")
            {
                Sklad cisSkl = new Sklad();
                cisSkl.Cislo = Convert.ToInt32(xmlNode.SelectSingleNode("id").InnerText);
                cisSkl.Nazev = xmlNode.SelectSingleNode("name").InnerText;
                seznamSkladuFromMoney.Add(cisSkl);
                int level = 0;
                foreach (XmlNode subNode in xmlNode.SelectNodes("warehouseGroups"))
                {
                    int skupID = XmlConvert.ToInt32(subNode.SelectSingleNode("id").InnerText);
                    // A group id of -1 is skipped together with its whole subtree, because the
                    // recursion runs only inside this branch.
                    if (skupID != -1)
                    {
                        SkladovaSkupina cisSkup = new SkladovaSkupina();
                        cisSkup.Cislo = skupID;
                        cisSkup.Sklad = cisSkl.Cislo;
                        cisSkup.Nazev = subNode.SelectSingleNode("name").InnerText;
                        seznamSkupinFromMoney.Add(cisSkup);
                        // Groups below this top-level group are named by their path from it; see
                        // BuildSkupinyTableRecursive.
                        BuildSkupinyTableRecursive(subNode, level + 1, cisSkup.Nazev, cisSkl.Cislo);
                    }
                }
            }
        }
        Result = true;
        return Result;
    }
    /// <summary>
    /// Walks the warehouseGroups children of CurrentNode depth first. Each group whose id is not -1
    /// is added to seznamSkupinFromMoney under CisloSkladu. A child's name is the parent's path
    /// joined with " &gt; ": A, then B under A, then C under B become "A", "A &gt; B" and "A &gt; B
    /// &gt; C". Parents are added before their children.
    /// </summary>
    private void BuildSkupinyTableRecursive(XmlNode? CurrentNode, int Level, string NazevSkupiny, int CisloSkladu)
    {
        foreach (XmlNode subNode in CurrentNode.SelectNodes("warehouseGroups"))
        {
            if (XmlConvert.ToInt32(subNode.SelectSingleNode("id").InnerText) != -1 )
            {
                SkladovaSkupina cisSkup = new SkladovaSkupina();
                cisSkup.Cislo = XmlConvert.ToInt32(subNode.SelectSingleNode("id").InnerText);
                cisSkup.Sklad = CisloSkladu;
                cisSkup.Nazev = (string.IsNullOrEmpty(NazevSkupiny) ? "" : string.Format("{0} > ", NazevSkupiny)) + subNode.SelectSingleNode("name").InnerText;
                seznamSkupinFromMoney.Add(cisSkup);
                BuildSkupinyTableRecursive(subNode, Level + 1, cisSkup.Nazev, CisloSkladu);
            }
        }
    }
    /// <summary>
    /// Returns the group name for the record's "Sklad/Skupina" key, or an empty string when the
    /// pair is unknown. The reset is needed because TryGetValue sets the out value to null on a
    /// miss.
    /// </summary>
    private string GetNazevSkupiny(SkladoveZasobyList CurrentRecord)
    {
        string Result = string.Empty;
        if (!skupinyDictForRendering.TryGetValue(string.Format("{0}/{1}", CurrentRecord.Sklad, CurrentRecord.Skupina), out Result))
        {
            Result = string.Empty;
        }
        return Result;
    }
    #endregion


    #region [ UserControl events ]
    /// <summary>
    /// Closes the update settings window. A true result means the settings were confirmed, and an
    /// update starts at once.
    /// </summary>
    private async Task SkladoveZasobyUpdateSettingsAction(bool Result)
    {
        ShowSkladoveZasobyUpdateSettings = false;
        // StateHasChanged before the long await lets the window close on screen before the update
        // begins.
        StateHasChanged();
        if (Result == true)
        {
            await MakeUpdate();
        }
    }
    /// <summary>
    /// Closes the filter window. On true the saved filter is loaded again and paging restarts at
    /// page 1 with a fresh count, since the matching set may differ.
    /// </summary>
    private async Task SkladoveZasobyFilterAction(bool Result)
    {
        ShowSkladoveZasobyFilter = false;
        StateHasChanged();
        if (Result == true)
        {
            await filter.Load();
            pageIndex = 1;
            pageCount = -1;
            await GetData();
        }
    }
    /// <summary>
    /// The card's result carries the favourite toggle in its sign. A positive value is the local ID
    /// to mark; a negative one is the ID to unmark, so -42 sets Oblibena false on ID 42. 0 changes
    /// nothing. Any non-zero value rereads the page, because favourites sort first. The card closes
    /// in every case.
    /// </summary>
    private async Task WarehouseStocksCardAction(int Result)
    {
        if (Result != 0 )
        {
            bool isTitaniumFav = Result > 0 ? true : false;
            int ID = Result < 0 ? Result * (-1) : Result;
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE SkladoveZasoby SET Oblibena = @Oblibena WHERE ID = @ID";
                cmd.Parameters.AddWithValue("@Oblibena", isTitaniumFav);
                cmd.Parameters.AddWithValue("@ID", ID);
                await cmd.ExecuteNonQueryAsync();
            }
            await GetData();
        }
        ZasobaDetailCloseClick();
    }
    /// <summary>
    /// "1" means the item was added; the hint about where to find the cart shows only when
    /// IsFirstShoppingCartItem is true. "2" reopens the detail card with IgnoreRychleVkladani true,
    /// so quick-insert mode does not send the user straight back to the item card.
    /// </summary>
    private async Task ShoppingCartItemCardAction(string Result)
    {
        ShowShoppingCartItemCard = false;
        HideProgress();

        if (Result == "1" )
        {
            if (await IsFirstShoppingCartItem())
            {
                ShowAnyMessage("<p>Položka byla vložena do košíku. Stav košíku můžete kdykoliv zobrazit volbou <b style='color: darkorange;'>Funkce > Košík</b></p>");
            }
        }
        else if (Result == "2")
        {
            await ZasobaDetailClick(currentRecordDetail, true);
        }
    }
#endregion

#region [ Events ]
    /// <summary>
    /// Like the other paging handlers, it ignores clicks while
    /// BaseApplication.DownloadDataIsProgress is set. It stops at page 1.
    /// </summary>
    private async Task PreviousPage()
    {
        if (!BaseApplication.DownloadDataIsProgress)
        {
            if (pageIndex > 1)
            {
                pageIndex--;
                await GetData();
            }
        }
    }
    /// <summary>
    /// Stops at pageCount. No recount happens here, so the limit is the last counted value.
    /// </summary>
    private async Task NextPage()
    {
        if (!BaseApplication.DownloadDataIsProgress)
        {
            if (pageIndex < pageCount)
            {
                pageIndex++;
                await GetData();
            }
        }
    }
    /// <summary>
    /// Opens the PageShift window unless a download is running.
    /// </summary>
    private void PageShift()
    {
        if (!BaseApplication.DownloadDataIsProgress)
        {
            ShowPageShiftWindow = true;
            StateHasChanged();
        }
    }
    /// <summary>
    /// Only closes the PageShift window; the page is not read again.
    /// </summary>
    private void RefreshCurrentPage()
    {
        if (!BaseApplication.DownloadDataIsProgress)
        {
            ShowPageShiftWindow = false;
        }
    }
    /// <summary>
    /// Closes the PageShift window and reads page 1.
    /// </summary>
    private async Task GoToStartPage()
    {
        if (!BaseApplication.DownloadDataIsProgress)
        {
            ShowPageShiftWindow = false;
            pageIndex = 1;
            await GetData();
        }
    }
    /// <summary>
    /// Jumps to the last page as of the last count and reads it.
    /// </summary>
    private async Task GoToEndPage()
    {
        if (!BaseApplication.DownloadDataIsProgress)
        {
            ShowPageShiftWindow = false;
            pageIndex = pageCount;
            await GetData();
        }
    }
    /// <summary>
    /// An empty keyword only closes the window and keeps any earlier search. A new keyword restarts
    /// at page 1 and forces a recount.
    /// </summary>
    private async Task SearchAction(string Keyword)
    {
        if (string.IsNullOrEmpty(Keyword))
        {
            ShowSearchWindow = false;
            StateHasChanged();
        }
        else
        {
            searchKeyword = Keyword;
            ShowSearchWindow = false;
            pageIndex = 1;
            pageCount = -1;
            await GetData();
        }
    }
    /// <summary>
    /// Opens the filter window. The filter is applied only when the window returns true; see
    /// SkladoveZasobyFilterAction.
    /// </summary>
    private void FilterClick()
    {
        ShowSkladoveZasobyFilter = true;
        StateHasChanged();
    }
    /// <summary>
    /// Works as a toggle. With a keyword active, one click clears it and reloads from page 1 with a
    /// recount; otherwise it opens the search window.
    /// </summary>
    private async Task SearchClick()
    {
        if (!BaseApplication.DownloadDataIsProgress)
        {
            if (!string.IsNullOrEmpty(searchKeyword))
            {
                searchKeyword = string.Empty;
                pageIndex = 1;
                pageCount = -1;
                await GetData();
            }
            else
            {
                ShowSearchWindow = true;
                StateHasChanged();
            }
        }
    }
    /// <summary>
    /// "1" closes the menu and opens the update settings. "2" opens the cart only with both the
    /// cart access right and the licence; otherwise an error shows and the menu stays open. Any
    /// other code just closes the menu.
    /// </summary>
    private async Task OtherFunctionsAction(string MenuCode)
    {
        switch (MenuCode)
        {
            case "1":
                ShowOtherFunctionsWindow = false;
                StateHasChanged();
                // The menu is closed and rendered before the settings load, which may call the
                // service.
                await ShowUpdateSettings();
                break;
            case "2":
                //Zkontroluji práva k akci
                if (!BaseApplication.LoginInfo.AR_Kosik)
                {
                    ShowErrorMessage(Utils.GetAccessDeniedText());
                    StateHasChanged();
                    return;
                }
                if (!BaseApplication.LoginInfo.LicKosik)
                {
                    ShowErrorMessage(Utils.GetLicenseDeniedText());
                    StateHasChanged();
                    return;
                }
                //Otevřu košík
                ShowOtherFunctionsWindow = false;
                ShowShoppingCart = true;
                StateHasChanged();
                break;
        }
        ShowOtherFunctionsWindow = false;
        StateHasChanged();
    }
    /// <summary>
    /// Prepares the update settings window. It checks that the service can be reached, loads the
    /// remote warehouse list the window shows, and then opens the window. Either failure leaves it
    /// closed. MakeUpdate also calls this when no warehouse is selected.
    /// </summary>
    private async Task ShowUpdateSettings()
    {
        ShowProgress();

        //Musím prvně zjistit jestli není s přístupem k S3API problém
        if (!await MakeReadyForS3APIConnect(true))
        {
            HideProgress();
            return;
        }

        ShowProgress();

        //Nahraji seznam skladů a skupin z Money
        if (!await LoadSkladyAndSkupinyFromMoney())
        {
            HideProgress();
            return;
        }

        HideProgress();

        ShowSkladoveZasobyUpdateSettings = true;
        StateHasChanged();
    }
    /// <summary>
    /// Handles a click on a record. In quick-insert mode, unless IgnoreRychleVkladani is true, it
    /// builds a new cart item from the row (if rights and licence allow) and opens the item card.
    /// Otherwise it fetches the stock detail from the service, or from demoDataDict in demo mode,
    /// and opens WarehouseStocksCard. If the service no longer returns the stock, the local row is
    /// deleted and the page reread.
    /// </summary>
    private async Task ZasobaDetailClick(SkladoveZasobyList CurrentRecord, bool IgnoreRychleVkladani)
    {
        currentRecordDetail = CurrentRecord;
        if (filter.UseRychleVkladani == true && IgnoreRychleVkladani == false)
        {
            // Quick insert needs the cart right and licence. If either is missing, an error shows
            // and no card opens.
            if (!BaseApplication.LoginInfo.AR_Kosik)
            {
                ShowErrorMessage(Utils.GetAccessDeniedText());
                StateHasChanged();
                return;
            }
            if (!BaseApplication.LoginInfo.LicKosik)
            {
                ShowErrorMessage(Utils.GetLicenseDeniedText());
                StateHasChanged();
                return;
            }
            //Budu rovnou otevírat kartu pro zadání položky do košíku
            currentShoppingCartItem = new ShoppingCartItem();
            currentShoppingCartItem.Popis = CurrentRecord.Popis;
            currentShoppingCartItem.Katalog = CurrentRecord.Katalog;
            currentShoppingCartItem.PLU = CurrentRecord.PLU;
            currentShoppingCartItem.Zkratka = CurrentRecord.Zkratka;
            currentShoppingCartItem.CarovyKod = CurrentRecord.CarovyKod;
            currentShoppingCartItem.Poznamka = string.Empty;
            currentShoppingCartItem.CisloKmKarty = CurrentRecord.Cislo;
            currentShoppingCartItem.CisloSkladu = CurrentRecord.Sklad;
            currentShoppingCartItem.GUIDSkladu = Guid.Empty.ToString();
            currentShoppingCartItem.GUIDKmKarty = Guid.Empty.ToString();
            currentShoppingCartItem.PocetMJ = 1;
            currentShoppingCartItem.TextMJ = CurrentRecord.TextMJ;
            currentShoppingCartItem.CenaMJ = (filter.UseCenaSDPH ? CurrentRecord.ZaklCenaSDPH : CurrentRecord.ZaklCenaBDPH);
            currentShoppingCartItem.SazbaDPH = CurrentRecord.SazbaDPH;
            currentShoppingCartItem.TypCeny = (filter.UseCenaSDPH ? 4 : 0);
            currentShoppingCartItem.Sleva = 0;
            currentShoppingCartItem.Stredisko = string.Empty;
            currentShoppingCartItem.Zakazka = string.Empty;
            currentShoppingCartItem.Cinnost = string.Empty;
            currentShoppingCartItem.HladinaZkratka = string.Empty;
            // The discount base starts as the unit price just set.
            currentShoppingCartItem.ZakladSlevy = currentShoppingCartItem.CenaMJ;
            currentShoppingCartItem.PocetDesMist = 4;

            ShowShoppingCartItemCard = true;
            StateHasChanged();
        }
        else
        {
            // The detail is fetched live, so the service must be ready before the call.
            ShowProgress();
            if (!await MakeReadyForS3APIConnect(false))
            {
                HideProgress();
                return;
            }

            //Demo varianta
            if (BaseApplication.DEMOVersion)
            {
                // Demo mode parses the prepared JSON for this ID_SkSezZs and waits 1000 ms instead
                // of calling the service.
                JObject jDemo = JObject.Parse(demoDataDict[CurrentRecord.ID_SkSezZs]);
                warehouseStocksDetail = jDemo.SelectToken(string.Format("data.warehouseStocks.items[0]"));
                await Task.Delay(1000);
            }
            else
            {
                // ID_SkSezZs is the remote stock id stored with each local row and is put into the
                // where clause. The response also carries article data and price definitions for
                // the card.
                string graphQLQuery = "{ warehouseStocks(where: { id: { eq: #id_sksezzs# } }) { items {  articleId description shortCut catalogue barCode plu mainMeasureUnit warehouse { id } article { weight volume articleItemType decimalPlacesMeasureUnit extendedDescription1 note1 extendedDescription2 note2 extendedDescription3 note3  }  stockQuantity reserved ordered salesVatRate lastPurchasePrice note  definitionSalePrices { isWithVat currency { code } priceLevel { shortCut }  salePrices { price sequence } } } } }".Replace("#id_sksezzs#", CurrentRecord.ID_SkSezZs.ToString());
                string resultData = await BaseApplication.S3APIWorker.CallAPI(graphQLQuery, BaseApplication.LoginInfo.LastAgendaID);
                // An empty result means the call failed. Progress is hidden and the worker's error
                // is shown.
                if (string.IsNullOrEmpty(resultData))
                {
                    HideProgress();
                    ShowErrorMessage(String.Format("Při načítání zásoby došlo k chybě. {0}", BaseApplication.S3APIWorker.ErrorMessage));
                    StateHasChanged();
                    return;
                }
                try
                {
                    JObject j = JObject.Parse(resultData);
                    // SelectToken returns null when items is empty; the check below uses this to
                    // detect a stock that is gone remotely.
                    warehouseStocksDetail = j.SelectToken(string.Format("data.warehouseStocks.items[0]"));
                }
                catch (Exception ex)
                {
                    HideProgress();
                    ShowErrorMessage(String.Format("Při parsování dat došlo k chybě. {0}", ex.Message));
                    StateHasChanged();
                    return;
                }
            }

            if (warehouseStocksDetail == null)
            {
                //Mohlo se to stát, že se záznam mezitím smazal v M4 a tady se zákazník nedozvěděl, že se to mezitím změnilo, pokusím se ho smazat, ale chyba se v případě nenálezu záznamu neřeší (třeba už byl smazán)
                try
                {
                    // The delete is best effort. Any error is ignored, and the page is reread
                    // anyway so the grid drops the row.
                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM SkladoveZasoby WHERE ID_SkSezZs = @ID_SkSezZs";
                        cmd.Parameters.AddWithValue("@ID_SkSezZs", CurrentRecord.ID_SkSezZs);
                        await cmd.ExecuteNonQueryAsync();
                    }
                }
                catch (Exception)
                {
                    
                }
                await GetData();

                HideProgress();
                ShowErrorMessage("Tato zásoba již byla v Money smazána.");
                return;
            }

            HideProgress();
            // The module switch must succeed before the card shows. ZasobaDetailCloseClick
            // switches back to the list module.
            if (!SetModule(AppModuleTypeEnum.EditWarehouseStocksCard)) return;
            ShowDetailWindow = true;
            HideProgress();
        }
    }
    /// <summary>
    /// Closes the detail card after switching the module back to WarehouseStocksList. If SetModule
    /// refuses, the card stays open.
    /// </summary>
    private void ZasobaDetailCloseClick()
    {
        if (!SetModule(AppModuleTypeEnum.WarehouseStocksList)) return;
        ShowDetailWindow = false;
        HideProgress();
    }
    /// <summary>
    /// Closes the cart. When the cart asks for a pick on another page, it saves page index, keyword
    /// and the operation name as a SimpleSettings string on CurrentCallBackObject, sets BackObject
    /// to this page and navigates away. LoadCallBackProperty reads that string on return. Other
    /// results, including null, only close the cart.
    /// </summary>
    private async Task ShoppingCartCloseClick(string Result)
    {

        ShowShoppingCart = false;
        HideProgress();
        // Return data is cleared at once, so opening the cart later does not resume an old pick.
        shoppingCallBackData = string.Empty;
        if (Result != null)
        { 
            // These two operations pick from /businessdirectorylist.
            if (Result == "selectshoppingcartodberatel" || Result == "selectshoppingcartkonprijemce")
            {
                BaseApplication.CurrentCallBackObject = new CallBackObject();
                BaseApplication.CurrentCallBackObject.ShowObject = "/businessdirectorylist";
                BaseApplication.CurrentCallBackObject.BackObject = "/warehousestockslist";

                // Written under section warehousestockslist with the keys that
                // LoadCallBackProperty reads back.
                SimpleSettings settings = new SimpleSettings(string.Empty);
                settings.WriteInteger("warehousestockslist", "PageIndex", pageIndex, false);
                settings.WriteString("warehousestockslist", "SearchKeyword", searchKeyword, false);
                settings.WriteString("warehousestockslist", "OperationName", Result, false);
                settings.Save();
                BaseApplication.CurrentCallBackObject.Data = settings.OutputString;
                navManager.NavigateTo(BaseApplication.CurrentCallBackObject.ShowObject, false, false);
            }
            else if (Result.StartsWith("selectshoppingcartvfaktura") || Result.StartsWith("selectshoppingcartvnabidka"))
            {
                // Opens /documentlist for the module chosen here: NabidkaVystavena when the result
                // contains "vnabidka", otherwise FakturaVystavena, passed as its integer value.
                MoneyModuleTypeEnum mm = MoneyModuleTypeEnum.FakturaVystavena;
                if (Result.Contains("vnabidka") ) { mm = MoneyModuleTypeEnum.NabidkaVystavena; }

                BaseApplication.CurrentCallBackObject = new CallBackObject();
                BaseApplication.CurrentCallBackObject.ShowObject = "/documentlist?moneymodule=" + (int)mm;
                BaseApplication.CurrentCallBackObject.BackObject = "/warehousestockslist";

                SimpleSettings settings = new SimpleSettings(string.Empty);
                settings.WriteInteger("warehousestockslist", "PageIndex", pageIndex, false);
                settings.WriteString("warehousestockslist", "SearchKeyword", searchKeyword, false);
                settings.WriteString("warehousestockslist", "OperationName", Result, false);
                settings.Save();
                BaseApplication.CurrentCallBackObject.Data = settings.OutputString;
                navManager.NavigateTo(BaseApplication.CurrentCallBackObject.ShowObject, false, false);
            }
        }
    }
    /// <summary>
    /// Syncs local stocks with the service for each warehouse in the update settings, after
    /// refreshing the warehouse and group tables. A full update (no earlier update time) marks all
    /// rows, downloads them and deletes rows left unmarked. An incremental one stops per warehouse
    /// at records older than the last update. Records come 50 at a time, newest first, with three
    /// attempts per call and a daily query limit. Returns false only when a setup step fails early.
    /// </summary>
    private async Task<bool> MakeUpdate()
    {
        bool Result = false;

        //Musím prvně zjistit jestli není s přístupem k S3API problém
        if (!await MakeReadyForS3APIConnect(true))
        {
            HideProgress();
            return Result;
        }

        //Až teď funkce update
        if (BaseApplication.DEMOVersion)
        {
            // Demo mode has its own routine, and the rest of this method is skipped.
            await MakeUpdateDEMOVersion();
            Result = true;
            return Result;
        }
        
        // CancelFlag is reset here and checked before each page request, so a cancel set elsewhere
        // stops the run before the next request.
        BaseApplication.CancelFlag = false;
        ShowProgress("probíhá aktualizace dat, prosím čekejte...");

        SkladoveZasobyUpdateSettingsWorker settings = new SkladoveZasobyUpdateSettingsWorker();
        // Settings give the selected warehouses and the last update time that decides full or
        // incremental.
        if (!await settings.Load())
        {
            ShowErrorMessage(settings.ErrorMessage);
            HideProgress();
            return Result;
        }
        // With no warehouse selected there is nothing to download, so the settings window opens
        // instead.
        if (string.IsNullOrEmpty(settings.SkladyIDs))
        {
            HideProgress();
            await ShowUpdateSettings();
            StateHasChanged();
            return Result;
        }

        //Musím načíst aktuální adresář skladů a skupin 
        if (!await LoadSkladyAndSkupinyFromMoney())
        {
            HideProgress();
            return Result;
        }

        //ULOŽENÍ AKTUÁLNÍHO ADRESÁŘE SKLADŮ A SKUPIN
        if (!await SaveSkladyAndSkupinyToLocalDB())
        {
            HideProgress();
            return Result;
        }
        // Reading the local tables again refreshes the filter lists and the group names shown in
        // the grid.
        if (!await LoadSkladyAndSkupinyFromLocalDB())
        {
            HideProgress();
            return Result;
        }


        //BUĎ PROVEDU FULL UPDATE nebo UPDATE od posledního data           
        bool fullUpdate = settings.LastDateTimeUpdate == DateTime.MinValue;
        // An unset LastDateTimeUpdate (DateTime.MinValue) means a full update. Only a full run
        // clears all stock flags, so its closing DELETE removes every row not downloaded in this
        // run. Incremental runs delete nothing.
        if (fullUpdate)
        {
            //Musím tabulce nastavit flag záznamů "updateflag" na 0 tak, aby se mi po synchronizaci označili jen záznamy, které se stáhly v rámci synchronizace
            try
            {
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // Every stock row starts unmarked; rows written in this run are marked again.
                    cmd.CommandText = "UPDATE SkladoveZasoby SET UpdateFlag = @UpdateFlag";
                    cmd.Parameters.AddWithValue("@UpdateFlag", false);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(String.Format("Při aktualizaci došlo k chybě. {0}", ex.Message));
                HideProgress();
                return Result;
            }
        }

        List<int> aktivniSklady = new List<int>();
        // SkladyIDs such as "<3><7>" is split on '>' into "<3" and "<7", with the empty tail
        // dropped. Substring(1) then drops the '<', giving 3 and 7.
        foreach (string item in settings.SkladyIDs.Split(new char[] { '>' }, StringSplitOptions.RemoveEmptyEntries))
        {
            aktivniSklady.Add(Convert.ToInt32(item.Substring(1)));
        }

        // s3QueryCount counts page requests that returned data in this run. It is added to the
        // day's count for the limit check and reported when the loops end.
        int s3QueryCount = 0;
        int addedOrUpdatedCount = 0;
        // isError is shared by all warehouses. Once it is set, later warehouses skip their
        // download loop, and the closing deletion and timestamp are skipped.
        bool isError = false;
        string errorMessage = string.Empty;
        
        foreach (int aktivniSklad in aktivniSklady)
        {
            string resultData = string.Empty;
            string graphQLQueryTemplate = "{ warehouseStocks( take: #take# skip: #skip# where: { warehouse: { id: { eq: #sklad# } } } order: { lastChangeDate: DESC, lastChangeTime: DESC } ) { items { id articleId  warehouseGroup { id } lastChangeDate lastChangeTime description shortCut mainMeasureUnit plu catalogue barCode stockQuantity reserved ordered salesVatRate definitionBasicSalePrice { isWithVat price } } }}";

            int totalCount = 0;
            // In full mode totalCount is fetched only for the progress text. A failure here still
            // counts as an error.
            if (fullUpdate)
            {
                resultData = await BaseApplication.S3APIWorker.CallAPI("{ warehouseStocks(where: { warehouse: { id: { eq: #sklad# } } }) { totalCount }}".Replace("#sklad#", aktivniSklad.ToString()), BaseApplication.LoginInfo.LastAgendaID);
                if (string.IsNullOrEmpty(resultData))
                {
                    isError = true;
                    errorMessage = String.Format("Při aktualizaci došlo k chybě (Empty result data TotalCount query). {0}", BaseApplication.S3APIWorker.ErrorMessage);
                }
                else
                {
                    try
                    {
                        JObject j = JObject.Parse(resultData);
                        totalCount = BaseApplication.GetJTokenIntegerValue(j.SelectToken("data.warehouseStocks"), "totalCount");
                    }
                    catch (Exception ex)
                    {
                        isError = true;
                        errorMessage = String.Format("Při parsování dat došlo k chybě. {0}", ex.Message);
                    }
                }
            }

            // Pages hold 50 records. currentSkip moves on by 50 after each request that returned
            // data.
            int currentTake = 50;
            int currentSkip = 0;
            int downloadCount = 0;
            bool makeBreakUpdate = false;

            if (!isError)
            {

                while (true)
                {
                    // Cancelling stops this warehouse before its next request.
                    if (BaseApplication.CancelFlag == true) break;

                    //Vypnu timeout zhasínání displeje
                    DeviceDisplay.Current.KeepScreenOn = true;

                    // Stops before going over the daily limit. With 990 queries already used
                    // today, a limit of 1000 and 10 made in this run, 990 + 10 >= 1000 ends the
                    // run with an error.
                    if ((BaseApplication.LoginInfo.MaxS3QueryCurrentCount + s3QueryCount) >= BaseApplication.LoginInfo.MaxS3QueryLimitCount)
                    {
                        isError = true;
                        errorMessage = "Byl dosažen maximální denní počet dotazů na službu S3API. Další volání služby S3API bude možné provést až zítra.";
                        break;
                    }

                    // #take#, #skip# and #sklad# are replaced by plain text. All three are ints,
                    // so only digits are inserted.
                    string graphQLQuery = graphQLQueryTemplate.Replace("#take#", currentTake.ToString()).Replace("#skip#", currentSkip.ToString()).Replace("#sklad#", aktivniSklad.ToString());
                    // Up to three attempts. An empty result is retried at once, and after the
                    // third one the run is marked as failed.
                    for (int errorCount = 0; errorCount <= 2; errorCount++)
                    {
                        resultData = await BaseApplication.S3APIWorker.CallAPI(graphQLQuery, BaseApplication.LoginInfo.LastAgendaID);
                        if (!string.IsNullOrEmpty(resultData)) break;
                        if (errorCount == 2)
                        {
                            isError = true;
                            errorMessage = String.Format("Při aktualizaci došlo k chybě (Empty result data Main query). {0}", BaseApplication.S3APIWorker.ErrorMessage);
                            break;
                        }
                    }
                    if (isError) break;

                    currentSkip += currentTake;
                    s3QueryCount++;

                    IEnumerable<JToken> jItems = null;
                    try
                    {
                        JObject j = JObject.Parse(resultData);
                        // SelectTokens with [*] gives each item. It yields nothing, not null, when
                        // items is empty.
                        jItems = j.SelectTokens("data.warehouseStocks.items[*]");
                    }
                    catch (Exception ex)
                    {
                        isError = true;
                        errorMessage = String.Format("Při parsování dat došlo k chybě. {0}", ex.Message);
                        break;
                    }
                    

                    // An empty page means this warehouse has no more records.
                    if (jItems.Count() == 0) break;
                    foreach (JToken jRec in jItems)
                    {
                        // downloadCount counts every record looked at, stored or not, for the
                        // progress text.
                        downloadCount++;
                        // Records come newest first, so the first one changed more than 20 minutes
                        // before the last update ends this warehouse. With a last update at 10:00,
                        // a record changed at 09:45 (09:45 + 20 = 10:05) is still stored, and one
                        // changed at 09:30 (09:50 < 10:00) stops the loop. In full mode
                        // LastDateTimeUpdate is MinValue, so this test is never true.
                        if (BaseApplication.GetJTokenDateTimeValueFromSeparateDateAndTime(jRec, "lastChangeDate", "lastChangeTime").AddMinutes(20) < settings.LastDateTimeUpdate)
                        {
                            makeBreakUpdate = true;
                            break;
                        }

                        // Stocks whose warehouseGroup id is -1 are counted but not stored,
                        // matching the groups skipped in LoadSkladyAndSkupinyFromMoney.
                        if (BaseApplication.GetJTokenIntegerValue(jRec, "warehouseGroup.id") != -1 )
                        {
                            // Local rows are matched on the remote id ID_SkSezZs. If there is no
                            // match, the record is inserted.
                            int id_SkSezZs = BaseApplication.GetJTokenIntegerValue(jRec, "id");
                            //Zjistím, jestli mám záznam v lokální databázi
                            int currentUpdateID = 0;
                            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                            {
                                cmd.CommandText = "SELECT ID FROM SkladoveZasoby WHERE ID_SkSezZs = @ID_SkSezZs";
                                cmd.Parameters.AddWithValue("@ID_SkSezZs", id_SkSezZs);
                                object? result = await cmd.ExecuteScalarAsync();
                                if (result != null)
                                {
                                    currentUpdateID = Convert.ToInt32(result.ToString());
                                }
                            }

                            bool isNewRec = currentUpdateID == 0;
                            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                            {
                                if (isNewRec)
                                {
                                    cmd.CommandText = "INSERT INTO SkladoveZasoby (ID_SkSezZs, Sklad, Cislo, Skupina, Popis, Popis_Lower, Zkratka, Zkratka_Lower, TextMJ, TextMJ_Lower, PLU, PLU_Lower, Katalog, Katalog_Lower, CarovyKod, CarovyKod_Lower, Zasoba, Rezervace, Objednano, SazbaDPH, ZaklCenaBDPH, ZaklCenaSDPH, UpdateFlag, Oblibena) VALUES (@ID_SkSezZs, @Sklad, @Cislo, @Skupina, @Popis, @Popis_Lower, @Zkratka, @Zkratka_Lower, @TextMJ, @TextMJ_Lower, @PLU, @PLU_Lower, @Katalog, @Katalog_Lower, @CarovyKod, @CarovyKod_Lower, @Zasoba, @Rezervace, @Objednano, @SazbaDPH, @ZaklCenaBDPH, @ZaklCenaSDPH, @UpdateFlag, @Oblibena)";
                                }
                                else
                                {
                                    cmd.CommandText = "UPDATE SkladoveZasoby SET ID_SkSezZs = @ID_SkSezZs, Sklad = @Sklad, Cislo = @Cislo, Skupina = @Skupina, Popis = @Popis, Popis_Lower = @Popis_Lower, Zkratka = @Zkratka, Zkratka_Lower = @Zkratka_Lower, TextMJ = @TextMJ, TextMJ_Lower = @TextMJ_Lower, PLU = @PLU, PLU_Lower = @PLU_Lower, Katalog = @Katalog, Katalog_Lower = @Katalog_Lower, CarovyKod = @CarovyKod, CarovyKod_Lower = @CarovyKod_Lower, Zasoba = @Zasoba, Rezervace = @Rezervace, Objednano = @Objednano, SazbaDPH = @SazbaDPH, ZaklCenaBDPH = @ZaklCenaBDPH, ZaklCenaSDPH = @ZaklCenaSDPH, UpdateFlag = @UpdateFlag WHERE ID = @ID";
                                }
                                cmd.Parameters.AddWithValue("@ID_SkSezZs", id_SkSezZs);
                                cmd.Parameters.AddWithValue("@Sklad", aktivniSklad);
                                cmd.Parameters.AddWithValue("@Cislo", BaseApplication.GetJTokenIntegerValue(jRec, "articleId"));
                                cmd.Parameters.AddWithValue("@Skupina", BaseApplication.GetJTokenIntegerValue(jRec, "warehouseGroup.id"));
                                cmd.Parameters.AddWithValue("@Popis", BaseApplication.GetJTokenStringValue(jRec, "description"));
                                // Each searchable text is stored twice, as received and normalised
                                // by GetNormalizeStringForFind, because GetData's LIKE search
                                // compares a normalised keyword with the *_Lower columns.
                                cmd.Parameters.AddWithValue("@Popis_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(jRec, "description")));
                                cmd.Parameters.AddWithValue("@Zkratka", BaseApplication.GetJTokenStringValue(jRec, "shortCut"));
                                cmd.Parameters.AddWithValue("@Zkratka_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(jRec, "shortCut")));
                                cmd.Parameters.AddWithValue("@TextMJ", BaseApplication.GetJTokenStringValue(jRec, "mainMeasureUnit"));
                                cmd.Parameters.AddWithValue("@TextMJ_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(jRec, "mainMeasureUnit")));
                                cmd.Parameters.AddWithValue("@PLU", BaseApplication.GetJTokenStringValue(jRec, "plu"));
                                cmd.Parameters.AddWithValue("@PLU_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(jRec, "plu")));
                                cmd.Parameters.AddWithValue("@Katalog", BaseApplication.GetJTokenStringValue(jRec, "catalogue"));
                                cmd.Parameters.AddWithValue("@Katalog_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(jRec, "catalogue")));
                                cmd.Parameters.AddWithValue("@CarovyKod", BaseApplication.GetJTokenStringValue(jRec, "barCode"));
                                cmd.Parameters.AddWithValue("@CarovyKod_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(jRec, "barCode")));
                                cmd.Parameters.AddWithValue("@Zasoba", BaseApplication.GetJTokenDecimalValue(jRec, "stockQuantity"));
                                cmd.Parameters.AddWithValue("@Rezervace", BaseApplication.GetJTokenDecimalValue(jRec, "reserved"));
                                cmd.Parameters.AddWithValue("@Objednano", BaseApplication.GetJTokenDecimalValue(jRec, "ordered"));

                                decimal sazbaDPH = BaseApplication.GetJTokenDecimalValue(jRec, "salesVatRate");
                                cmd.Parameters.AddWithValue("@SazbaDPH", sazbaDPH);

                                // Without definitionBasicSalePrice the base price is 0 and treated
                                // as without VAT.
                                decimal CenaBaseValue = 0;
                                bool CenaBaseCS = false;

                                JToken jObj = jRec.SelectToken("definitionBasicSalePrice");
                                if (jObj != null)
                                {
                                    CenaBaseCS = BaseApplication.GetJTokenBooleanValue(jObj, "isWithVat");
                                    CenaBaseValue = BaseApplication.GetJTokenDecimalValue(jObj, "price");
                                }

                                // CalculateCena derives both stored prices from the one base
                                // price, its isWithVat flag and the VAT rate.
                                cmd.Parameters.AddWithValue("@ZaklCenaBDPH", BaseApplication.CalculateCena(CenaBaseValue, CenaBaseCS, sazbaDPH, false));
                                cmd.Parameters.AddWithValue("@ZaklCenaSDPH", BaseApplication.CalculateCena(CenaBaseValue, CenaBaseCS, sazbaDPH, true));

                                cmd.Parameters.AddWithValue("@UpdateFlag", true);
                                // Oblibena is set only on insert, so an update keeps the user's
                                // favourite mark.
                                if (isNewRec)
                                {
                                    cmd.Parameters.AddWithValue("@Oblibena", false);
                                }
                                if (!isNewRec)
                                {
                                    cmd.Parameters.AddWithValue("@ID", currentUpdateID);
                                }
                                await cmd.ExecuteNonQueryAsync();
                            }

                            addedOrUpdatedCount++;
                        }
                    }

                    // Hitting an old record ends only this warehouse; the outer loop goes on with
                    // the next one.
                    if (makeBreakUpdate) break;
                    // Shows the running count, and in full mode the total too, e.g. "120/450".
                    ShowProgress(string.Format("probíhá aktualizace skladu č. {0}... načteno {1}{2} záznamů", aktivniSklad, downloadCount, fullUpdate ? "/" + totalCount.ToString() : string.Empty));

                }

            }
        }

        // Queries made are reported even after an error or cancel, so the daily count includes
        // them.
        if (s3QueryCount > 0 )
        {
            await SendMaxS3QueryCount(s3QueryCount);
        }

        // Finalisation runs only after a full pass with no error or cancel. It deletes stale rows
        // in full mode and stores the update time. An interrupted full run therefore keeps
        // LastDateTimeUpdate at MinValue, and the next run is full again.
        if (!isError && BaseApplication.CancelFlag == false)
        {
            //Finalizace vkládání
            if (fullUpdate)
            {
                try
                {
                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM SkladoveZasoby WHERE UpdateFlag = @UpdateFlag";
                        cmd.Parameters.AddWithValue("@UpdateFlag", false);
                        await cmd.ExecuteNonQueryAsync();
                    }
                }
                catch (Exception ex)
                {
                    ShowErrorMessage(String.Format("Při finalizaci tabulky došlo k chybě. {0}", ex.Message));
                }
            }
                
            //Update nastavení aktuálního zobrazení aktualizace
            settings = new SkladoveZasobyUpdateSettingsWorker();
            // Settings are loaded again into a fresh worker, and only the time and FirstUpdate are
            // changed before saving.
            await settings.Load();
            // DateTime.Now becomes the reference for the next incremental run's 20-minute cutoff.
            settings.LastDateTimeUpdate = DateTime.Now;
            settings.FirstUpdate = false;
            if (!await settings.Save())
            {
                ShowErrorMessage(settings.ErrorMessage);
            }
        }

        // Errors and cancels are reported after the finalisation step and before the page is
        // reread.
        if (isError) ShowErrorMessage(errorMessage);
        if (BaseApplication.CancelFlag == true) ShowAnyMessage("Operace byla přerušena.");

        //Updatuji caption 
        await UpdateNavBarCaption();

        // Data may have changed, so paging restarts at page 1 with a recount.
        pageCount = -1;
        pageIndex = 1;
        await GetData();

        //Zapnu zpět timeout zhasínání displeje
        DeviceDisplay.Current.KeepScreenOn = false;

        HideProgress();
        Result = true;
        return Result;
    }
    /// <summary>
    /// Demo version of MakeUpdate. It makes the demo warehouse the only selected one and saves that
    /// to the settings, then refreshes the local warehouse and group tables. It then upserts each
    /// sample record from demoDataDict, waiting 1000 ms per record in full mode and 300 ms
    /// otherwise. No rows are deleted, and the update time is saved after the loop.
    /// </summary>
    private async Task<bool> MakeUpdateDEMOVersion()
    {
        bool Result = false;

        BaseApplication.CancelFlag = false;
        ShowProgress("probíhá aktualizace dat, prosím čekejte...");

        SkladoveZasobyUpdateSettingsWorker settings = new SkladoveZasobyUpdateSettingsWorker();
        if (!await settings.Load())
        {
            ShowErrorMessage(settings.ErrorMessage);
            HideProgress();
            return Result;
        }


        await LoadSkladyAndSkupinyFromMoney();
        // Index 0 is the single warehouse read from the demo file.
        int aktivniSklad = seznamSkladuFromMoney[0].Cislo;

        // Stored in the same bracketed form that SkladyIDs uses elsewhere, e.g. "<5>".
        settings.SkladyIDs = string.Format("<{0}>", aktivniSklad);
        await settings.Save();

        //ULOŽENÍ AKTUÁLNÍHO ADRESÁŘE SKLADŮ A SKUPIN
        if (!await SaveSkladyAndSkupinyToLocalDB())
        {
            HideProgress();
            return Result;
        }
        if (!await LoadSkladyAndSkupinyFromLocalDB())
        {
            HideProgress();
            return Result;
        }


        //BUĎ PROVEDU FULL UPDATE nebo UPDATE od posledního data           
        bool fullUpdate = settings.LastDateTimeUpdate == DateTime.MinValue;

        // CancelFlag is checked before each record, so a cancel stops at the next one.
        foreach (KeyValuePair<int, string> dictItem in demoDataDict)
        {
            if (BaseApplication.CancelFlag == true) break;
            await Task.Delay(fullUpdate ? 1000 : 300);

            JObject j = JObject.Parse(dictItem.Value);
            JToken jRec = j.SelectToken(string.Format("data.warehouseStocks.items[0]"));

            int id_SkSezZs = BaseApplication.GetJTokenIntegerValue(jRec, "id");
            //Zjistím, jestli mám záznam v lokální databázi
            int currentUpdateID = 0;
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "SELECT ID FROM SkladoveZasoby WHERE ID_SkSezZs = @ID_SkSezZs";
                cmd.Parameters.AddWithValue("@ID_SkSezZs", id_SkSezZs);
                object? result = await cmd.ExecuteScalarAsync();
                if (result != null)
                {
                    currentUpdateID = Convert.ToInt32(result.ToString());
                }
            }

            bool isNewRec = currentUpdateID == 0;
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                if (isNewRec)
                {
                    cmd.CommandText = "INSERT INTO SkladoveZasoby (ID_SkSezZs, Sklad, Cislo, Skupina, Popis, Popis_Lower, Zkratka, Zkratka_Lower, TextMJ, TextMJ_Lower, PLU, PLU_Lower, Katalog, Katalog_Lower, CarovyKod, CarovyKod_Lower, Zasoba, Rezervace, Objednano, SazbaDPH, ZaklCenaBDPH, ZaklCenaSDPH, UpdateFlag, Oblibena) VALUES (@ID_SkSezZs, @Sklad, @Cislo, @Skupina, @Popis, @Popis_Lower, @Zkratka, @Zkratka_Lower, @TextMJ, @TextMJ_Lower, @PLU, @PLU_Lower, @Katalog, @Katalog_Lower, @CarovyKod, @CarovyKod_Lower, @Zasoba, @Rezervace, @Objednano, @SazbaDPH, @ZaklCenaBDPH, @ZaklCenaSDPH, @UpdateFlag, @Oblibena)";
                }
                else
                {
                    cmd.CommandText = "UPDATE SkladoveZasoby SET ID_SkSezZs = @ID_SkSezZs, Sklad = @Sklad, Cislo = @Cislo, Skupina = @Skupina, Popis = @Popis, Popis_Lower = @Popis_Lower, Zkratka = @Zkratka, Zkratka_Lower = @Zkratka_Lower, TextMJ = @TextMJ, TextMJ_Lower = @TextMJ_Lower, PLU = @PLU, PLU_Lower = @PLU_Lower, Katalog = @Katalog, Katalog_Lower = @Katalog_Lower, CarovyKod = @CarovyKod, CarovyKod_Lower = @CarovyKod_Lower, Zasoba = @Zasoba, Rezervace = @Rezervace, Objednano = @Objednano, SazbaDPH = @SazbaDPH, ZaklCenaBDPH = @ZaklCenaBDPH, ZaklCenaSDPH = @ZaklCenaSDPH, UpdateFlag = @UpdateFlag WHERE ID = @ID";
                }
                cmd.Parameters.AddWithValue("@ID_SkSezZs", id_SkSezZs);
                cmd.Parameters.AddWithValue("@Sklad", aktivniSklad);
                cmd.Parameters.AddWithValue("@Cislo", BaseApplication.GetJTokenIntegerValue(jRec, "articleId"));
                cmd.Parameters.AddWithValue("@Skupina", BaseApplication.GetJTokenIntegerValue(jRec, "warehouseGroup.id"));
                cmd.Parameters.AddWithValue("@Popis", BaseApplication.GetJTokenStringValue(jRec, "description"));
                cmd.Parameters.AddWithValue("@Popis_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(jRec, "description")));
                cmd.Parameters.AddWithValue("@Zkratka", BaseApplication.GetJTokenStringValue(jRec, "shortCut"));
                cmd.Parameters.AddWithValue("@Zkratka_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(jRec, "shortCut")));
                cmd.Parameters.AddWithValue("@TextMJ", BaseApplication.GetJTokenStringValue(jRec, "mainMeasureUnit"));
                cmd.Parameters.AddWithValue("@TextMJ_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(jRec, "mainMeasureUnit")));
                cmd.Parameters.AddWithValue("@PLU", BaseApplication.GetJTokenStringValue(jRec, "plu"));
                cmd.Parameters.AddWithValue("@PLU_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(jRec, "plu")));
                cmd.Parameters.AddWithValue("@Katalog", BaseApplication.GetJTokenStringValue(jRec, "catalogue"));
                cmd.Parameters.AddWithValue("@Katalog_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(jRec, "catalogue")));
                cmd.Parameters.AddWithValue("@CarovyKod", BaseApplication.GetJTokenStringValue(jRec, "barCode"));
                cmd.Parameters.AddWithValue("@CarovyKod_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(jRec, "barCode")));
                cmd.Parameters.AddWithValue("@Zasoba", BaseApplication.GetJTokenDecimalValue(jRec, "stockQuantity"));
                cmd.Parameters.AddWithValue("@Rezervace", BaseApplication.GetJTokenDecimalValue(jRec, "reserved"));
                cmd.Parameters.AddWithValue("@Objednano", BaseApplication.GetJTokenDecimalValue(jRec, "ordered"));

                decimal sazbaDPH = BaseApplication.GetJTokenDecimalValue(jRec, "salesVatRate");
                cmd.Parameters.AddWithValue("@SazbaDPH", sazbaDPH);

                // Demo records carry full price definitions. The base price is the first
                // definition's salePrices entry with sequence 1, or 0 when there is none.
                JToken jsp = jRec.SelectToken("definitionSalePrices[0]");
                bool CenaBaseCS = BaseApplication.GetJTokenBooleanValue(jsp, "isWithVat");
                decimal CenaBaseValue = 0;
                foreach (JToken jLev in jsp.SelectTokens("salePrices[*]"))
                {
                    if (BaseApplication.GetJTokenIntegerValue(jLev, "sequence") == 1)
                    {
                        CenaBaseValue = BaseApplication.GetJTokenDecimalValue(jLev, "price");
                        break;
                    }
                }

                cmd.Parameters.AddWithValue("@ZaklCenaBDPH", BaseApplication.CalculateCena(CenaBaseValue, CenaBaseCS, sazbaDPH, false));
                cmd.Parameters.AddWithValue("@ZaklCenaSDPH", BaseApplication.CalculateCena(CenaBaseValue, CenaBaseCS, sazbaDPH, true));

                cmd.Parameters.AddWithValue("@UpdateFlag", true);
                if (isNewRec)
                {
                    cmd.Parameters.AddWithValue("@Oblibena", false);
                }
                if (!isNewRec)
                {
                    cmd.Parameters.AddWithValue("@ID", currentUpdateID);
                }
                await cmd.ExecuteNonQueryAsync();
                // Re-renders after each record while the loop is still running.
                StateHasChanged();
            }
        }

        //Update nastavení aktuálního zobrazení aktualizace
        settings = new SkladoveZasobyUpdateSettingsWorker();
        await settings.Load();
        settings.LastDateTimeUpdate = DateTime.Now;
        settings.FirstUpdate = false;
        if (!await settings.Save())
        {
            ShowErrorMessage(settings.ErrorMessage);
        }
        if (BaseApplication.CancelFlag == true) ShowAnyMessage("Operace byla přerušena.");

        //Updatuji caption 
        await UpdateNavBarCaption();

        pageCount = -1;
        pageIndex = 1;
        await GetData();

        //Zapnu zpět timeout zhasínání displeje
        DeviceDisplay.Current.KeepScreenOn = false;

        HideProgress();
        Result = true;
        return Result;
    }
    /// <summary>
    /// Applies state from a return to this page. Only when CurrentCallBackObject points back to
    /// /warehousestockslist are the page index and keyword restored from its SimpleSettings data.
    /// For the five listed cart operations the cart is reopened with the same data. The object is
    /// then set to null so the state is applied once.
    /// </summary>
    private void LoadCallBackProperty()
    {
        if (BaseApplication.CurrentCallBackObject != null)
        {
            if (BaseApplication.CurrentCallBackObject.BackObject == "/warehousestockslist")
            {
                SimpleSettings settings = new SimpleSettings(BaseApplication.CurrentCallBackObject.Data);
                // ReadInteger falls back to page 1 when no index was saved.
                pageIndex = settings.ReadInteger("warehousestockslist", "PageIndex", 1);
                searchKeyword = settings.ReadString("warehousestockslist", "SearchKeyword", string.Empty);

                string shoppingCartAction = settings.ReadString("warehousestockslist", "OperationName", string.Empty);
                if (shoppingCartAction == "selectshoppingcartodberatel" || shoppingCartAction == "selectshoppingcartkonprijemce" || shoppingCartAction == "selectshoppingcartvfakturaoffline" || shoppingCartAction == "selectshoppingcartvfakturaonline" || shoppingCartAction == "selectshoppingcartvnabidkaonline" )
                {
                    ShowShoppingCart = true;
                    shoppingCallBackData = BaseApplication.CurrentCallBackObject.Data;
                }
                BaseApplication.CurrentCallBackObject = null;                  
            }
        }
    }
    /// <summary>
    /// Rebuilds the title from the stored update settings and appends the last update time when
    /// there is one. It also refreshes lastDateTimeUpdate and showFirstUpdateInfo, which
    /// CheckAutoUpdate reads next.
    /// </summary>
    private async Task UpdateNavBarCaption()
    {
        topNavbarCaption = "Skladové zásoby";
        showFirstUpdateInfo = false;
        
        //Načtu info o aktualizaci a podle toho vytvořím titulku
        SkladoveZasobyUpdateSettingsWorker settingsWorker = new SkladoveZasobyUpdateSettingsWorker();
        await settingsWorker.Load();
        if (settingsWorker.LastDateTimeUpdate != DateTime.MinValue)
        {
            topNavbarCaption += string.Format(" ({0})", GetUpdateDateTimeText(settingsWorker.LastDateTimeUpdate));
        }
        lastDateTimeUpdate = settingsWorker.LastDateTimeUpdate;
        // FirstUpdate true switches the page to the first-update info panel.
        if ( settingsWorker.FirstUpdate == true ) showFirstUpdateInfo = true;
    }
    //Zjistění jestli se má provést autoupdate
    private async Task CheckAutoUpdate()
    {
        // No automatic update while the first-update info is shown.
        if (showFirstUpdateInfo) return;

        //Pokud je auto update vypnutá, nebudu něco dělat
        if (BaseApplication.AutoUpdateInterval == -1) return;

        //Zjistím stav připojení
        if (BaseApplication.InternetIsAvailable == false) return;

        // When IgnoreAutoUpdateOnMobileData is set, an update on mobile data is skipped.
        if (BaseApplication.IgnoreAutoUpdateOnMobileData && BaseApplication.IsMobileData == true)
        {
            return;
        }

        // Updates once the interval in hours has passed. With an interval of 4 and a last update
        // at 08:00, it runs from 12:00 on. A never-updated list (MinValue) qualifies at once.
        if (DateTime.Now > lastDateTimeUpdate.AddHours(BaseApplication.AutoUpdateInterval))
        {
            await MakeUpdate();
        }
    }
    /// <summary>
    /// Handles main buttons from BaseAppRoutines. 1 opens the functions menu and 2 starts an
    /// update. 3 closes the detail card if it is open, or else returns to /mainpanel.
    /// </summary>
    private async Task MainButtonClick(int ButtonNumber)
    {
        switch (ButtonNumber)
        {
            case 1:
                ShowOtherFunctionsWindow = true;
                StateHasChanged();
                break;
            case 2:
                await MakeUpdate();
                break;
            case 3:
                if (ShowDetailWindow)
                {
                    ZasobaDetailCloseClick();
                }
                else { navManager.NavigateTo("/mainpanel", false, false); } ; 
                break;
        }
    }
    #endregion
}
