/*
 * Shows the documents of one module, picked by the moneymodule query value, as a paged list read
 * from a local SQLite table, with keyword search, a filter, a detail card and an update from the
 * S3API service. OnInitializedAsync validates the module, rights and licence, loads the filter,
 * then calls GetData, UpdateNavBarCaption and CheckAutoUpdate in that order before setting
 * pageIsReady for BuildRenderTree. GetData merges the filter and searchKeyword into one WHERE
 * clause, recounts pages only when pageCount is -1, and replaces dokladyList with one page.
 * MakeUpdate downloads items through paged GraphQL queries and upserts them into the module's
 * table, deleting stale rows only after a clean full run; MakeUpdateDEMOVersion writes
 * demoDataDict entries the same way. The paging, search and filter handlers change pageIndex,
 * pageCount, searchKeyword or the filter and then call GetData, while the Show* flags decide which
 * dialogs BuildRenderTree emits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Data.Sqlite;
using Microsoft.JSInterop;
using MiniFrameS3.Components.Shared;
using Newtonsoft.Json.Linq;

namespace MiniFrameS3.Components.Pages
{
    /// <summary>
    /// Seznam dokladů
    /// </summary>
    [Route("/documentlist")]
    public class DocumentList : BaseAppPage
    {

        /// <summary>
        /// Used only to call the JavaScript function OnScrollEvent, once at the end of
        /// OnInitializedAsync and again at the end of every GetData call.
        /// </summary>
        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        /// <summary>
        /// Every exit from this page calls NavigateTo with forceLoad and replace both false. The
        /// target is /mainpanel or, in record-selection mode, the callback BackObject.
        /// </summary>
        [Inject]
        private NavigationManager navManager { get; set; }

        /// <summary>
        /// Zobrazení informace o první aktualizaci
        /// </summary>
        private bool showFirstUpdateInfo;

        /// <summary>
        /// Detail zobrazeného dokladu
        /// </summary>
        private JToken documentDetail;

        /// <summary>
        /// Režim výběru záznamu (otevřeno z katalogové karty)
        /// </summary>
        private bool selectRecordMode;

        /// <summary>
        /// Aktuální modul
        /// </summary>
        private MoneyModuleTypeEnum moneyModuleType;

        /// <summary>
        /// Filtr dat
        /// </summary>
        private DokladyFilterWorker filter;

        /// <summary>
        /// Rows of the page currently shown. GetData assigns a new empty list before reading, so
        /// the rows of an earlier page are dropped, not merged with the new ones.
        /// </summary>
        private List<DokladyList> dokladyList = new List<DokladyList>();
        /// <summary>
        /// One-based page number. PreviousPage stops at 1 and NextPage at pageCount. Every change
        /// of search keyword, filter or table content resets it to 1.
        /// </summary>
        private int pageIndex = 1;
        /// <summary>
        /// -1 means the page count is stale. GetData runs its COUNT(*) query only in that case and
        /// stores the result, so each change of keyword, filter or table content sets it back to -1
        /// together with pageIndex = 1. Plain page moves keep the stored value and skip the count.
        /// </summary>
        private int pageCount = -1;
        /// <summary>
        /// While true, BuildRenderTree leaves out both navbars and the list. GetData sets it to
        /// true before its queries and back to false after the rows are read.
        /// </summary>
        private bool loadingData = true;
        /// <summary>
        /// Active search text as the user typed it; empty means no keyword condition. GetData wraps
        /// a copy in % wildcards, so this field stays unwrapped and the search button can test it
        /// for the active style.
        /// </summary>
        private string searchKeyword = string.Empty;
        /// <summary>
        /// Header text: the module's readable name plus, once an update has been recorded, the
        /// days-back setting and the last update time, both built by UpdateNavBarCaption.
        /// </summary>
        private string topNavbarCaption = string.Empty;
        /// <summary>
        /// Small caption above the partner line of every row. OnInitializedAsync sets it from
        /// existsApiRights, so the same five module types that can hide purchase prices read
        /// "Dodavatel" and all the others read "Odběratel".
        /// </summary>
        private string odbDodCaption = string.Empty;
        /// <summary>
        /// Colour of the partner name and of the total amount in every row. OnInitializedAsync sets
        /// it to gold before the list is first rendered.
        /// </summary>
        private string dokladMainColorName = string.Empty;
        /// <summary>
        /// Time of the last recorded update, copied from DokladyUpdateSettingsWorker by
        /// UpdateNavBarCaption. CheckAutoUpdate compares it with the interval, and it stays
        /// DateTime.MinValue when no update has been recorded.
        /// </summary>
        private DateTime lastDateTimeUpdate = DateTime.MinValue;

        /// <summary>
        /// Module number from the query string, e.g. /documentlist?moneymodule=3 yields 3.
        /// OnInitializedAsync range-checks it against the count of enum names before casting it to
        /// MoneyModuleTypeEnum, and any out-of-range value sends the user to /mainpanel.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "moneymodule")]
        public int MoneyModuleParam { get; set; }

        /// <summary>
        /// Zobrazení okna pro zadání vyhledávaného klíčového slova
        /// </summary>
        public bool ShowSearchWindow { get; set; } = false;

        /// <summary>
        /// Zobrazení okna pro posun / nastavení požadované stránky
        /// </summary>
        public bool ShowPageShiftWindow { get; set; } = false;

        /// <summary>
        /// Zobrazení okna s ostatními funkcemi AR aplikace
        /// </summary>
        public bool ShowOtherFunctionsWindow { get; set; } = false;

        /// <summary>
        /// Zobrazení okna pro nastavení aktualizace dat
        /// </summary>
        public bool ShowDokladyUpdateSettings { get; set; } = false;

        /// <summary>
        /// Zobrazení okna pro nastavení filtru dat
        /// </summary>
        public bool ShowDokladyFilter { get; set; } = false;

        /// <summary>
        /// Zobrazení detailu záznamu
        /// </summary>
        public bool ShowDetailWindow { get; set; } = false;

        /// <summary>
        /// Nákupní ceny jsou skryty
        /// </summary>
        private bool hideNakupniCena { get { return (moneyModuleType == MoneyModuleTypeEnum.FakturaPrijata || moneyModuleType == MoneyModuleTypeEnum.ObjednavkaVystavena || moneyModuleType == MoneyModuleTypeEnum.NabidkaPrijata || moneyModuleType == MoneyModuleTypeEnum.PoptavkaVystavena || moneyModuleType == MoneyModuleTypeEnum.DodaciListPrijaty) ? !BaseApplication.LoginInfo.AR_PorizovaciCeny : false; } }

        /// <summary>
        /// Je modul fakturace vystavené nebo přijaté
        /// </summary>
        private bool isFaktura { get { return moneyModuleType == MoneyModuleTypeEnum.FakturaVystavena || moneyModuleType == MoneyModuleTypeEnum.FakturaPrijata; } }

        /// <summary>
        /// Vykreslení stránky
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {

            // BaseAppRoutines is emitted before the readiness check, so the component that reports
            // button numbers to MainButtonClick is present even while OnInitializedAsync is still
            // loading or has stopped early. The integer given to each builder call is a sequence
            // number fixed per source position, and Blazor's diffing relies on these numbers
            // staying constant. New elements need new numbers rather than a renumbering of the
            // existing ones.
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            // pageIsReady is cleared at the start of OnInitializedAsync and set there only after
            // the filter has been created and the data, caption and auto-update steps are done.
            // Stopping here keeps the code below, which calls filter.IsDefaultFilter, from running
            // before filter is assigned.
            if (!pageIsReady) { return; }

            // The outer container is closed by the last CloseElement of this method. Every element
            // opened in the branches below is closed inside its own branch, so this pairing holds
            // on every path.
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");

            // Each dialog is rendered only while its Show flag is set. The callbacks clear their
            // own flag, so closing a dialog is simply a rerender without that component.
            if (ShowSearchWindow)
            {

                // SearchAction receives the typed text, and an empty string means the dialog was
                // dismissed without a search.
                builder.OpenComponent<SearchWindow>(5);
                builder.AddComponentParameter(6, "Caption", "Zadejte hledané slovo");
                builder.AddComponentParameter(7, "SearchAction", EventCallback.Factory.Create<string>(this, SearchAction));
                builder.CloseComponent();

            }

            // The dialog gets the current pageIndex and pageCount. Its three callbacks are
            // RefreshCurrentPage (close only), GoToStartPage and GoToEndPage.
            if (ShowPageShiftWindow)
            {

                builder.OpenComponent<MiniFrameS3.Components.Shared.PageShift>(8);
                builder.AddComponentParameter(9, "CurrentPageIndex", pageIndex);
                builder.AddComponentParameter(10, "CurrentPageCount", pageCount);
                builder.AddComponentParameter(11, "RefreshCurrentPage", EventCallback.Factory.Create<int>(this, RefreshCurrentPage));
                builder.AddComponentParameter(12, "GoToStartPage", EventCallback.Factory.Create<int>(this, GoToStartPage));
                builder.AddComponentParameter(13, "GoToEndPage", EventCallback.Factory.Create<int>(this, GoToEndPage));
                builder.CloseComponent();

            }

            // "Nastavení aktualizace;1" is the only menu record. OtherFunctionsAction opens the
            // update settings only when the code "1" comes back.
            if (ShowOtherFunctionsWindow)
            {

                builder.OpenComponent<PopUpMenu>(14);
                builder.AddComponentParameter(15, "Caption", "Funkce");
                builder.AddComponentParameter(16, "WindowStyle", "height: 125px;");
                builder.AddComponentParameter(17, "MenuRecords", "Nastavení aktualizace;1");
                builder.AddComponentParameter(18, "PopUpMenuAction", EventCallback.Factory.Create<string>(this, OtherFunctionsAction));
                builder.CloseComponent();

            }

            // On a true result DokladyUpdateSettingsAction starts MakeUpdate, so the saved
            // settings take effect at once.
            if (ShowDokladyUpdateSettings)
            {

                builder.OpenComponent<DokladyUpdateSettings>(19);
                builder.AddComponentParameter(20, "MoneyModuleType", moneyModuleType);
                builder.AddComponentParameter(21, "ResultAction", EventCallback.Factory.Create<bool>(this, DokladyUpdateSettingsAction));
                builder.CloseComponent();

            }

            // On a true result DokladyFilterAction reloads the saved filter and fetches again from
            // page 1 with a recount.
            if (ShowDokladyFilter)
            {

                builder.OpenComponent<DokladyFilter>(22);
                builder.AddComponentParameter(23, "MoneyModuleType", moneyModuleType);
                builder.AddComponentParameter(24, "ResultAction", EventCallback.Factory.Create<bool>(this, DokladyFilterAction));
                builder.CloseComponent();

            }

            // documentDetail is the JSON item fetched by DokladDetailClick. HideNakupniCena passes
            // the same price masking that the list applies to its amounts.
            if (ShowDetailWindow)
            {

                builder.OpenComponent<DocumentCard>(25);
                builder.AddComponentParameter(26, "Document", documentDetail);
                builder.AddComponentParameter(27, "MoneyModuleType", moneyModuleType);
                builder.AddComponentParameter(28, "HideNakupniCena", hideNakupniCena);
                builder.CloseComponent();

            }

            // The header and the list appear only after GetData has finished reading rows. During
            // a fetch, only the open dialogs remain visible.
            if (!loadingData)
            {

                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "top-navbar");
                builder.OpenElement(31, "div");
                builder.AddContent(32, topNavbarCaption);
                builder.CloseElement();
                builder.CloseElement();
                // An empty block 48px high follows the top bar; a matching 48px paragraph is
                // emitted after the list.
                builder.AddMarkupContent(33, "<div style=\"height:48px\"></div>");

                // While the first update has not yet run (worker.FirstUpdate), only
                // FirstUpdateInfo is shown here instead of the bottom bar and the list.
                // CheckAutoUpdate also returns early in that state.
                if (showFirstUpdateInfo)
                {

                    builder.OpenComponent<FirstUpdateInfo>(34);
                    builder.CloseComponent();

                }
                else
                {

                    // Spodní lišta s tlačítky
                    builder.OpenElement(35, "div");
                    // The previous button, the page indicator and the next button come first.
                    // PreviousPage and NextPage ignore clicks at either end and while
                    // BaseApplication.DownloadDataIsProgress is set.
                    builder.AddAttribute(36, "class", "bottom-navbar");

                    builder.OpenElement(37, "button");
                    builder.AddAttribute(38, "id", "bottom-navbar-button-previous");
                    builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                    builder.AddMarkupContent(40, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/left-arrow.png')\"></span>");
                    builder.CloseElement();
                    builder.AddMarkupContent(41, "\r\n");

                    builder.OpenElement(42, "button");
                    builder.AddAttribute(43, "style", "color:gray;");
                    builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PageShift));
                    // Shows, for example, "2/7" for page 2 of 7. A click opens the PageShift
                    // dialog through PageShift.
                    builder.AddContent(45, pageIndex);
                    builder.AddContent(46, "/");
                    builder.AddContent(47, pageCount);
                    builder.CloseElement();
                    builder.AddMarkupContent(48, "\r\n");

                    builder.OpenElement(49, "button");
                    builder.AddAttribute(50, "id", "bottom-navbar-button-next");
                    builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                    builder.AddMarkupContent(52, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/right-arrow.png');\"></span>");
                    builder.CloseElement();

                    // Tlačítko vyhledávání
                    string buttonStyle = string.Empty;
                    // Default look of the search button. buttonStyle and iconStyle are reset and
                    // reused for the filter button below.
                    string iconStyle = "background-image: url('/images/searchbtn.png');margin-right: 12px";

                    // A non-empty searchKeyword turns the button dark orange with the active icon.
                    // In that state SearchClick clears the search instead of opening the dialog.
                    if (!string.IsNullOrEmpty(searchKeyword))
                    {

                        buttonStyle = "color: darkorange;";
                        iconStyle = "background-image: url('/images/search-activebtn.png');margin-right: 12px";

                    }

                    builder.OpenElement(53, "button");
                    builder.AddAttribute(54, "id", "bottom-navbar-button-search");
                    builder.AddAttribute(55, "style", buttonStyle);
                    builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchClick));
                    builder.OpenElement(57, "span");
                    builder.AddAttribute(58, "class", "bottom-navbar-button-icon");
                    builder.AddAttribute(59, "style", iconStyle);
                    builder.CloseElement();
                    builder.AddMarkupContent(60, "<span id=\"list-button-search-text\">Najít</span>");
                    builder.CloseElement();

                    // Tlačítko filtru
                    if (moneyModuleType != MoneyModuleTypeEnum.Prodejka)
                    {

                        // Prodejka gets no filter button. The filter switch in GetData also has no
                        // case for it, so its list is narrowed only by the keyword.
                        buttonStyle = string.Empty;
                        iconStyle = "background-image: url('/images/filterbtn.png');margin-right: 12px";

                        // filter is assigned in OnInitializedAsync before pageIsReady is set to
                        // true there. A non-default filter turns this button dark orange in the
                        // same way as an active search.
                        if (!filter.IsDefaultFilter())
                        {

                            buttonStyle = "color: darkorange;";
                            iconStyle = "background-image: url('/images/filter-activebtn.png');margin-right: 12px";

                        }

                        builder.OpenElement(61, "button");
                        builder.AddAttribute(62, "id", "bottom-navbar-button-filter");
                        builder.AddAttribute(63, "style", buttonStyle);
                        builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FilterClick));
                        builder.OpenElement(65, "span");
                        builder.AddAttribute(66, "class", "bottom-navbar-button-icon");
                        builder.AddAttribute(67, "style", iconStyle);
                        builder.CloseElement();
                        builder.AddMarkupContent(68, "<span id=\"note-list-button-filter-text\">Filtr</span>");
                        builder.CloseElement();

                    }

                    // Closes the bottom-navbar div. The list grid follows as its sibling.
                    builder.CloseElement();

                    // Seznam dokladů
                    builder.OpenElement(69, "div");
                    // A single-column outer grid. Each document becomes one cell of it that holds
                    // its own five-column grid.
                    builder.AddAttribute(70, "class", "grid-container");
                    builder.AddAttribute(71, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");

                    // Zebra striping: rowIndex starts at 1, is incremented before use and wraps
                    // from 3 back to 1. The first record therefore gets list-grid-record2, the
                    // second list-grid-record, the third list-grid-record2 again, and so on.
                    int rowIndex = 1;

                    if (dokladyList != null)
                    {

                        foreach (DokladyList record in dokladyList)
                        {

                            rowIndex++;

                            if (rowIndex > 2) { rowIndex = 1; }

                            string rowClass = rowIndex == 2 ? "list-grid-record2" : "list-grid-record";

                            // Computes per-row colours: the background of the document number,
                            // plus the colour and text of the overdue badge. Both badge values
                            // stay empty unless an unpaid invoice is past its due date.
                            GetColorProperties(record, out string colorName, out string colorNameForPoSplatnosti, out string poSplatnostiText);

                            builder.OpenElement(72, "div");
                            builder.AddAttribute(73, "class", rowClass);
                            // The lambda captures this iteration's record, so each row's click
                            // passes its own DokladyList to DokladDetailClick.
                            builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DokladDetailClick(record)));

                            builder.OpenElement(75, "div");
                            builder.AddAttribute(76, "class", "grid-container");
                            // Five columns: issue date, completion or due date, total with VAT,
                            // amount remaining and currency, with 10% for the currency column.
                            // Rows styled with 1 / span 5 take the full width.
                            builder.AddAttribute(77, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto auto auto auto 10%; grid-template-rows: auto;");

                            builder.OpenElement(78, "div");
                            builder.AddAttribute(79, "style", "grid-column: 1 / span 5;");
                            builder.AddMarkupContent(80, "<span class=\"mark2-gold-image\" style=\"margin-right: 5px; margin-top: -3px;\"></span>\r\n");
                            builder.OpenElement(81, "span");
                            // colorName comes from GetColorProperties: deeppink for credit notes,
                            // deepskyblue for cancelled documents, dimgray for non-invoice
                            // documents with a stored completion date, and #a3a3a3 otherwise.
                            builder.AddAttribute(82, "style", string.Format("background-color: {0};color: black;padding: 1px 3px 1px 3px;border-radius: 5px;", colorName));
                            builder.AddContent(83, record.CisloDokladu);
                            builder.CloseElement();
                            builder.AddMarkupContent(84, "\r\n");
                            builder.OpenElement(85, "span");
                            builder.AddAttribute(86, "style", "padding-left: 5px");
                            builder.AddContent(87, record.PopisDokladu);
                            builder.CloseElement();
                            builder.CloseElement();

                            // Only unpaid invoices past their due date get this badge, e.g. "3 dny
                            // po splatnosti" on a coral background.
                            if (!string.IsNullOrEmpty(poSplatnostiText))
                            {

                                builder.OpenElement(88, "div");
                                builder.AddAttribute(89, "style", "grid-column: 1 / span 5;");
                                builder.OpenElement(90, "span");
                                builder.AddAttribute(91, "style", string.Format("background-color: {0};color: black;padding: 1px 3px 1px 3px;border-radius: 5px;font-size: 0.7em;", colorNameForPoSplatnosti));
                                builder.AddContent(92, poSplatnostiText);
                                builder.CloseElement();
                                builder.CloseElement();

                            }

                            builder.OpenElement(93, "div");
                            builder.AddAttribute(94, "class", "list-grid-record-small-caption");
                            builder.AddAttribute(95, "style", "grid-column: 1 / span 5;");
                            // The same caption appears on every row; it is chosen once per module
                            // in OnInitializedAsync.
                            builder.AddContent(96, odbDodCaption);
                            builder.CloseElement();

                            // The partner name is coloured with dokladMainColorName, which
                            // OnInitializedAsync sets to gold.
                            string style = string.Format("color:{0};", dokladMainColorName);

                            // Column captions by module: invoices show "Splatno" and "Zbývá
                            // uhradit", other modules show "Vyřízeno" and an empty fourth caption.
                            // Prodejka also blanks the second caption, because MakeUpdate never
                            // stores a completion date for it.
                            string splatnoCaption = isFaktura ? "Splatno" : "Vyřízeno";

                            if (moneyModuleType == MoneyModuleTypeEnum.Prodejka) { splatnoCaption = string.Empty; }

                            string zbyvaCaption = isFaktura ? "Zbývá uhradit" : string.Empty;

                            builder.OpenElement(97, "div");
                            builder.AddAttribute(98, "style", "grid-column: 1 / span 5;");
                            builder.OpenElement(99, "span");
                            builder.AddAttribute(100, "style", style);
                            builder.AddContent(101, record.OdbDod_Nazev);
                            builder.CloseElement();
                            builder.AddContent(102, ", ");
                            builder.AddContent(103, record.OdbDod_Ulice);
                            builder.AddContent(104, ", ");
                            builder.AddContent(105, record.OdbDod_Misto);
                            builder.CloseElement();
                            builder.AddMarkupContent(106, "\r\n");

                            // Popisky sloupců
                            builder.AddMarkupContent(107, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Vystaveno</div>\r\n");
                            builder.OpenElement(108, "div");
                            builder.AddAttribute(109, "class", "list-grid-record-small-caption");
                            builder.AddAttribute(110, "style", "text-align: right;");
                            builder.AddContent(111, splatnoCaption);
                            builder.CloseElement();
                            builder.AddMarkupContent(112, "\r\n");
                            builder.AddMarkupContent(113, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Celkem s DPH</div>\r\n");
                            builder.OpenElement(114, "div");
                            builder.AddAttribute(115, "class", "list-grid-record-small-caption");
                            builder.AddAttribute(116, "style", "text-align: right;");
                            builder.AddContent(117, zbyvaCaption);
                            builder.CloseElement();
                            builder.AddMarkupContent(118, "\r\n");
                            builder.AddMarkupContent(119, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Měna</div>");

                            // Hodnoty
                            string text = record.DatumVystaveni.ToString("d.M.yyyy");

                            builder.OpenElement(120, "div");
                            builder.AddAttribute(121, "class", "list-grid-record-minor-value");
                            builder.AddAttribute(122, "style", "text-align: right;");
                            builder.AddContent(123, text);
                            builder.CloseElement();

                            // Second value column: empty for Prodejka. Delivery notes show "ano"
                            // or "ne" depending on whether a completion date is stored; MakeUpdate
                            // stores the issue date there only when an invoice number exists,
                            // otherwise DateTime.MinValue. Other modules show the date itself, or
                            // nothing when IsEmptyMoneyDate reports no date.
                            if (moneyModuleType == MoneyModuleTypeEnum.Prodejka)
                            {

                                text = string.Empty;

                            }
                            else if (moneyModuleType == MoneyModuleTypeEnum.DodaciListVystaveny || moneyModuleType == MoneyModuleTypeEnum.DodaciListPrijaty)
                            {

                                text = BaseApplication.IsEmptyMoneyDate(record.DatumSplatnostiVyrizeni) ? "ne" : "ano";

                            }
                            else if (BaseApplication.IsEmptyMoneyDate(record.DatumSplatnostiVyrizeni))
                            {

                                text = string.Empty;

                            }
                            else
                            {

                                text = record.DatumSplatnostiVyrizeni.ToString("d.M.yyyy");

                            }

                            builder.OpenElement(124, "div");
                            builder.AddAttribute(125, "class", "list-grid-record-minor-value");
                            builder.AddAttribute(126, "style", "text-align: right;");
                            builder.AddContent(127, text);
                            builder.CloseElement();

                            // The total is formatted with N2 in the current culture. For the five
                            // purchase-side modules it is replaced by "***,**" when the login
                            // lacks AR_PorizovaciCeny.
                            text = record.CelkemSDPH.ToString("N2");

                            if (hideNakupniCena) { text = "***,**"; }

                            style = string.Format("text-align: right; color:{0};", dokladMainColorName);

                            builder.OpenElement(128, "div");
                            builder.AddAttribute(129, "style", style);
                            builder.AddContent(130, text);
                            builder.CloseElement();

                            // A remaining amount exists only for invoices. For other modules this
                            // column stays empty and keeps the style set for the total column.
                            text = string.Empty;

                            if (isFaktura)
                            {

                                text = record.ZbyvaUhradit.ToString("N2");

                                style = "text-align: right;";

                                // Overdue invoices reuse the badge colour (coral) for the
                                // remaining amount. All others keep the default text colour.
                                if (!string.IsNullOrEmpty(colorNameForPoSplatnosti)) { style += string.Format("color: {0};", colorNameForPoSplatnosti); }

                                if (hideNakupniCena) { text = "***,**"; }

                            }

                            builder.OpenElement(131, "div");
                            builder.AddAttribute(132, "style", style);
                            builder.AddContent(133, text);
                            builder.CloseElement();
                            builder.AddMarkupContent(134, "\r\n");

                            builder.OpenElement(135, "div");
                            builder.AddAttribute(136, "style", "text-align: right;");
                            builder.AddContent(137, record.Mena);
                            builder.CloseElement();

                            // Closes the inner five-column grid and then the clickable row div.
                            // The 8px block then separates one row from the next.
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(138, "<div style=\"height: 8px;\"></div>");

                        }

                    }

                    // Closes the list grid. The trailing 48px paragraph matches the spacer emitted
                    // after the top bar.
                    builder.CloseElement();
                    builder.AddMarkupContent(139, "<p style=\"height: 48px\"></p>");

                }

            }

            // Closes the working-container div opened before the dialogs. This runs on every ready
            // render, whether or not the list is shown.
            builder.CloseElement();

        }

        /// <summary>
        /// Při načtení do Blazoru
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Cleared first, so any render triggered during the awaits below shows only
            // BaseAppRoutines. Every early return below leaves it false.
            pageIsReady = false;

            await base.OnInitializedAsync();

            // Accepted values run from 0 to the number of enum names minus one. With N names, for
            // example, both -1 and N are rejected and the user goes to /mainpanel.
            if (MoneyModuleParam < 0 || MoneyModuleParam > Enum.GetNames(typeof(MoneyModuleTypeEnum)).Length - 1) { navManager.NavigateTo("/mainpanel", false, false); return; }

            moneyModuleType = (MoneyModuleTypeEnum)MoneyModuleParam;

            // SetModule registers this page as DocumentList. When it returns false, initialization
            // stops without any message.
            if (!SetModule(AppModuleTypeEnum.DocumentList)) { return; }

            // A failed agenda check returns the user to /mainpanel before any database access.
            if (!CheckSelectedAgenda()) { navManager.NavigateTo("/mainpanel", false, false); return; };


            // Při otevření uživatel modulu z katalogové karty musí zůstat na vybrané kartě
            LoadCallBackProperty();

            // existsLicense combines the user's AR_ right with the licence flag for the module.
            // existsApiRights only decides the partner caption below and is false for the five
            // purchase-side modules. A module with no case keeps both values true.
            bool existsLicense = true;
            bool existsApiRights = true;

            switch (moneyModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:

                    existsLicense = BaseApplication.LoginInfo.AR_FakturyVystavene && BaseApplication.LoginInfo.LicFakturyVystavene;
                    break;

                case MoneyModuleTypeEnum.FakturaPrijata:

                    existsLicense = BaseApplication.LoginInfo.AR_FakturyPrijate && BaseApplication.LoginInfo.LicFakturyPrijate;
                    existsApiRights = false;
                    break;

                case MoneyModuleTypeEnum.ObjednavkaVystavena:

                    existsLicense = BaseApplication.LoginInfo.AR_ObjednavkyVystavene && BaseApplication.LoginInfo.LicObjednavkyVystavene;
                    existsApiRights = false;
                    break;

                case MoneyModuleTypeEnum.ObjednavkaPrijata:

                    existsLicense = BaseApplication.LoginInfo.AR_ObjednavkyPrijate && BaseApplication.LoginInfo.LicObjednavkyPrijate;
                    break;

                case MoneyModuleTypeEnum.NabidkaVystavena:

                    existsLicense = BaseApplication.LoginInfo.AR_NabidkyVystavene && BaseApplication.LoginInfo.LicNabidkyVystavene;
                    break;

                case MoneyModuleTypeEnum.NabidkaPrijata:

                    existsLicense = BaseApplication.LoginInfo.AR_NabidkyPrijate && BaseApplication.LoginInfo.LicNabidkyPrijate;
                    existsApiRights = false;
                    break;

                case MoneyModuleTypeEnum.PoptavkaVystavena:

                    existsLicense = BaseApplication.LoginInfo.AR_PoptavkyVystavene && BaseApplication.LoginInfo.LicPoptavkyVystavene;
                    existsApiRights = false;
                    break;

                case MoneyModuleTypeEnum.PoptavkaPrijata:

                    existsLicense = BaseApplication.LoginInfo.AR_PoptavkyPrijate && BaseApplication.LoginInfo.LicPoptavkyPrijate;
                    break;

                case MoneyModuleTypeEnum.DodaciListVystaveny:

                    existsLicense = BaseApplication.LoginInfo.AR_DodaciListyVystavene && BaseApplication.LoginInfo.LicDodaciListyVystavene;
                    break;

                case MoneyModuleTypeEnum.DodaciListPrijaty:

                    existsLicense = BaseApplication.LoginInfo.AR_DodaciListyPrijate && BaseApplication.LoginInfo.LicDodaciListyPrijate;
                    existsApiRights = false;
                    break;

                case MoneyModuleTypeEnum.Prodejka:

                    existsLicense = BaseApplication.LoginInfo.AR_Prodejky && BaseApplication.LoginInfo.LicProdejky;
                    break;

                default:

                    break;

            }

            dokladMainColorName = "gold";

            if (existsApiRights)
            {

                odbDodCaption = "Odběratel";

            }
            else
            {

                odbDodCaption = "Dodavatel";

            }


            // Checked after the caption is set but before any data access. In selection mode the
            // user returns to the page that opened this list instead of the main panel.
            if (!existsLicense)
            {

                navManager.NavigateTo(selectRecordMode ? BaseApplication.CurrentCallBackObject.BackObject : "/mainpanel", false, false);

                return;

            }

            // DEMO verze - načtení data ze souborů
            if (BaseApplication.DEMOVersion) { await FillDemoDataDict(string.Format("DEMO_{0}List.txt", moneyModuleType.ToString())); }

            // The filter must exist before GetData and before pageIsReady is set, because both
            // GetData and BuildRenderTree call filter.IsDefaultFilter.
            filter = new DokladyFilterWorker(moneyModuleType);

            // A failed load shows filter.ErrorMessage and ends initialization with pageIsReady
            // still false. The page then stays empty apart from BaseAppRoutines.
            if (!await filter.Load()) { HideProgress(); ShowErrorMessage(filter.ErrorMessage); StateHasChanged(); return; }

            // pageCount is still -1 at this point, so this first call also counts the rows.
            await GetData();

            // This must run before CheckAutoUpdate, because it sets showFirstUpdateInfo and
            // lastDateTimeUpdate, which that check reads.
            await UpdateNavBarCaption();

            // Pokud se má provést automatická aktualizace
            await CheckAutoUpdate();

            // Set only after data and caption are ready. If CheckAutoUpdate started an update, the
            // list is already the reloaded one.
            pageIsReady = true;

            await JsRuntime.InvokeVoidAsync("OnScrollEvent");

        }

        /// <summary>
        /// Načtení vyfiltrovaných dat ze služby 
        /// </summary>
        private async Task GetData()
        {

            // Shows the progress overlay for the duration of the count and page queries.
            ShowProgress();

            loadingData = true;


            // Works on a copy, so the % wildcards added below never reach searchKeyword, which the
            // search button reads.
            string searchKeyword_2 = searchKeyword;
            string wherePart = string.Empty;
            string searchParameter = string.Empty;

            // Filtr na základě nastavených hodnot
            if (!filter.IsDefaultFilter())
            {

                // Filter conditions by module. Invoices with UseNeuhrazene keep only rows whose
                // ZbyvaUhradit is above zero. The other document modules with UseNevyrizene keep
                // rows still holding DateTime.MinValue, which MakeUpdate writes when no completion
                // date exists. Prodejka has no case here and gets no filter condition.
                switch (moneyModuleType)
                {
                    case MoneyModuleTypeEnum.FakturaVystavena:
                    case MoneyModuleTypeEnum.FakturaPrijata:

                        if (filter.UseNeuhrazene)
                        {

                            wherePart = @" WHERE ([ZbyvaUhradit] > 0)";

                        }

                        break;

                    case MoneyModuleTypeEnum.ObjednavkaVystavena:
                    case MoneyModuleTypeEnum.ObjednavkaPrijata:
                    case MoneyModuleTypeEnum.NabidkaVystavena:
                    case MoneyModuleTypeEnum.NabidkaPrijata:
                    case MoneyModuleTypeEnum.PoptavkaVystavena:
                    case MoneyModuleTypeEnum.PoptavkaPrijata:
                    case MoneyModuleTypeEnum.DodaciListVystaveny:
                    case MoneyModuleTypeEnum.DodaciListPrijaty:

                        if (filter.UseNevyrizene)
                        {

                            // SQLite's Date() reduces the stored value to its date part, so any
                            // time component is ignored. 0001-01-01 is the date of
                            // DateTime.MinValue.
                            wherePart = @" WHERE (Date(DatumSplatnostiVyrizeni) = Date('0001-01-01'))";

                        }

                        break;

                }


            }


            // Filtr na základě klíčového slova
            if (!string.IsNullOrEmpty(searchKeyword_2))
            {
                // Wildcards are added only where missing, so "abc" becomes "%abc%" and a typed
                // "%abc" becomes "%abc%" without a doubled %.
                if (!searchKeyword_2.StartsWith("%")) { searchKeyword_2 = "%" + searchKeyword_2; }
                if (!searchKeyword_2.EndsWith("%")) { searchKeyword_2 = searchKeyword_2 + "%"; }

                // The same normalizer fills every *_Lower column in MakeUpdate, so the parameter
                // and the column values are compared in the same form.
                searchParameter = BaseApplication.GetNormalizeStringForFind(searchKeyword_2);

                // The keyword is matched against eleven normalized columns, including the
                // KonPrij_* columns filled from deliveryAddress, which the list never displays. A
                // match in any one of them keeps the row.
                string wherePart_1 = "([CisloDokladu_Lower] LIKE @SearchKeyword) OR ([CisloObjednavky_Lower] LIKE @SearchKeyword) OR ([CisloFaktury_Lower] LIKE @SearchKeyword) OR ([PopisDokladu_Lower] LIKE @SearchKeyword) OR ([OdbDod_Nazev_Lower] LIKE @SearchKeyword) OR ([OdbDod_Ulice_Lower] LIKE @SearchKeyword) OR ([OdbDod_Misto_Lower] LIKE @SearchKeyword) OR ([KonPrij_Nazev_Lower] LIKE @SearchKeyword) OR ([KonPrij_Ulice_Lower] LIKE @SearchKeyword) OR ([KonPrij_Misto_Lower] LIKE @SearchKeyword) OR ([Mena_Lower] LIKE @SearchKeyword)";

                // Combined with AND, a keyword search narrows an active filter, e.g. " WHERE
                // ([ZbyvaUhradit] > 0) AND (... LIKE ...)". Without a filter it becomes the only
                // WHERE clause. The leading space lets the text follow the table name directly.
                if (!string.IsNullOrEmpty(wherePart))
                {

                    wherePart = string.Format("{0} AND ({1})", wherePart, wherePart_1);

                }
                else
                {

                    wherePart = string.Format(" WHERE {0}", wherePart_1);

                }
            }




            // The count query runs only when pageCount is -1. Moving between pages reuses the
            // stored count and only changes the OFFSET.
            if (pageCount == -1)
            {

                int recordCount = 0;

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {

                    // Uses the same wherePart as the page query, so the count covers exactly the
                    // rows that paging can show.
                    cmd.CommandText = string.Format(@"SELECT COUNT(*) AS RecordCount FROM {0}{1}", GetTableName(), wherePart);

                    // Each SqliteCommand has its own parameter collection, so @SearchKeyword is
                    // added to both the count command and the page command.
                    if (!string.IsNullOrEmpty(searchKeyword_2)) { cmd.Parameters.AddWithValue("@SearchKeyword", searchParameter ?? string.Empty); }

                    object result = await cmd.ExecuteScalarAsync();

                    if (result != null)
                    {

                        // ExecuteScalarAsync returns the COUNT value, which is converted through
                        // its string form into an int.
                        recordCount = Convert.ToInt32(result.ToString());

                    }

                }

                // GetPageCount turns the row total and MaxCountInPage into the page count used by
                // the indicator and by NextPage's upper limit.
                pageCount = GetPageCount(recordCount, BaseApplication.MaxCountInPage);

            }

            dokladyList = new List<DokladyList>();

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {

                // Newest documents come first: the rows are sorted by issue date, then year, then
                // number, all descending. The CZECH collation must be known to AgendaConnection,
                // or SQLite rejects the statement. LIMIT is MaxCountInPage and OFFSET comes from
                // GetSQLOffset for the one-based pageIndex.
                cmd.CommandText = string.Format(@"SELECT * FROM {0}{1} ORDER BY DatumVystaveni COLLATE CZECH DESC, Year COLLATE CZECH DESC, Cislo COLLATE CZECH DESC LIMIT {2} OFFSET {3}", GetTableName(), wherePart, BaseApplication.MaxCountInPage, GetSQLOffset(pageIndex, BaseApplication.MaxCountInPage));

                if (!string.IsNullOrEmpty(searchKeyword_2)) { cmd.Parameters.AddWithValue("@SearchKeyword", searchParameter ?? string.Empty); }

                using (SqliteDataReader reader = await cmd.ExecuteReaderAsync())
                {

                    while (reader.Read())
                    {

                        // Only the columns that the list renders are read. The *_Lower search
                        // columns and UpdateFlag stay in the table.
                        DokladyList item = new DokladyList();

                        item.ID = reader.GetInt32("ID");
                        item.Cislo = reader.GetInt32("Cislo");
                        item.Year = reader.GetInt32("Year");
                        item.CisloDokladu = reader.GetString("CisloDokladu");
                        item.PopisDokladu = reader.GetString("PopisDokladu");
                        item.OdbDod_Nazev = reader.GetString("OdbDod_Nazev");
                        item.OdbDod_Ulice = reader.GetString("OdbDod_Ulice");
                        item.OdbDod_Misto = reader.GetString("OdbDod_Misto");
                        // Documents without a completion or due date carry DateTime.MinValue here.
                        // The render code and GetColorProperties test for that with
                        // IsEmptyMoneyDate.
                        item.DatumVystaveni = reader.GetDateTime("DatumVystaveni");
                        item.DatumSplatnostiVyrizeni = reader.GetDateTime("DatumSplatnostiVyrizeni");
                        item.Dobropis = reader.GetBoolean("Dobropis");
                        item.Storno = reader.GetBoolean("Storno");
                        item.CelkemSDPH = reader.GetDecimal("CelkemSDPH");
                        item.ZbyvaUhradit = reader.GetDecimal("ZbyvaUhradit");
                        item.Mena = reader.GetString("Mena");

                        dokladyList.Add(item);

                    }

                }

            }

            // Clearing loadingData lets the next render show the header and the list again.
            loadingData = false;

            HideProgress();

            // Called after every page fetch, and OnInitializedAsync calls it once more at its end.
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");

        }

        /// <summary>
        /// Název tabulky v dotazu, která se liší podle vybraného modulu
        /// </summary>
        private string GetTableName()
        {

            // Maps the module to its SQLite table. The name is inserted into SQL text with
            // string.Format, so it has to stay one of these fixed literals. Any module with no
            // case yields an empty string.
            string Result = string.Empty;

            switch (moneyModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:

                    Result = "VystaveneFaktury";
                    break;

                case MoneyModuleTypeEnum.FakturaPrijata:

                    Result = "PrijateFaktury";
                    break;

                case MoneyModuleTypeEnum.ObjednavkaVystavena:

                    Result = "VystaveneObjednavky";
                    break;

                case MoneyModuleTypeEnum.ObjednavkaPrijata:

                    Result = "PrijateObjednavky";
                    break;

                case MoneyModuleTypeEnum.NabidkaVystavena:

                    Result = "VystaveneNabidky";
                    break;

                case MoneyModuleTypeEnum.NabidkaPrijata:

                    Result = "PrijateNabidky";
                    break;

                case MoneyModuleTypeEnum.PoptavkaVystavena:

                    Result = "VystavenePoptavky";
                    break;

                case MoneyModuleTypeEnum.PoptavkaPrijata:

                    Result = "PrijatePoptavky";
                    break;

                case MoneyModuleTypeEnum.DodaciListVystaveny:

                    Result = "VystaveneDodaciListy";
                    break;

                case MoneyModuleTypeEnum.DodaciListPrijaty:

                    Result = "PrijateDodaciListy";
                    break;

                case MoneyModuleTypeEnum.Prodejka:

                    Result = "Prodejky";
                    break;

            }

            return Result;

        }

        /// <summary>
        /// Název S3API objektu , který se liší podle vybraného modulu
        /// </summary>
        private string GetS3APIObjectName()
        {

            // Maps the module to its GraphQL collection name. The name replaces #s3apiobjectname#
            // in the update queries and selects data.<name>.items in the responses, and the DEMO
            // path uses it to read demo items. Modules with no case get an empty string.
            string Result = string.Empty;

            switch (moneyModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:

                    Result = "issuedInvoices";
                    break;

                case MoneyModuleTypeEnum.FakturaPrijata:

                    Result = "receivedInvoices";
                    break;

                case MoneyModuleTypeEnum.ObjednavkaVystavena:

                    Result = "issuedOrders";
                    break;

                case MoneyModuleTypeEnum.ObjednavkaPrijata:

                    Result = "receivedOrders";
                    break;

                case MoneyModuleTypeEnum.NabidkaVystavena:

                    Result = "issuedOffers";
                    break;

                case MoneyModuleTypeEnum.NabidkaPrijata:

                    Result = "receivedOffers";
                    break;

                case MoneyModuleTypeEnum.PoptavkaVystavena:

                    Result = "issuedInquiries";
                    break;

                case MoneyModuleTypeEnum.PoptavkaPrijata:

                    Result = "receivedInquiries";
                    break;

                case MoneyModuleTypeEnum.DodaciListVystaveny:

                    Result = "issuedDeliveryNotes";
                    break;

                case MoneyModuleTypeEnum.DodaciListPrijaty:

                    Result = "receivedDeliveryNotes";
                    break;

                case MoneyModuleTypeEnum.Prodejka:

                    Result = "saleSlips";
                    break;

            }

            return Result;

        }

        /// <summary>
        /// Čitelný název aktuálvně zvoleného modulu
        /// </summary>
        private string GetModuleHumanName()
        {

            // Readable module name that forms the start of the top navbar caption.
            string Result = string.Empty;

            switch (moneyModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:

                    Result = "Faktury vystavené";
                    break;

                case MoneyModuleTypeEnum.FakturaPrijata:

                    Result = "Faktury přijaté";
                    break;

                case MoneyModuleTypeEnum.ObjednavkaVystavena:

                    Result = "Objednávky vystavené";
                    break;

                case MoneyModuleTypeEnum.ObjednavkaPrijata:

                    Result = "Objednávky přijaté";
                    break;

                case MoneyModuleTypeEnum.NabidkaVystavena:

                    Result = "Nabídky vystavené";
                    break;

                case MoneyModuleTypeEnum.NabidkaPrijata:

                    Result = "Nabídky přijaté";
                    break;

                case MoneyModuleTypeEnum.PoptavkaVystavena:

                    Result = "Poptávky vystavené";
                    break;

                case MoneyModuleTypeEnum.PoptavkaPrijata:

                    Result = "Poptávky přijaté";
                    break;

                case MoneyModuleTypeEnum.DodaciListVystaveny:

                    Result = "Dodací listy vystavené";
                    break;

                case MoneyModuleTypeEnum.DodaciListPrijaty:

                    Result = "Dodací listy přijaté";
                    break;

                case MoneyModuleTypeEnum.Prodejka:

                    Result = "Prodejky";
                    break;

            }

            return Result;

        }

        /// <summary>
        /// Aktualizace navigační lišty v horní části stránky
        /// </summary>
        private async Task UpdateNavBarCaption()
        {

            // Starts from the plain module name and appends the update part only when an update
            // has been recorded.
            topNavbarCaption = GetModuleHumanName();

            // Reset before loading, so a first-update state from an earlier call does not remain
            // once an update has finished.
            showFirstUpdateInfo = false;

            DokladyUpdateSettingsWorker worker = new DokladyUpdateSettingsWorker();

            worker.MoneyModuleType = moneyModuleType;

            await worker.Load();

            if (worker.LastDateTimeUpdate != DateTime.MinValue)
            {

                // With NumberOfDaysBackwards = 30, for example, this appends " 30 dnů zpětně
                // (...)", with the time text from GetUpdateDateTimeText.
                topNavbarCaption = topNavbarCaption + string.Format(" {0} dnů zpětně ({1})", worker.NumberOfDaysBackwards, GetUpdateDateTimeText(worker.LastDateTimeUpdate));

            }

            // Copied even when it is MinValue, so CheckAutoUpdate sees the worker's current value.
            lastDateTimeUpdate = worker.LastDateTimeUpdate;

            // FirstUpdate stays true until an update run saves false. MakeUpdate does so only when
            // it ended without an error or a cancel.
            if (worker.FirstUpdate) { showFirstUpdateInfo = true; }

        }

        /// <summary>
        /// Kontrola, zda se má spustit automatická aktualizace
        /// </summary>
        private async Task CheckAutoUpdate()
        {

            // Pokud se jedná o první aktualizaci
            if (showFirstUpdateInfo) { return; }

            // Pokud není zapnuta automatická aktualizace
            if (BaseApplication.AutoUpdateInterval == -1) { return; }

            // Pokud není dostupný internet
            if (!BaseApplication.InternetIsAvailable) { return; }

            // Pokud nemá aktualizace Ignorovat mobilní data a je zapnuté mobilní připojení
            if (BaseApplication.IgnoreAutoUpdateOnMobileData && BaseApplication.IsMobileData) { return; }

            // Spuštění automatické aktualizace
            if (DateTime.Now > lastDateTimeUpdate.AddHours(BaseApplication.AutoUpdateInterval))
            {
                // Runs when the interval in hours has passed. With an interval of 4 and a last
                // update at 8:00, for example, an update starts from 12:00 on. With no recorded
                // update the value is MinValue and the comparison is always true. The bool
                // returned by MakeUpdate is not used.
                await MakeUpdate();
            }

        }


        /// <summary>
        /// Zobrazení předchozí stránky
        /// </summary>
        private async Task PreviousPage()
        {

            // Ignored on the first page and while DownloadDataIsProgress is set. pageCount is
            // kept, so no recount happens.
            if (!BaseApplication.DownloadDataIsProgress && pageIndex > 1)
            {

                pageIndex--;

                await GetData();

            }

        }

        /// <summary>
        /// Zobrazení následující stránky
        /// </summary>
        private async Task NextPage()
        {

            // pageIndex < pageCount stops at the last page. With pageCount 0, nothing moves.
            if (!BaseApplication.DownloadDataIsProgress && pageIndex < pageCount)
            {

                pageIndex++;

                await GetData();

            }

        }

        /// <summary>
        /// Zobrazení dialogu s posunem stránek
        /// </summary>
        private void PageShift()
        {

            // Only opens the dialog. The jump itself happens in GoToStartPage or GoToEndPage, and
            // RefreshCurrentPage just closes it.
            if (!BaseApplication.DownloadDataIsProgress)
            {

                ShowPageShiftWindow = true;

                StateHasChanged();

            }

        }

        /// <summary>
        /// Stornování při reakci na dialog pro posun stránek
        /// </summary>
        private void RefreshCurrentPage()
        {

            // Closes the dialog without reloading; this is the dialog's cancel path.
            if (!BaseApplication.DownloadDataIsProgress)
            {

                ShowPageShiftWindow = false;

            }

        }

        /// <summary>
        /// Skok na první stránku při reakci na dialog pro posun stránek
        /// </summary>
        private async Task GoToStartPage()
        {

            if (!BaseApplication.DownloadDataIsProgress)
            {

                ShowPageShiftWindow = false;

                // Keeps pageCount; only the offset used by GetData changes.
                pageIndex = 1;

                await GetData();

            }

        }

        /// <summary>
        /// Skok na poslední stránku při reakci na dialog pro posun stránek
        /// </summary>
        private async Task GoToEndPage()
        {

            if (!BaseApplication.DownloadDataIsProgress)
            {

                ShowPageShiftWindow = false;

                // Jumps to the stored pageCount, e.g. to page 7 of 7, without recounting the rows.
                pageIndex = pageCount;

                await GetData();

            }

        }

        /// <summary>
        /// Zobrazení dialogu pro zadání vyhledávaného slova
        /// </summary>
        private async Task SearchAction(string Keyword)
        {
            // An empty keyword closes the dialog but keeps any search that is already active.
            if (string.IsNullOrEmpty(Keyword))
            {

                ShowSearchWindow = false;

                StateHasChanged();

            }
            else
            {

                // A new keyword replaces the old one and restarts at page 1 with pageCount -1, so
                // GetData recounts the matches.
                searchKeyword = Keyword;

                ShowSearchWindow = false;

                pageIndex = 1;

                pageCount = -1;

                await GetData();

            }
        }

        /// <summary>
        /// Akce po stisknutí svítítka lupy (vyhledávání)
        /// </summary>
        private async Task SearchClick()
        {

            if (!BaseApplication.DownloadDataIsProgress)
            {

                // The button toggles. With a search active, one click clears it and reloads the
                // full list from page 1 with a recount; otherwise it opens SearchWindow.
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
        /// Akce po stisknutí svítítka filtru
        /// </summary>
        private void FilterClick()
        {

            // Opens the DokladyFilter dialog. Its result comes back through DokladyFilterAction.
            ShowDokladyFilter = true;

            StateHasChanged();

        }

        /// <summary>
        /// Expanze předchozí akce, kdy OK = protiva "X"
        /// </summary>
        private void OtherFunctionsAction(string MenuCode)
        {

            // "1" is the code of the only menu record, "Nastavení aktualizace". Any other value
            // only closes the menu.
            if (MenuCode == "1")
            {

                ShowDokladyUpdateSettings = true;

            }

            ShowOtherFunctionsWindow = false;

            StateHasChanged();

        }

        /// <summary>
        /// Expanze předchozí akce, kdy Result == true, znamená po uložení nastavení
        /// </summary>
        private async Task DokladyUpdateSettingsAction(bool Result)
        {

            // The dialog is removed from the render before the update, which may take long,
            // starts.
            ShowDokladyUpdateSettings = false;

            StateHasChanged();

            // Aktualizace, protože nově nastavené parametry
            if (Result) { await MakeUpdate(); }
            
        }


        /// <summary>
        /// Expanze předchozí akce, kdy Result == true, znamená po uložení nastavení
        /// </summary>
        private async Task DokladyFilterAction(bool Result)
        {

            ShowDokladyFilter = false;

            StateHasChanged();

            // Aktualizace, protože nově nastavené parametry
            if (Result)
            { 
            
                // Reloads the filter so that IsDefaultFilter and the Use* flags reflect the saved
                // dialog values before GetData builds the WHERE clause. pageCount -1 forces a
                // recount under the new filter.
                await filter.Load(); 
                pageIndex = 1;
                pageCount = -1;
                await GetData();
            
            }

        }

        /// <summary>
        /// Metoda volaná po kliknutí na daný záznam
        /// </summary>
        private async Task DokladDetailClick(DokladyList CurrentRecord)
        {

            // In selection mode a click returns the document instead of opening it. The record ID
            // is written with WriteInteger("DocumentList", "SelectedDokladID", ...) into the
            // callback data, and the user goes back to BackObject.
            if (selectRecordMode)
            {

                SimpleSettings settings = new SimpleSettings(BaseApplication.CurrentCallBackObject.Data, false);

                settings.WriteInteger("DocumentList", "SelectedDokladID", CurrentRecord.ID, false);

                settings.Save();

                // The settings text produced after Save is stored back into the callback object
                // before navigation.
                BaseApplication.CurrentCallBackObject.Data = settings.OutputString;

                navManager.NavigateTo(BaseApplication.CurrentCallBackObject.BackObject, false, false);

                return;
            }



            // The progress overlay stays up through the connection and the detail fetch. Each
            // failure branch below hides it before returning.
            ShowProgress();

            // Připojení k S3APi

            if (!await MakeReadyForS3APIConnect(false)) { HideProgress(); return; }


            // DEMO verze
            if (BaseApplication.DEMOVersion)
            {



                // demoDataDict is keyed by the document number Cislo, and each value holds a full
                // response JSON. The first item under the module's collection is taken as the
                // detail.
                JObject o = JObject.Parse(demoDataDict[CurrentRecord.Cislo]);

                documentDetail = o.SelectToken(string.Format("data.{0}.items[0]", GetS3APIObjectName()));


                // A fixed one-second pause in DEMO mode.
                await Task.Delay(1000);


            }
            else
            {

                string graphQLQuery = string.Empty;
                string graphQLObjectName = string.Empty;

                // Utils builds the query for one document from its Year and Cislo. It also returns
                // the collection name that the response is nested under.
                MiniFrameS3.Components.Shared.Common.Utils.GetGraphQLQueryForDoklad(CurrentRecord.Year, CurrentRecord.Cislo, moneyModuleType, out graphQLQuery, out graphQLObjectName);


                // The query runs against the last selected agenda. An empty result means the call
                // failed, and S3APIWorker.ErrorMessage holds the reason.
                string resultData = await BaseApplication.S3APIWorker.CallAPI(graphQLQuery, BaseApplication.LoginInfo.LastAgendaID);

                if (string.IsNullOrEmpty(resultData))
                {

                    HideProgress();
                    ShowErrorMessage(string.Format("Při načítání dokladu došlo k chybě. {0}", BaseApplication.S3APIWorker.ErrorMessage));
                    StateHasChanged();

                    return;

                }



                try
                {

                    JObject o = JObject.Parse(resultData);

                    // SelectToken returns null when the path is absent, e.g. when the answer has
                    // no items. The code below treats that null as a document that no longer
                    // exists at the source.
                    documentDetail = o.SelectToken(string.Format("data.{0}.items[0]", graphQLObjectName));


                }
                catch (Exception e)
                {

                    HideProgress();

                    ShowErrorMessage(string.Format("Při parsování dat došlo k chybě. {0}", e.Message));

                    StateHasChanged();

                    return;

                }



            }


            // Odstranění záznamu v lokální databázi a načtení dat
            bool needUpdateRow = false;

            // A missing item, or for invoices an item flagged isDeleted, means the listed document
            // is gone. Its row is deleted by Cislo and Year, the page is reloaded and a message is
            // shown instead of the detail.
            if (documentDetail == null)
            {

                needUpdateRow = true;

            }
            else
            {

                if (moneyModuleType == MoneyModuleTypeEnum.FakturaVystavena || moneyModuleType == MoneyModuleTypeEnum.FakturaPrijata)
                {

                    if (BaseApplication.GetJTokenBooleanValue(documentDetail, "isDeleted"))
                    {

                        needUpdateRow = true;

                    }

                }

            }




            if (needUpdateRow)
            {

                try
                {

                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {

                        // Delete errors are caught and ignored; GetData reloads the page in either
                        // case.
                        cmd.CommandText = string.Format(@"DELETE FROM {0} WHERE Cislo = {1} AND Year = {2}", GetTableName(), CurrentRecord.Cislo, CurrentRecord.Year);
                        await cmd.ExecuteNonQueryAsync();

                    }

                }
                catch (Exception) { }

                await GetData();

                HideProgress();

                ShowErrorMessage("Tento doklad byl v Money již smazán.");

                return;


            }




            HideProgress();


            // The module switches to EditDocumentCard before the card is shown. That makes the
            // Back button in MainButtonClick close the card instead of leaving the page.
            if (!SetModule(AppModuleTypeEnum.EditDocumentCard)) { return; }

            // Zobrazení detailu
            ShowDetailWindow = true;

            HideProgress();

        }

        /// <summary>
        /// Zobrazení detailu záznamu - zavření (po návratu z editace nebo násilně)
        /// </summary>
        private void DokladDetailCloseClick()
        {

            // Returns to DocumentList mode. If SetModule refuses, the card stays open.
            if (!SetModule(AppModuleTypeEnum.DocumentList)) { return; }

            ShowDetailWindow = false;

            HideProgress();

        }


        /// <summary>
        /// (Při)Aktualizování seznamu dokladů
        /// </summary>
        private async Task<bool> MakeUpdate()
        {

            // Result stays false for every setup failure before the download starts. Once the
            // download loop has run, Result is true even if the loop stopped on an error or a
            // cancel, and the callers in this class ignore it.
            bool Result = false;

            // Připojení k S3APi

            if (!await MakeReadyForS3APIConnect(true)) { HideProgress(); return Result; }


            // DEMO verze
            if (BaseApplication.DEMOVersion) { await MakeUpdateDEMOVersion(); Result = true; return Result; }



            // CancelFlag is reset at the start, and the download loop checks it before each page
            // request.
            BaseApplication.CancelFlag = false;

            ShowProgress("probíhá aktualizace dat, prosím čekejte...");


            // Načtení nastavení
            DokladyUpdateSettingsWorker settings = new DokladyUpdateSettingsWorker();

            settings.MoneyModuleType = moneyModuleType;


            // A failed settings load aborts before any table is changed.
            if (!await settings.Load()) { ShowErrorMessage(settings.ErrorMessage); HideProgress(); return Result; }


            // Fullupdate = updatuji se data poprvé
            bool fullUpdate = settings.LastDateTimeUpdate == DateTime.MinValue;

            // Datum, od kterého se doklady načítají
            DateTime loadingDateFrom = DateTime.Now.Date.AddDays(settings.NumberOfDaysBackwards * -1);

            // Před plným updatem se nastaví pomocný příznak UpdateFlag na hodnotu false v celé tabulce
            if (fullUpdate)
            {

                // Mark phase of a full update: every existing row gets UpdateFlag false and every
                // row written below gets true. Only after a run with no error and no cancel are
                // the rows still false deleted. A failure here aborts before any download.
                try
                {

                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {

                        cmd.CommandText = string.Format(@"UPDATE {0} SET UpdateFlag = @UpdateFlag", GetTableName());
                        cmd.Parameters.AddWithValue("@UpdateFlag", false);
                        await cmd.ExecuteNonQueryAsync();

                    }

                }
                catch (Exception e)
                {

                    ShowErrorMessage(string.Format("Při aktualizaci došlo k chybě. {0}", e.Message));
                    HideProgress();
                    return Result;

                }


            }



            // Načtení let do plného stažení (s utc value)
            string resultData = string.Empty;



            // isError and errorMessage collect a failure inside the download loop. The loop
            // breaks, and the message is shown only after the quota report and the settings step.
            bool isError = false;
            string errorMessage = string.Empty;


            // Načtení let potřebných pro stažení ke specifikovanému datu
            int yearFrom = 0;

            // The first call asks for the accounting years with their date ranges, so the oldest
            // year that can hold documents inside the update window can be found.
            resultData = await BaseApplication.S3APIWorker.CallAPI(@"{  years { year dateFrom dateTo } }", BaseApplication.LoginInfo.LastAgendaID);

            if (string.IsNullOrEmpty(resultData))
            {


                ShowErrorMessage(string.Format("Při aktualizaci došlo k chybě (Empty result data years query). {0}", BaseApplication.S3APIWorker.ErrorMessage));

                HideProgress();

                return Result;


            }

            IEnumerable<JToken> yearsToken = null;

            try
            {

                JObject o = JObject.Parse(resultData);


                yearsToken = o.SelectTokens("data.years[*]");

            }
            catch (Exception e)
            {

                ShowErrorMessage(string.Format("Při parsování dat došlo k chybě. {0}", e.Message));

                HideProgress();

                return Result;

            }

            DateTime dateWork;

            // yearFrom becomes the smallest year whose dateTo falls on or after loadingDateFrom;
            // years ending earlier are skipped. With a 30-day window and a current year that
            // started 10 days ago, for example, the previous year still qualifies and becomes
            // yearFrom. If no year qualifies, yearFrom stays 0 and the year filter admits every
            // year.
            foreach (JToken yearToken in yearsToken)
            {

                dateWork = BaseApplication.GetJTokenDateTimeValue(yearToken, "dateTo");

                if (dateWork.Date < loadingDateFrom.Date) { continue; }

                if (yearFrom == 0)
                {

                    yearFrom = BaseApplication.GetJTokenIntegerValue(yearToken, "year");

                }
                else
                {

                    if (BaseApplication.GetJTokenIntegerValue(yearToken, "year") < yearFrom) { yearFrom = BaseApplication.GetJTokenIntegerValue(yearToken, "year"); }

                }

            }





            string graphQLQueryTemplate = string.Empty;

            // Graphql query pro stažení dat
            switch (moneyModuleType)
            {
                // The templates differ by module only in the fields they request. All share
                // take/skip paging, a year >= yearFrom filter and the ordering rule: a full update
                // walks by dateOfIssue descending, an incremental one by lastChangeDate and
                // lastChangeTime descending so that it can stop at the last update time.
                case MoneyModuleTypeEnum.FakturaVystavena:

                    graphQLQueryTemplate = @"{ #s3apiobjectname#(take: #take# skip: #skip# where: { year: {  gte: #yearfrom# } } order: { #order# }) { items { lastChangeDate lastChangeTime id year documentNumber invoiceType orderNumber description partnerAddress { businessAddress { name street municipality } }  deliveryAddress { address { name street municipality } }  dateOfIssue dateOfMaturity  isCreditNote cancel  amountToPayHc remainingAmountToPayHc  issuedUser isDeleted  amountToPay remainingAmountToPay  currency { code }   }  }}".Replace("#order#", fullUpdate ? "dateOfIssue: DESC" : "lastChangeDate: DESC, lastChangeTime: DESC");

                    break;

                case MoneyModuleTypeEnum.FakturaPrijata:

                    graphQLQueryTemplate = @"{ #s3apiobjectname#(take: #take# skip: #skip# where: { year: {  gte: #yearfrom# } } order: { #order# }) { items { lastChangeDate lastChangeTime id year documentNumber invoiceType receivedDocumentNumber description partnerAddress { businessAddress { name street municipality } }  dateOfIssue dateOfMaturity  isCreditNote cancel  amountToPayHc remainingAmountToPayHc  issuedUser isDeleted  amountToPay remainingAmountToPay  currency { code }   }  }}".Replace("#order#", fullUpdate ? "dateOfIssue: DESC" : "lastChangeDate: DESC, lastChangeTime: DESC");

                    break;

                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                case MoneyModuleTypeEnum.NabidkaPrijata:
                case MoneyModuleTypeEnum.PoptavkaVystavena:
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                case MoneyModuleTypeEnum.NabidkaVystavena:
                case MoneyModuleTypeEnum.PoptavkaPrijata:

                    graphQLQueryTemplate = @"{ #s3apiobjectname#(take: #take# skip: #skip# where: { year: {  gte: #yearfrom# } } order: { #order# }) { items { lastChangeDate lastChangeTime id year documentNumber receivedDocumentNumber description partnerAddress { businessAddress { name street municipality } }  deliveryAddress { address { name street municipality } }  dateOfIssue dateOfSettled totalWithVatHc totalWithVat  issuedUser currency { code }   }  }}".Replace("#order#", fullUpdate ? "dateOfIssue: DESC" : "lastChangeDate: DESC, lastChangeTime: DESC");

                    break;

                case MoneyModuleTypeEnum.Prodejka:
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    // Prodejka and both delivery note modules share one template that requests
                    // invoiceDocumentNumber, which decides their completion value below.
                    graphQLQueryTemplate = @"{ #s3apiobjectname#(take: #take# skip: #skip# where: { year: {  gte: #yearfrom# } } order: { #order# }) { items { lastChangeDate lastChangeTime id year documentNumber orderNumber receivedDocumentNumber invoiceDocumentNumber description partnerAddress { businessAddress { name street municipality } }  deliveryAddress { address { name street municipality } }  dateOfIssue totalWithVatHc totalWithVat  issuedUser currency { code }   }  }}".Replace("#order#", fullUpdate ? "dateOfIssue: DESC" : "lastChangeDate: DESC, lastChangeTime: DESC");
                    break;
            }



            int totalCount = 0;


            // Graphql query pro načtení celkového počtu záznamů
            if (fullUpdate)
            {

                // Counts the documents inside the window (year >= yearFrom and dateOfIssue on or
                // after loadingDateFrom) only for the "x/total" progress text of a full update. If
                // this call returns nothing, isError is set, and the main loop then stops right
                // after its first request.
                string graphQLQuery = @"{ #s3apiobjectname#(where: { and: [ { year: { gte: #yearfrom# } } { dateOfIssue: {  gte: #dateofissue# } } ] } ) { totalCount   }  }".Replace("#s3apiobjectname#", GetS3APIObjectName()).Replace("#yearfrom#", yearFrom.ToString()).Replace("#dateofissue#", string.Format("\"{0}\"", BaseApplication.ConvertDateToGraphQLValue(loadingDateFrom)));


                resultData = await BaseApplication.S3APIWorker.CallAPI(graphQLQuery, BaseApplication.LoginInfo.LastAgendaID);

                if (string.IsNullOrEmpty(resultData))
                {

                    isError = true;

                    errorMessage = string.Format("Při aktualizaci došlo k chybě (Empty result data TotalCount query). {0}", BaseApplication.S3APIWorker.ErrorMessage);


                }
                else
                {

                    try
                    {

                        JObject o = JObject.Parse(resultData);

                        // totalCount is read from data.<collection>.totalCount. A parse failure
                        // returns before any item is downloaded.
                        totalCount = BaseApplication.GetJTokenIntegerValue(o.SelectToken(string.Format("data.{0}", GetS3APIObjectName())), "totalCount");

                    }
                    catch (Exception e)
                    {

                        ShowErrorMessage(string.Format("Při parsování dat došlo k chybě. {0}", e.Message));

                        HideProgress();

                        return Result;

                    }


                }

            }





            // Paging state: 50 items per request, with skip growing by 50 (0, 50, 100, ...).
            // s3QueryCount counts requests for the quota, downloadCount counts received items, and
            // addedOrUpdatedCount counts written rows.
            int currentTake = 50;
            int currentSkip = 0;

            int s3QueryCount = 0;

            int downloadCount = 0;

            int addedOrUpdatedCount = 0;

            bool makeBreakUpdate = false;

            while (true)
            {


                // Zrušení operace
                if (BaseApplication.CancelFlag) { break; }

                // The screen is kept on while pages are being downloaded and is switched off again
                // after the reload at the end.
                Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = true;

                // Denní kvóta byla vyčerpána
                if (BaseApplication.LoginInfo.MaxS3QueryCurrentCount + s3QueryCount >= BaseApplication.LoginInfo.MaxS3QueryLimitCount)
                {

                    // Checked before every request. With 95 queries already used today, a limit of
                    // 100 and this run at 5, 95 + 5 >= 100 stops the run before the sixth request.
                    isError = true;

                    errorMessage = "Byl dosažen maximální denní počet dotazů na službu S3API. Další volání služby S3API bude možné provést až zítra.";

                    break;

                }




                // Graphácký dotaz
                string graphQLQuery = graphQLQueryTemplate.Replace("#s3apiobjectname#", GetS3APIObjectName()).Replace("#take#", currentTake.ToString()).Replace("#skip#", currentSkip.ToString()).Replace("#yearfrom#", yearFrom.ToString());


                // Slouží i proto aby to zkoušelo hned v případě jednorázové chyby
                int errorCount = 0;

                // Up to three attempts per page: with errorCount at 0 or 1, an empty result is
                // retried at once, and an empty result at errorCount 2 sets isError and leaves.
                while (errorCount <= 2)
                {

                    // Volání služby S3API
                    resultData = await BaseApplication.S3APIWorker.CallAPI(graphQLQuery, BaseApplication.LoginInfo.LastAgendaID);


                    if (string.IsNullOrEmpty(resultData))
                    {

                        // Využívá se při jednorázové chybě, zkusí načíst data hned
                        if (errorCount == 2)
                        {
                            isError = true;

                            errorMessage = string.Format("Při aktualizaci došlo k chybě (Empty result data Main query). {0}", BaseApplication.S3APIWorker.ErrorMessage);

                            break;

                        }

                        errorCount++;

                    }
                    else
                    {

                        break;

                    }


                }

                if (isError) { break; }




                // Advanced before parsing, so the next request asks for the following 50 items
                // whatever this page contains.
                currentSkip += currentTake;

                // Counted once per successful response, not per attempt, so the retries above are
                // not added to the reported quota.
                s3QueryCount++;


                IEnumerable<JToken> tokenList = null;

                try
                {

                    JObject o = JObject.Parse(resultData);

                    tokenList = o.SelectTokens(string.Format("data.{0}.items[*]", GetS3APIObjectName()));

                }
                catch (Exception e)
                {

                    isError = true;

                    errorMessage = string.Format("Při parsování dat došlo k chybě. {0}", e.Message);

                    break;

                }

                // Nenalezena žádná data
                if (tokenList.Count() == 0)
                {


                    // An empty page means the server has no more items, and the loop ends without
                    // an error.
                    break;


                }


                foreach (JToken item in tokenList)
                {

                    // Counts every received item, including the ones skipped below, for the
                    // progress text.
                    downloadCount++;

                    // Full update: items arrive with the newest issue date first. The first item
                    // issued before loadingDateFrom ends the whole download, and the items after
                    // it on this page are not processed.
                    if (fullUpdate)
                    {

                        dateWork = BaseApplication.GetJTokenDateTimeValue(item, "dateOfIssue");

                        if (dateWork.Date < loadingDateFrom.Date)
                        {

                            makeBreakUpdate = true;

                            break;

                        }

                    }
                    else
                    {

                        // Dosáhl jsem data dateTime posledního updatu -- procházím v lastchangedata DESC, takže skončím
                        // Interních 20 minut v rozsahu prošlém v služeb S3API, na základě sledování Money k tomuto se nemohlo nic aktualizovat
                        if (BaseApplication.GetJTokenDateTimeValueFromSeparateDateAndTime(item, "lastChangeDate", "lastChangeTime").AddMinutes(20) < settings.LastDateTimeUpdate)
                        {

                            // With the last update at 12:00, for example, an item changed at 11:45
                            // (12:05 after adding 20 minutes) is still written, while one changed
                            // at 11:30 (11:50) stops the download.
                            makeBreakUpdate = true;

                            break;

                        }


                        dateWork = BaseApplication.GetJTokenDateTimeValue(item, "dateOfIssue");

                        // Documents changed recently but issued before loadingDateFrom are skipped
                        // without stopping the walk.
                        if (dateWork.Date < loadingDateFrom.Date) { continue; }

                    }

                    // The item's id is stored as Cislo. Together with year it identifies the local
                    // row for lookups and deletes.
                    int cislo = BaseApplication.GetJTokenIntegerValue(item, "id");
                    int year = BaseApplication.GetJTokenIntegerValue(item, "year");

                    // Jen u faktur - faktury jsou v S3API ve stejné tabulce jako Zálohové faktury. U ostatních proceder je tomu naopak a zálohové jsou explicitně vymezené
                    // Z tohoto důvodu z seznamu faktur odstraňuji zálohy
                    if (moneyModuleType == MoneyModuleTypeEnum.FakturaVystavena || moneyModuleType == MoneyModuleTypeEnum.FakturaPrijata)
                    {

                        if (BaseApplication.GetJTokenStringValue(item, "invoiceType") == "TAX_DOCUMENT") { continue; }

                        // Pokud už neexistuje v Money - při dílčím updatu se záznam odstraní, při plném se jen přeskočí
                        if (BaseApplication.GetJTokenBooleanValue(item, "isDeleted"))
                        {

                            // In a full update the deleted invoice is simply not written, so its
                            // row keeps UpdateFlag false and the final sweep removes it. In an
                            // incremental update the row is deleted here at once, and delete
                            // errors are ignored.
                            if (fullUpdate) { continue; }

                            try
                            {

                                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                                {

                                    cmd.CommandText = string.Format(@"DELETE FROM {0} WHERE Cislo = {1} AND Year = {2}", GetTableName(), cislo, year);
                                    await cmd.ExecuteNonQueryAsync();

                                }

                            }
                            catch (Exception) { }

                            continue;

                        }

                    }


                    // Zjištění ID záznamu v databázi
                    int id = 0;

                    // Upsert: the local ID is looked up by Cislo and Year. 0, meaning no row,
                    // selects INSERT; any other ID selects UPDATE by ID.
                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {

                        cmd.CommandText = string.Format(@"SELECT ID FROM {0} WHERE Cislo = {1} AND Year = {2}", GetTableName(), cislo, year);
                        object result = await cmd.ExecuteScalarAsync();

                        if (result != null)
                        {

                            id = Convert.ToInt32(result.ToString());

                        }

                    }

                    bool newRecord = id == 0;

                    // A non-empty currency code switches the amounts to the document-currency
                    // fields and stores that code in Mena. Without a code, the Hc fields and the
                    // login's SymbolDomaciMeny are used. For example, the code "EUR" reads
                    // amountToPay, while no code reads amountToPayHc.
                    bool useOriginalCurrency = !string.IsNullOrEmpty(BaseApplication.GetJTokenStringValue(item, "currency.code"));


                    string cisloObjednavky = string.Empty;
                    string cisloFaktury = string.Empty;
                    string konPrij_Nazev_Lower = string.Empty;
                    string konPrij_Ulice_Lower = string.Empty;
                    string konPrij_Misto_Lower = string.Empty;
                    bool existujeStorno = false;
                    bool dobropis = false;
                    DateTime datumSplatnosti = DateTime.MinValue;
                    decimal celkemSDanemSpositive = 0;
                    decimal zbyvaUhradit = 0;



                    // Per-module field mapping. Values a module does not set keep their defaults
                    // of empty string, false, DateTime.MinValue and 0. For example, ZbyvaUhradit
                    // is 0 for every non-invoice module, and Prodejka keeps MinValue as its
                    // completion date.
                    switch (moneyModuleType)
                    {
                        case MoneyModuleTypeEnum.FakturaVystavena:

                            cisloObjednavky = BaseApplication.GetJTokenStringValue(item, "orderNumber");
                            konPrij_Nazev_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.name"));
                            konPrij_Ulice_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.street"));
                            konPrij_Misto_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.municipality"));

                            // Any cancel value other than WITHOUT_CANCEL marks the document as
                            // Storno.
                            existujeStorno = BaseApplication.GetJTokenStringValue(item, "cancel") != "WITHOUT_CANCEL";
                            dobropis = BaseApplication.GetJTokenBooleanValue(item, "isCreditNote");
                            datumSplatnosti = BaseApplication.GetJTokenDateTimeValue(item, "dateOfMaturity");

                            // For invoices, both the total and the remaining amount come from the
                            // amountToPay field pair, in the currency chosen by
                            // useOriginalCurrency.
                            celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "amountToPay" : "amountToPayHc");

                            zbyvaUhradit = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "remainingAmountToPay" : "remainingAmountToPayHc");

                            break;

                        case MoneyModuleTypeEnum.FakturaPrijata:

                            cisloObjednavky =  BaseApplication.GetJTokenStringValue(item, "receivedDocumentNumber");

                            existujeStorno = BaseApplication.GetJTokenStringValue(item, "cancel") != "WITHOUT_CANCEL";
                            dobropis = BaseApplication.GetJTokenBooleanValue(item, "isCreditNote");
                            datumSplatnosti = BaseApplication.GetJTokenDateTimeValue(item, "dateOfMaturity");

                            celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "amountToPay" : "amountToPayHc");

                            zbyvaUhradit = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "remainingAmountToPay" : "remainingAmountToPayHc");

                            break;

                        // Objednávky přijaté, nabídky vystavené, poptávky přijaté
                        case MoneyModuleTypeEnum.ObjednavkaPrijata:
                        case MoneyModuleTypeEnum.NabidkaVystavena:
                        case MoneyModuleTypeEnum.PoptavkaPrijata:

                            cisloObjednavky = BaseApplication.GetJTokenStringValue(item, "receivedDocumentNumber");
                            konPrij_Nazev_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.name"));
                            konPrij_Ulice_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.street"));
                            konPrij_Misto_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.municipality"));

                            // Orders, offers and inquiries store dateOfSettled as their completion
                            // date in DatumSplatnostiVyrizeni.
                            datumSplatnosti = BaseApplication.GetJTokenDateTimeValue(item, "dateOfSettled");

                            celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "totalWithVat" : "totalWithVatHc");

                            break;

                        // Objednávky vystavené, nabídky přijaté, poptávky vystavené
                        case MoneyModuleTypeEnum.ObjednavkaVystavena:
                        case MoneyModuleTypeEnum.NabidkaPrijata:
                        case MoneyModuleTypeEnum.PoptavkaVystavena:

                            cisloObjednavky = BaseApplication.GetJTokenStringValue(item, "receivedDocumentNumber");
                            datumSplatnosti = BaseApplication.GetJTokenDateTimeValue(item, "dateOfSettled");
                            celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "totalWithVat" : "totalWithVatHc");

                            break;

                        // Dodací listy vystavené
                        case MoneyModuleTypeEnum.DodaciListVystaveny:

                            cisloObjednavky = BaseApplication.GetJTokenStringValue(item, "orderNumber");
                            cisloFaktury = BaseApplication.GetJTokenStringValue(item, "invoiceDocumentNumber");

                            konPrij_Nazev_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.name"));
                            konPrij_Ulice_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.street"));
                            konPrij_Misto_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.municipality"));

                            // Delivery notes store their own issue date as the completion date
                            // only when an invoice number exists, and MinValue otherwise. The list
                            // turns this into "ano" or "ne", and the UseNevyrizene filter matches
                            // the MinValue rows.
                            datumSplatnosti = string.IsNullOrEmpty(cisloFaktury) ? DateTime.MinValue : BaseApplication.GetJTokenDateTimeValue(item, "dateOfIssue");

                            celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "totalWithVat" : "totalWithVatHc");

                            break;

                        // Dodací listy přijaté
                        case MoneyModuleTypeEnum.DodaciListPrijaty:

                            cisloObjednavky = BaseApplication.GetJTokenStringValue(item, "receivedDocumentNumber");
                            cisloFaktury = BaseApplication.GetJTokenStringValue(item, "invoiceDocumentNumber");
                            datumSplatnosti = string.IsNullOrEmpty(cisloFaktury) ? DateTime.MinValue : BaseApplication.GetJTokenDateTimeValue(item, "dateOfIssue");
                            celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "totalWithVat" : "totalWithVatHc");

                            break;
                        // Prodejky
                        case MoneyModuleTypeEnum.Prodejka:

                            cisloObjednavky = BaseApplication.GetJTokenStringValue(item, "orderNumber");
                            cisloFaktury = BaseApplication.GetJTokenStringValue(item, "invoiceDocumentNumber");

                            konPrij_Nazev_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.name"));
                            konPrij_Ulice_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.street"));
                            konPrij_Misto_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.municipality"));


                            celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "totalWithVat" : "totalWithVatHc");

                            break;

                    }



                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {


                        // Both statements take the same parameter list; only UPDATE needs @ID,
                        // which is added below.
                        if (newRecord)
                        {

                            cmd.CommandText = string.Format(@"INSERT INTO {0} (Cislo, Year, CisloDokladu, CisloDokladu_Lower, CisloObjednavky, CisloObjednavky_Lower, CisloFaktury, CisloFaktury_Lower, PopisDokladu, PopisDokladu_Lower, OdbDod_Nazev, OdbDod_Nazev_Lower, OdbDod_Ulice, OdbDod_Ulice_Lower, OdbDod_Misto, OdbDod_Misto_Lower, KonPrij_Nazev_Lower, KonPrij_Ulice_Lower, KonPrij_Misto_Lower, DatumVystaveni, DatumSplatnostiVyrizeni, Dobropis, Storno, CelkemSDPH, ZbyvaUhradit, Mena, Mena_Lower, UpdateFlag) VALUES (@Cislo, @Year, @CisloDokladu, @CisloDokladu_Lower, @CisloObjednavky, @CisloObjednavky_Lower, @CisloFaktury, @CisloFaktury_Lower, @PopisDokladu, @PopisDokladu_Lower, @OdbDod_Nazev, @OdbDod_Nazev_Lower, @OdbDod_Ulice, @OdbDod_Ulice_Lower, @OdbDod_Misto, @OdbDod_Misto_Lower, @KonPrij_Nazev_Lower, @KonPrij_Ulice_Lower, @KonPrij_Misto_Lower, @DatumVystaveni, @DatumSplatnostiVyrizeni, @Dobropis, @Storno, @CelkemSDPH, @ZbyvaUhradit, @Mena, @Mena_Lower, @UpdateFlag)", GetTableName());

                        }
                        else
                        {

                            cmd.CommandText = string.Format(@"UPDATE {0} SET Cislo = @Cislo, Year = @Year, CisloDokladu = @CisloDokladu, CisloDokladu_Lower = @CisloDokladu_Lower, CisloObjednavky = @CisloObjednavky, CisloObjednavky_Lower = @CisloObjednavky_Lower, CisloFaktury = @CisloFaktury, CisloFaktury_Lower = @CisloFaktury_Lower, PopisDokladu = @PopisDokladu, PopisDokladu_Lower = @PopisDokladu_Lower, OdbDod_Nazev = @OdbDod_Nazev, OdbDod_Nazev_Lower = @OdbDod_Nazev_Lower, OdbDod_Ulice = @OdbDod_Ulice, OdbDod_Ulice_Lower = @OdbDod_Ulice_Lower, OdbDod_Misto = @OdbDod_Misto, OdbDod_Misto_Lower = @OdbDod_Misto_Lower, KonPrij_Nazev_Lower = @KonPrij_Nazev_Lower, KonPrij_Ulice_Lower = @KonPrij_Ulice_Lower, KonPrij_Misto_Lower = @KonPrij_Misto_Lower, DatumVystaveni = @DatumVystaveni, DatumSplatnostiVyrizeni = @DatumSplatnostiVyrizeni, Dobropis = @Dobropis, Storno = @Storno, CelkemSDPH = @CelkemSDPH, ZbyvaUhradit = @ZbyvaUhradit, Mena = @Mena, Mena_Lower = @Mena_Lower, UpdateFlag = @UpdateFlag WHERE ID = @ID", GetTableName());

                        }

                        cmd.Parameters.AddWithValue("@Cislo", cislo);
                        cmd.Parameters.AddWithValue("@Year", year);
                        cmd.Parameters.AddWithValue("@CisloDokladu", BaseApplication.GetJTokenStringValue(item, "documentNumber"));
                        // Each searchable text is stored twice: as shown, and normalized by
                        // GetNormalizeStringForFind for the *_Lower columns that GetData searches.
                        cmd.Parameters.AddWithValue("@CisloDokladu_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "documentNumber")));
                        cmd.Parameters.AddWithValue("@CisloObjednavky", cisloObjednavky);
                        cmd.Parameters.AddWithValue("@CisloObjednavky_Lower", BaseApplication.GetNormalizeStringForFind(cisloObjednavky));
                        cmd.Parameters.AddWithValue("@CisloFaktury", cisloFaktury);
                        cmd.Parameters.AddWithValue("@CisloFaktury_Lower", BaseApplication.GetNormalizeStringForFind(cisloFaktury));
                        cmd.Parameters.AddWithValue("@PopisDokladu", BaseApplication.GetJTokenStringValue(item, "description"));
                        cmd.Parameters.AddWithValue("@PopisDokladu_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "description")));
                        cmd.Parameters.AddWithValue("@OdbDod_Nazev", BaseApplication.GetJTokenStringValue(item, "partnerAddress.businessAddress.name"));
                        cmd.Parameters.AddWithValue("@OdbDod_Nazev_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "partnerAddress.businessAddress.name")));
                        cmd.Parameters.AddWithValue("@OdbDod_Ulice", BaseApplication.GetJTokenStringValue(item, "partnerAddress.businessAddress.street"));
                        cmd.Parameters.AddWithValue("@OdbDod_Ulice_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "partnerAddress.businessAddress.street")));
                        cmd.Parameters.AddWithValue("@OdbDod_Misto", BaseApplication.GetJTokenStringValue(item, "partnerAddress.businessAddress.municipality"));
                        cmd.Parameters.AddWithValue("@OdbDod_Misto_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "partnerAddress.businessAddress.municipality")));
                        cmd.Parameters.AddWithValue("@KonPrij_Nazev_Lower", konPrij_Nazev_Lower);
                        cmd.Parameters.AddWithValue("@KonPrij_Ulice_Lower", konPrij_Ulice_Lower);
                        cmd.Parameters.AddWithValue("@KonPrij_Misto_Lower", konPrij_Misto_Lower);
                        cmd.Parameters.AddWithValue("@DatumVystaveni", BaseApplication.GetJTokenDateTimeValue(item, "dateOfIssue"));
                        cmd.Parameters.AddWithValue("@DatumSplatnostiVyrizeni", datumSplatnosti);
                        cmd.Parameters.AddWithValue("@Dobropis", dobropis);
                        cmd.Parameters.AddWithValue("@Storno", existujeStorno);
                        cmd.Parameters.AddWithValue("@CelkemSDPH", celkemSDanemSpositive);
                        cmd.Parameters.AddWithValue("@ZbyvaUhradit", zbyvaUhradit);
                        cmd.Parameters.AddWithValue("@Mena", useOriginalCurrency ? BaseApplication.GetJTokenStringValue(item, "currency.code") : BaseApplication.LoginInfo.SymbolDomaciMeny);
                        cmd.Parameters.AddWithValue("@Mena_Lower", useOriginalCurrency ? BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "currency.code")) : BaseApplication.GetNormalizeStringForFind(BaseApplication.LoginInfo.SymbolDomaciMeny));
                        // Every written row is marked true, which keeps it out of the final sweep
                        // of a full update.
                        cmd.Parameters.AddWithValue("@UpdateFlag", true);

                        if (!newRecord)
                        {
                            cmd.Parameters.AddWithValue("@ID", id);

                        }


                        await cmd.ExecuteNonQueryAsync();



                    }


                    // Counts written rows only; skipped and deleted items are not included.
                    addedOrUpdatedCount++;

                }

                // Provedu break-update - lokálně byl úspěšný update
                if (makeBreakUpdate) { break; }


                // Progress after each page, e.g. "načteno 150/420 záznamů" during a full update,
                // or just "načteno 150 záznamů" during an incremental one.
                ShowProgress(string.Format("probíhá aktualizace dat... načteno {0}{1} záznamů", downloadCount, (fullUpdate ? "/" + totalCount.ToString() : string.Empty)));


            }


            // Případně odpočet služeb S3API
            if (s3QueryCount > 0) { await SendMaxS3QueryCount(s3QueryCount); }

            // Došlo by k chybě nebo k použití funkce zrušit operaci
            if (!isError && !BaseApplication.CancelFlag)
            {

                // Provedu plný update - došlo k úspěšnému stažení všech dat
                if (fullUpdate)
                {

                    // Sweep phase: rows still flagged false were not seen in this full download
                    // and are deleted. An error here is reported, but the run goes on to save the
                    // settings.
                    try
                    {

                        using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                        {

                            cmd.CommandText = string.Format(@"DELETE FROM {0} WHERE UpdateFlag = @UpdateFlag", GetTableName());
                            cmd.Parameters.AddWithValue("@UpdateFlag", false);
                            await cmd.ExecuteNonQueryAsync();

                        }

                    }
                    catch (Exception e)
                    {

                        ShowErrorMessage(string.Format("Při finalizaci tabulky došlo k chybě. {0}", e.Message));

                    }

                }


                // Uložení hodnot v nastavení po úspěšném updatu
                settings = new DokladyUpdateSettingsWorker();

                // The settings are loaded again before LastDateTimeUpdate and FirstUpdate are
                // changed and saved. This branch runs only when there was no error and no cancel,
                // so only such runs stamp the update time.
                settings.MoneyModuleType = moneyModuleType;

                await settings.Load();

                // DateTime.Now at the end of the run becomes the reference for the next
                // incremental stop rule and for CheckAutoUpdate.
                settings.LastDateTimeUpdate = DateTime.Now;

                settings.FirstUpdate = false;

                if (!await settings.Save())
                {

                    ShowErrorMessage(settings.ErrorMessage);

                }

            }



            // Errors from the loop are reported only now, after the quota report and the settings
            // step.
            if (isError)
            {

                ShowErrorMessage(errorMessage);

            }

            if (BaseApplication.CancelFlag) { ShowAnyMessage("Operace byla přerušena."); }


            // Whatever the outcome, the caption is refreshed and the list reloads from page 1 with
            // a recount, so rows added or deleted by the run appear.
            await UpdateNavBarCaption();

            pageCount = -1;
            pageIndex = 1;
            await GetData();



            // Turned off once the loop and the reload are done.
            Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = false;

            HideProgress();


            Result = true;

            return Result;

        }

        /// <summary>
        /// (Při)Aktualizování seznamu dokladů pro DEMO verzi z demodat
        /// </summary>
        private async Task<bool> MakeUpdateDEMOVersion()
        {

            // Runs without S3API calls, quota counting or the UpdateFlag sweep. Every demoDataDict
            // entry is written with a delay, and the same upsert as in MakeUpdate is used.
            bool Result = false;


            BaseApplication.CancelFlag = false;

            ShowProgress("probíhá aktualizace dat, prosím čekejte...");


            // Načtení nastavení
            DokladyUpdateSettingsWorker settings = new DokladyUpdateSettingsWorker();

            settings.MoneyModuleType = moneyModuleType;


            if (!await settings.Load()) { ShowErrorMessage(settings.ErrorMessage); HideProgress(); return Result; }


            // Fullupdate = updatuji se data poprvé
            bool fullUpdate = settings.LastDateTimeUpdate == DateTime.MinValue;

            int totalCount = demoDataDict.Count;
            // year stays 0 for every demo row, so demo rows are keyed by the dictionary key as
            // Cislo together with year 0.
            int year = 0;

            // Simulace počáteční plné aktualizace
            foreach (var dictItem in demoDataDict)
            {
                if (BaseApplication.CancelFlag) { break; }


                // The delay is one second per item on the first run and half a second on later
                // runs.
                await Task.Delay(fullUpdate ? 1000 : 500);


                JObject o = JObject.Parse(dictItem.Value);

                // Each dictionary value is a whole response, and only its first item is used.
                JToken item = o.SelectToken(string.Format("data.{0}.items[0]", GetS3APIObjectName()));



                int cislo = dictItem.Key;


                // Zjištění ID záznamu v databázi
                int id = 0;

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {

                    // The lookup and upsert follow the same rule as in MakeUpdate, with Year fixed
                    // at 0.
                    cmd.CommandText = string.Format(@"SELECT ID FROM {0} WHERE Cislo = {1} AND Year = {2}", GetTableName(), cislo, year);
                    object result = await cmd.ExecuteScalarAsync();

                    if (result != null)
                    {

                        id = Convert.ToInt32(result.ToString());

                    }

                }

                bool newRecord = id == 0;

                bool useOriginalCurrency = !string.IsNullOrEmpty(BaseApplication.GetJTokenStringValue(item, "currency.code"));


                string cisloObjednavky = string.Empty;
                string cisloFaktury = string.Empty;
                string konPrij_Nazev_Lower = string.Empty;
                string konPrij_Ulice_Lower = string.Empty;
                string konPrij_Misto_Lower = string.Empty;
                bool existujeStorno = false;
                bool dobropis = false;
                DateTime datumSplatnosti = DateTime.MinValue;
                decimal celkemSDanemSpositive = 0;
                decimal zbyvaUhradit = 0;



                // Same per-module field mapping as in MakeUpdate. Both copies have to change
                // together for demo rows and live rows to be stored alike.
                switch (moneyModuleType)
                {
                    case MoneyModuleTypeEnum.FakturaVystavena:

                        cisloObjednavky = BaseApplication.GetJTokenStringValue(item, "orderNumber");
                        konPrij_Nazev_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.name"));
                        konPrij_Ulice_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.street"));
                        konPrij_Misto_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.municipality"));
                        existujeStorno = BaseApplication.GetJTokenStringValue(item, "cancel") != "WITHOUT_CANCEL";
                        dobropis = BaseApplication.GetJTokenBooleanValue(item, "isCreditNote");
                        datumSplatnosti = BaseApplication.GetJTokenDateTimeValue(item, "dateOfMaturity");

                        celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "amountToPay" : "amountToPayHc");

                        zbyvaUhradit = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "remainingAmountToPay" : "remainingAmountToPayHc");

                        break;

                    case MoneyModuleTypeEnum.FakturaPrijata:

                        cisloObjednavky = BaseApplication.GetJTokenStringValue(item, "receivedDocumentNumber");
                        existujeStorno = BaseApplication.GetJTokenStringValue(item, "cancel") != "WITHOUT_CANCEL";
                        dobropis = BaseApplication.GetJTokenBooleanValue(item, "isCreditNote");
                        datumSplatnosti = BaseApplication.GetJTokenDateTimeValue(item, "dateOfMaturity");

                        celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "amountToPay" : "amountToPayHc");

                        zbyvaUhradit = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "remainingAmountToPay" : "remainingAmountToPayHc");

                        break;

                    // Objednávky přijaté, nabídky vystavené, poptávky přijaté
                    case MoneyModuleTypeEnum.ObjednavkaPrijata:
                    case MoneyModuleTypeEnum.NabidkaVystavena:
                    case MoneyModuleTypeEnum.PoptavkaPrijata:

                        cisloObjednavky = BaseApplication.GetJTokenStringValue(item, "receivedDocumentNumber");
                        konPrij_Nazev_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.name"));
                        konPrij_Ulice_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.street"));
                        konPrij_Misto_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.municipality"));

                        datumSplatnosti = BaseApplication.GetJTokenDateTimeValue(item, "dateOfSettled");

                        celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "totalWithVat" : "totalWithVatHc");

                        break;

                    // Objednávky vystavené, nabídky přijaté, poptávky vystavené
                    case MoneyModuleTypeEnum.ObjednavkaVystavena:
                    case MoneyModuleTypeEnum.NabidkaPrijata:
                    case MoneyModuleTypeEnum.PoptavkaVystavena:

                        cisloObjednavky = BaseApplication.GetJTokenStringValue(item, "receivedDocumentNumber");

                        datumSplatnosti = BaseApplication.GetJTokenDateTimeValue(item, "dateOfSettled");

                        celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "totalWithVat" : "totalWithVatHc");

                        break;

                    // Dodací listy vystavené
                    case MoneyModuleTypeEnum.DodaciListVystaveny:

                        cisloObjednavky = BaseApplication.GetJTokenStringValue(item, "orderNumber");
                        cisloFaktury = BaseApplication.GetJTokenStringValue(item, "invoiceDocumentNumber");

                        konPrij_Nazev_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.name"));
                        konPrij_Ulice_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.street"));
                        konPrij_Misto_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.municipality"));

                        datumSplatnosti = string.IsNullOrEmpty(cisloFaktury) ? DateTime.MinValue : BaseApplication.GetJTokenDateTimeValue(item, "dateOfIssue");

                        celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "totalWithVat" : "totalWithVatHc");

                        break;

                    // Dodací listy přijaté
                    case MoneyModuleTypeEnum.DodaciListPrijaty:

                        cisloObjednavky = BaseApplication.GetJTokenStringValue(item, "receivedDocumentNumber");
                        cisloFaktury = BaseApplication.GetJTokenStringValue(item, "invoiceDocumentNumber");
                        datumSplatnosti = string.IsNullOrEmpty(cisloFaktury) ? DateTime.MinValue : BaseApplication.GetJTokenDateTimeValue(item, "dateOfIssue");
                        celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "totalWithVat" : "totalWithVatHc");

                        break;
                    // Prodejky
                    case MoneyModuleTypeEnum.Prodejka:

                        cisloObjednavky = BaseApplication.GetJTokenStringValue(item, "orderNumber");
                        cisloFaktury = BaseApplication.GetJTokenStringValue(item, "invoiceDocumentNumber");

                        konPrij_Nazev_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.name"));
                        konPrij_Ulice_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.street"));
                        konPrij_Misto_Lower = BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.address.municipality"));


                        celkemSDanemSpositive = BaseApplication.GetJTokenDecimalValue(item, useOriginalCurrency ? "totalWithVat" : "totalWithVatHc");

                        break;

                }



                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {


                    if (newRecord)
                    {

                        cmd.CommandText = string.Format(@"INSERT INTO {0} (Cislo, Year, CisloDokladu, CisloDokladu_Lower, CisloObjednavky, CisloObjednavky_Lower, CisloFaktury, CisloFaktury_Lower, PopisDokladu, PopisDokladu_Lower, OdbDod_Nazev, OdbDod_Nazev_Lower, OdbDod_Ulice, OdbDod_Ulice_Lower, OdbDod_Misto, OdbDod_Misto_Lower, KonPrij_Nazev_Lower, KonPrij_Ulice_Lower, KonPrij_Misto_Lower, DatumVystaveni, DatumSplatnostiVyrizeni, Dobropis, Storno, CelkemSDPH, ZbyvaUhradit, Mena, Mena_Lower, UpdateFlag) VALUES (@Cislo, @Year, @CisloDokladu, @CisloDokladu_Lower, @CisloObjednavky, @CisloObjednavky_Lower, @CisloFaktury, @CisloFaktury_Lower, @PopisDokladu, @PopisDokladu_Lower, @OdbDod_Nazev, @OdbDod_Nazev_Lower, @OdbDod_Ulice, @OdbDod_Ulice_Lower, @OdbDod_Misto, @OdbDod_Misto_Lower, @KonPrij_Nazev_Lower, @KonPrij_Ulice_Lower, @KonPrij_Misto_Lower, @DatumVystaveni, @DatumSplatnostiVyrizeni, @Dobropis, @Storno, @CelkemSDPH, @ZbyvaUhradit, @Mena, @Mena_Lower, @UpdateFlag)", GetTableName());

                    }
                    else
                    {

                        cmd.CommandText = string.Format(@"UPDATE {0} SET Cislo = @Cislo, Year = @Year, CisloDokladu = @CisloDokladu, CisloDokladu_Lower = @CisloDokladu_Lower, CisloObjednavky = @CisloObjednavky, CisloObjednavky_Lower = @CisloObjednavky_Lower, CisloFaktury = @CisloFaktury, CisloFaktury_Lower = @CisloFaktury_Lower, PopisDokladu = @PopisDokladu, PopisDokladu_Lower = @PopisDokladu_Lower, OdbDod_Nazev = @OdbDod_Nazev, OdbDod_Nazev_Lower = @OdbDod_Nazev_Lower, OdbDod_Ulice = @OdbDod_Ulice, OdbDod_Ulice_Lower = @OdbDod_Ulice_Lower, OdbDod_Misto = @OdbDod_Misto, OdbDod_Misto_Lower = @OdbDod_Misto_Lower, KonPrij_Nazev_Lower = @KonPrij_Nazev_Lower, KonPrij_Ulice_Lower = @KonPrij_Ulice_Lower, KonPrij_Misto_Lower = @KonPrij_Misto_Lower, DatumVystaveni = @DatumVystaveni, DatumSplatnostiVyrizeni = @DatumSplatnostiVyrizeni, Dobropis = @Dobropis, Storno = @Storno, CelkemSDPH = @CelkemSDPH, ZbyvaUhradit = @ZbyvaUhradit, Mena = @Mena, Mena_Lower = @Mena_Lower, UpdateFlag = @UpdateFlag WHERE ID = @ID", GetTableName());

                    }

                    cmd.Parameters.AddWithValue("@Cislo", cislo);
                    cmd.Parameters.AddWithValue("@Year", year);
                    cmd.Parameters.AddWithValue("@CisloDokladu", BaseApplication.GetJTokenStringValue(item, "documentNumber"));
                    cmd.Parameters.AddWithValue("@CisloDokladu_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "documentNumber")));
                    cmd.Parameters.AddWithValue("@CisloObjednavky", cisloObjednavky);
                    cmd.Parameters.AddWithValue("@CisloObjednavky_Lower", BaseApplication.GetNormalizeStringForFind(cisloObjednavky));
                    cmd.Parameters.AddWithValue("@CisloFaktury", cisloFaktury);
                    cmd.Parameters.AddWithValue("@CisloFaktury_Lower", BaseApplication.GetNormalizeStringForFind(cisloFaktury));
                    cmd.Parameters.AddWithValue("@PopisDokladu", BaseApplication.GetJTokenStringValue(item, "description"));
                    cmd.Parameters.AddWithValue("@PopisDokladu_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "description")));
                    cmd.Parameters.AddWithValue("@OdbDod_Nazev", BaseApplication.GetJTokenStringValue(item, "partnerAddress.businessAddress.name"));
                    cmd.Parameters.AddWithValue("@OdbDod_Nazev_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "partnerAddress.businessAddress.name")));
                    cmd.Parameters.AddWithValue("@OdbDod_Ulice", BaseApplication.GetJTokenStringValue(item, "partnerAddress.businessAddress.street"));
                    cmd.Parameters.AddWithValue("@OdbDod_Ulice_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "partnerAddress.businessAddress.street")));
                    cmd.Parameters.AddWithValue("@OdbDod_Misto", BaseApplication.GetJTokenStringValue(item, "partnerAddress.businessAddress.municipality"));
                    cmd.Parameters.AddWithValue("@OdbDod_Misto_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "partnerAddress.businessAddress.municipality")));
                    cmd.Parameters.AddWithValue("@KonPrij_Nazev_Lower", konPrij_Nazev_Lower);
                    cmd.Parameters.AddWithValue("@KonPrij_Ulice_Lower", konPrij_Ulice_Lower);
                    cmd.Parameters.AddWithValue("@KonPrij_Misto_Lower", konPrij_Misto_Lower);
                    cmd.Parameters.AddWithValue("@DatumVystaveni", BaseApplication.GetJTokenDateTimeValue(item, "dateOfIssue"));
                    cmd.Parameters.AddWithValue("@DatumSplatnostiVyrizeni", datumSplatnosti);
                    cmd.Parameters.AddWithValue("@Dobropis", dobropis);
                    cmd.Parameters.AddWithValue("@Storno", existujeStorno);
                    cmd.Parameters.AddWithValue("@CelkemSDPH", celkemSDanemSpositive);
                    cmd.Parameters.AddWithValue("@ZbyvaUhradit", zbyvaUhradit);
                    cmd.Parameters.AddWithValue("@Mena", useOriginalCurrency ? BaseApplication.GetJTokenStringValue(item, "currency.code") : BaseApplication.LoginInfo.SymbolDomaciMeny);
                    cmd.Parameters.AddWithValue("@Mena_Lower", useOriginalCurrency ? BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "currency.code")) : BaseApplication.GetNormalizeStringForFind(BaseApplication.LoginInfo.SymbolDomaciMeny));
                    cmd.Parameters.AddWithValue("@UpdateFlag", true);

                    if (!newRecord)
                    {
                        cmd.Parameters.AddWithValue("@ID", id);

                    }


                    await cmd.ExecuteNonQueryAsync();

                    // Queues a rerender after each written item while the loop is still running.
                    StateHasChanged();


                }



            }

            // Uložení nastavení
            settings = new DokladyUpdateSettingsWorker();

            // Unlike MakeUpdate, this saves the update time even when the run was cancelled.
            settings.MoneyModuleType = moneyModuleType;

            await settings.Load();

            settings.LastDateTimeUpdate = DateTime.Now;

            settings.FirstUpdate = false;

            if (!await settings.Save())
            {

                ShowErrorMessage(settings.ErrorMessage);

            }




            if (BaseApplication.CancelFlag) { ShowAnyMessage("Operace byla přerušena."); }




            await UpdateNavBarCaption();

            // Reloads from page 1 with a recount, as MakeUpdate does.
            pageCount = -1;
            pageIndex = 1;
            await GetData();

            Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = false;

            HideProgress();

            Result = true;

            return Result;

        }










        /// <summary>
        /// Barva názvu odběratele/dodavatele
        /// </summary>
        private void GetColorProperties(DokladyList CurrentRecord, out string ColorName, out string ColorNameForPoSplatnosti, out string PoSplatnostiText)
        {
            // Defaults: grey number background and no overdue badge. Dobropis takes precedence
            // over Storno, and both return before the overdue check, so a credit note or a
            // cancelled invoice never shows as overdue.
            ColorName = "#a3a3a3";
            ColorNameForPoSplatnosti = string.Empty;
            PoSplatnostiText = string.Empty;

            if (CurrentRecord.Dobropis)
            {

                ColorName = "deeppink";
                return;

            }
            else if (CurrentRecord.Storno)
            {

                ColorName = "deepskyblue";
                return;

            }

            if ((moneyModuleType == MoneyModuleTypeEnum.FakturaVystavena || moneyModuleType == MoneyModuleTypeEnum.FakturaPrijata))
            {

                // Only invoices with money still owed and a due date before today get the coral
                // badge. ColorName stays grey for them.
                if (CurrentRecord.ZbyvaUhradit > 0)
                {

                    if (DateTime.Now.Date > CurrentRecord.DatumSplatnostiVyrizeni.Date)
                    {

                        ColorNameForPoSplatnosti = "coral";

                        // Whole-day difference computed from OLE Automation dates. A due date
                        // three days before today gives 3 and "3 dny po splatnosti"; 1 gives "1
                        // den", and 5 or more uses "dnů".
                        int dayPoSplatnosti = ((int)DateTime.Now.Date.ToOADate()) - ((int)CurrentRecord.DatumSplatnostiVyrizeni.Date.ToOADate());

                        switch (dayPoSplatnosti)
                        {
                            case 1:

                                PoSplatnostiText = "1 den po splatnosti";
                                break;

                            case 2:
                            case 3:
                            case 4:

                                PoSplatnostiText = string.Format("{0} dny po splatnosti", dayPoSplatnosti);
                                break;

                            default:

                                PoSplatnostiText = string.Format("{0} dnů po splatnosti", dayPoSplatnosti);
                                break;

                        }

                    }

                }

            }
            else
            {

                // Non-invoice documents with a stored completion date get a dimgray number
                // background.
                if (!BaseApplication.IsEmptyMoneyDate(CurrentRecord.DatumSplatnostiVyrizeni))
                {

                    ColorName = "dimgray";

                }

            }


        }

        /// <summary>
        /// Načtení CallBack objektu po kliknutí na tlačítko v katalogové kartě
        /// </summary>
        private void LoadCallBackProperty()
        {

            // Selection mode is on when the current callback object's ShowObject starts with
            // /documentlist. It changes row clicks, the Back button and the target after a failed
            // licence check.
            if (BaseApplication.CurrentCallBackObject != null && BaseApplication.CurrentCallBackObject.ShowObject.StartsWith("/documentlist"))
            {

                // Při otevření z katalogové karty
                selectRecordMode = true;

            }

        }



        /// <summary>
        /// Bottom menu kliknutí
        /// </summary>
        private async Task MainButtonClick(int ButtonNumber)
        {

            switch (ButtonNumber)
            {

                // Button numbers come from BaseAppRoutines: 1 opens the functions menu, 2 starts
                // an update, 3 is Back.
                case 1 /*Funkce*/:

                    ShowOtherFunctionsWindow = true;

                    StateHasChanged();

                    break;

                case 2 /*Aktualizace*/:

                    await MakeUpdate();

                    break;

                case 3 /*Zpět*/:

                    // Back first closes an open detail card, recognized by the module being
                    // EditDocumentCard. Only without an open card does it leave the page, to the
                    // caller in selection mode or to /mainpanel otherwise.
                    if (MiniFrameS3.Components.Shared.BaseApplication.AppModuleType == MiniFrameS3.Components.Shared.AppModuleTypeEnum.EditDocumentCard)
                    {


                        DokladDetailCloseClick();

                    }
                    else if (selectRecordMode)
                    {

                        navManager.NavigateTo(BaseApplication.CurrentCallBackObject.BackObject, false, false);

                    }
                    else
                    {

                        navManager.NavigateTo("/mainpanel", false, false);

                    }

                    break;
                default:
                    break;
            }
        }
    }
}
