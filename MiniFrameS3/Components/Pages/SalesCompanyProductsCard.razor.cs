/*
 * Shows a paged report of products sold to one company, built by hand with a RenderTreeBuilder. On
 * initialization the page runs its module, agenda and access checks. It then fills the product
 * list and report info, either from generated demo data or from a downloaded text whose "main"
 * section holds two JSON values, and only after that marks the page ready. BuildRenderTree reads
 * the shared list, the info object and currentPageIndex to draw one sorted page: each product
 * shows up to three recent sales and a total, followed by a closing note and a bottom navigation
 * bar. The previous and next handlers change currentPageIndex within 0..TotalPageIndex and call
 * the JavaScript function OnScrollEvent, and Blazor then re-renders the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MiniFrameS3.Components.Shared;
using Newtonsoft.Json;

namespace MiniFrameS3.Components.Pages
{

    //****************************************************** Značí že toto je stránka s adresou "/salescompanyproductscard" aplikace MiniFrameS3
    // atribut QUERY[Name= itemscount]  je z aktuální URL stránky převzal parametr itemscount a vloží do proměnné ItemsCount
    [Route("/salescompanyproductscard")]


    public class SalesCompanyProductsCard : BaseAppPage
    {
        /// <summary>
        /// Holds every product of the report, in no particular order; sorting and slicing happen on
        /// each read of AdresaProduktOnCurrentPage. The download path replaces it with a non-null
        /// list, while the demo path appends to the existing instance.
        /// </summary>
        private List<AdresaProdukt> adresaProduktList = new List<AdresaProdukt>();
        /// <summary>
        /// Starts as an empty instance so the demo loader can set the captions directly; the
        /// download path replaces it with the deserialized object.
        /// </summary>
        private AdresaProduktInfo adresaProduktInfoObject = new AdresaProduktInfo();
        /// <summary>
        /// Used both for the skip count and for the page count, so it must be positive: with zero,
        /// the decimal division in TotalPageIndex throws DivideByZeroException.
        /// </summary>
        private int pageSize = BaseApplication.MaxCountInPage;               // velikost stránky / kolik znáznamů na jedné stránce
        /// <summary>
        /// Zero-based index of the shown page; it starts at 0 and the click handlers keep it within
        /// 0..TotalPageIndex.
        /// </summary>
        private int currentPageIndex;

       
        #region "HTML editovatelné parametry + systém"
        [Inject] NavigationManager navManager { get; set; }
        [Inject] private IJSRuntime JsRuntime { get; set; }
        /// <summary>
        /// Passed to the download call and also to the deletion of the local stored copy, so both
        /// act on the same report.
        /// </summary>
        [Parameter][SupplyParameterFromQuery(Name ="reportid")] public string ReportID { get; set; } = string.Empty;             // číslo identifikace reportu
        /// <summary>
        /// Defaults to 0 when the query string lacks "itemscount"; it is used only in the download
        /// call, never in demo mode.
        /// </summary>
        [Parameter][SupplyParameterFromQuery(Name = "itemscount")] public int ItemsCount { get;set; } = 0;

        protected override async Task OnInitializedAsync()
        {
            // Rendering is held back until every check has passed and the data is loaded. Blazor
            // can render while this method awaits, and with pageIsReady false only BaseAppRoutines is
            // built, so a half-loaded report never appears.
            pageIsReady = false;
            // The base initialization runs first, so the module, agenda and access checks below
            // work on state it has set up.
            await base.OnInitializedAsync();

            // When this fails the method returns without navigating. pageIsReady stays false, so only
            // BaseAppRoutines is rendered.
            if (!SetModule(AppModuleTypeEnum.SalesCompanyProductsCard) )   // kontrola práv je redertována v mainpanel, zde ne, ale je kontroverzní možnost volat tisk reportu pres URL, zde by to scvhazlo a skoncilo
            {
                return;
            }

            // kontrola AR přístupu a pouze jedné vybrané agendy
            if (!CheckSelectedAgenda())
            {
                // forceLoad false keeps this a client-side navigation inside the running app, and
                // replace false adds a history entry rather than overwriting the current one.
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }
            // kontrola přístupu
            if ( !(BaseApplication.LoginInfo.AR_SalesCompanyProducts) )
            {
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            
            // ParseData returns false only when the download came back empty; it has already shown
            // the error message by then, so this only redirects.
            if (!( await ParseData()) )
            {
                   navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            pageIsReady = true;
            // The same JavaScript function is called after every page change in PreviousPageClick
            // and NextPageClick.
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");

        }
        #endregion

        #region "Vykreslení"

        /// <summary>
        /// The sequence numbers are fixed literals tied to their position in this method, and
        /// Blazor's diffing relies on them staying constant between renders. Inside the loops the
        /// same numbers repeat on every iteration, as generated Razor code does; never compute them
        /// from loop variables.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Built on every render, even before the page is ready, so the shared app routines and
            // the main button callback are always present.
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            if (!pageIsReady)
            {
                return;
            }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");
            builder.AddMarkupContent(5, "<p></p>\r\n\r\n        ");

            // nadpis reportu
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "color: white; font-size: 2.5em;");
            builder.AddContent(8, adresaProduktInfoObject.ReportCaption);
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n\r\n        ");

            builder.OpenComponent<ModuleCaption>(10);
            builder.AddComponentParameter(11, "CaptionText", adresaProduktInfoObject.SubReportCaption);
            builder.AddComponentParameter(12, "BackgroundColorName", "inherit");
            builder.AddComponentParameter(13, "ExplicitStyleHeader1", "background-color: inherit;font-size: 1.4em;");
            builder.CloseComponent();

            if (BaseApplication.DEMOVersion)
            {
                builder.AddMarkupContent(14, "<p style=\"color: darkorange;\"><b>Upozornění: v DEMO verzi obsahuje tato sestava náhodně vygenerovaná data, bez ohledu na vstupní filtr.</b></p>");
            }
            builder.AddMarkupContent(15, "<p></p>\r\n\r\n\r\n        ");

            // seznam produktů
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "grid-container");
            builder.AddAttribute(18, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");

            // The counter is incremented before use, so the first row gets 2
            // ("list-grid-record2"), the second 1 ("list-grid-record"), the third 2 again, and so
            // on.
            int rowParity = 1;
            foreach (AdresaProdukt produkt in AdresaProduktOnCurrentPage)
            {
                // střídání barvy řádků
                rowParity++;
                if (rowParity > 2)
                {
                    rowParity = 1;
                }
                string rowClass = rowParity == 2 ? "list-grid-record2" : "list-grid-record";

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", rowClass);
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "grid-container");
                builder.AddAttribute(23, "style", "display: grid; grid-gap: 1px; grid-template-columns: 30% 30% 30% 10%; grid-template-rows: auto;");

                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "style", "grid-column: 1 / span 4;");
                builder.AddMarkupContent(26, "<span class=\"mark2-gold-image\" style=\"margin-right: 5px; margin-top: -3px;\"></span>");
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "style", "color:gold;");
                builder.AddContent(29, produkt.Popis);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(30, "\r\n\r\n                        ");

                builder.AddMarkupContent(31, "<div class=\"list-grid-record-small-caption\" style=\"grid-column: 1 / span 3;\">Katalog</div>\r\n                        ");
                builder.AddMarkupContent(32, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Km. karta</div>\r\n\r\n                        ");

                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "style", "grid-column: 1 / span 3;");
                builder.AddContent(35, produkt.Katalog);
                builder.CloseElement();
                builder.AddMarkupContent(36, "\r\n                        ");
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "style", "text-align: right;");
                builder.AddContent(39, produkt.CisloKmKarty);
                builder.CloseElement();
                builder.AddMarkupContent(40, "\r\n\r\n                        ");

                builder.AddMarkupContent(41, "<div class=\"list-grid-record-small-caption\">PLU</div>\r\n                        ");
                builder.AddMarkupContent(42, "<div class=\"list-grid-record-small-caption\">Zkratka</div>\r\n                        ");
                builder.AddMarkupContent(43, "<div class=\"list-grid-record-small-caption\" style=\"grid-column: 3 / span 2;\">Čárový kód</div>\r\n\r\n                        ");

                builder.OpenElement(44, "div");
                builder.AddContent(45, produkt.PLU);
                builder.CloseElement();
                builder.AddMarkupContent(46, "\r\n                        ");
                builder.OpenElement(47, "div");
                builder.AddContent(48, produkt.Zkratka);
                builder.CloseElement();
                builder.AddMarkupContent(49, "\r\n                        ");
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "style", "grid-column: 3 / span 2;");
                builder.AddContent(52, produkt.CarovyKod);
                builder.CloseElement();
                builder.AddMarkupContent(53, "\r\n\r\n                        ");

                builder.AddMarkupContent(54, "<div style=\"grid-column: 1 / span 4;\"><div class=\"control-caption-headline\">Poslední 3 prodeje</div></div>\r\n\r\n\r\n                        ");

                // poslední 3 prodeje
                builder.OpenElement(55, "ul");
                builder.AddAttribute(56, "style", "grid-column: 1 / span 4;");
                // The product stores its three sales as separate numbered fields, so the switch
                // below copies slot 1, 2 or 3 into the same locals for one shared rendering block.
                for (int saleNumber = 1; saleNumber <= 3; saleNumber++)
                {
                    DateTime saleDate = DateTime.MinValue;
                    decimal unitPrice = 0;
                    MoneyTypCeny priceType = MoneyTypCeny.BezDPH;
                    decimal quantity = 0;
                    string documentNumber = string.Empty;
                    int documentLine = 0;

                    switch (saleNumber)
                    {
                        case 1:
                            saleDate = produkt.Prodej1_Datum;
                            unitPrice = produkt.Prodej1_CenaMJ;
                            // The stored price type is an integer; the cast lets
                            // GetTypCenyHumanName turn it into display text below.
                            priceType = (MoneyTypCeny)produkt.Prodej1_CenaMJTypCeny;
                            quantity = produkt.Prodej1_PocetMJ;
                            documentNumber = produkt.Prodej1_CisloDokladu;
                            documentLine = produkt.Prodej1_CisloRadkuDokladu;
                            break;
                        case 2:
                            saleDate = produkt.Prodej2_Datum;
                            unitPrice = produkt.Prodej2_CenaMJ;
                            priceType = (MoneyTypCeny)produkt.Prodej2_CenaMJTypCeny;
                            quantity = produkt.Prodej2_PocetMJ;
                            documentNumber = produkt.Prodej2_CisloDokladu;
                            documentLine = produkt.Prodej2_CisloRadkuDokladu;
                            break;
                        case 3:
                            saleDate = produkt.Prodej3_Datum;
                            unitPrice = produkt.Prodej3_CenaMJ;
                            priceType = (MoneyTypCeny)produkt.Prodej3_CenaMJTypCeny;
                            quantity = produkt.Prodej3_PocetMJ;
                            documentNumber = produkt.Prodej3_CisloDokladu;
                            documentLine = produkt.Prodej3_CisloRadkuDokladu;
                            break;
                    }

                    // další prodej již není
                    if (documentLine == 0)
                    {
                        break;
                    }

                    builder.OpenElement(57, "li");
                    builder.OpenElement(58, "span");
                    // The date uses a fixed day.month.year pattern, while N2 on quantity and price
                    // formats with two decimals and the current culture's separators.
                    builder.AddContent(59, saleDate.ToString("dd.MM.yyyy"));
                    builder.AddContent(60, ": prodej ");
                    builder.OpenElement(61, "span");
                    builder.AddAttribute(62, "style", "color: coral;");
                    builder.AddContent(63, quantity.ToString("N2"));
                    builder.AddContent(64, " ");
                    builder.AddContent(65, produkt.TextMJ);
                    builder.CloseElement();
                    builder.AddContent(66, " za ");
                    builder.OpenElement(67, "span");
                    builder.AddAttribute(68, "style", "color: coral;");
                    builder.AddContent(69, unitPrice.ToString("N2"));
                    builder.AddContent(70, " ");
                    builder.AddContent(71, BaseApplication.LoginInfo.SymbolDomaciMeny);
                    builder.CloseElement();
                    builder.AddContent(72, " ");
                    builder.AddContent(73, BaseApplication.GetTypCenyHumanName(priceType));
                    builder.AddContent(74, " za mj dokladem ");
                    builder.AddContent(75, documentNumber);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // Closes the "ul" opened before the sale loop; it is reached even when the first
                // slot is empty, which leaves an empty list.
                builder.CloseElement();
                builder.AddMarkupContent(76, "\r\n\r\n                        ");

                // celkem prodáno
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "style", "grid-column: 1 / span 4;");
                builder.AddMarkupContent(79, "<span class=\"summation-image\" style=\"margin-top: -3px;margin-right: 6px;\"></span>");
                builder.OpenElement(80, "span");
                builder.AddMarkupContent(81, "celk. prodáno za sled. období: ");
                builder.OpenElement(82, "b");
                builder.OpenElement(83, "span");
                builder.AddAttribute(84, "style", "color: gold;");
                builder.AddContent(85, produkt.CelkemProdanoMJ.ToString("N2"));
                builder.AddContent(86, " ");
                builder.AddContent(87, produkt.TextMJ);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // These two closes end the inner four-column grid and the row div opened at the
                // top of the loop body, in that order.
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(88, "<div style=\"height: 8px;\"></div>");
            }
            builder.CloseElement();

            // poznámka na konci poslední stránky
            if (currentPageIndex == TotalPageIndex && !string.IsNullOrEmpty(adresaProduktInfoObject.PoznamkaNaKonci))
            {
                builder.OpenElement(89, "div");
                builder.AddAttribute(90, "class", "module-info-panel");
                builder.AddMarkupContent(91, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n                    ");
                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "class", "module-info-panel-text");
                builder.AddContent(94, adresaProduktInfoObject.PoznamkaNaKonci);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(95, "\r\n                <p></p>");
            }
            builder.AddMarkupContent(96, "<p style=\"height: 130px\"></p>\r\n\r\n\r\n        ");

            // spodní navigační lišta
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "bottom-navbar");

            // Turns the zero-based values into 1-based display numbers: index 0 with
            // TotalPageIndex 2 shows "1/3".
            int pageNumber = currentPageIndex + 1;
            int pageCount = TotalPageIndex + 1;

            builder.OpenElement(99, "button");
            builder.AddAttribute(100, "id", "bottom-navbar-button-previous");
            // An EventCallback created with this component as receiver makes Blazor re-render the
            // page after the handler returns, so the changed currentPageIndex is drawn without an
            // explicit StateHasChanged.
            builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPageClick));
            builder.AddMarkupContent(102, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/left-arrow.png')\"></span>");
            builder.CloseElement();
            builder.AddMarkupContent(103, "\r\n            ");

            builder.OpenElement(104, "button");
            builder.AddAttribute(105, "style", "color:gray;");
            builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PageShiftClick));
            builder.AddContent(107, pageNumber);
            builder.AddContent(108, "/");
            builder.AddContent(109, pageCount);
            builder.CloseElement();
            builder.AddMarkupContent(110, "\r\n            ");

            builder.OpenElement(111, "button");
            builder.AddAttribute(112, "id", "bottom-navbar-button-next");
            builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPageClick));
            builder.AddMarkupContent(114, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/right-arrow.png');\"></span>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion

        #region "Funkce"

        /// <summary>
        /// Returns true when the report data is in memory. Demo mode always succeeds. The download
        /// path fails only on an empty result, which leaves the existing local copy in place.
        /// </summary>
        private async Task<bool> ParseData()
        {
            bool Result = false;

            if (BaseApplication.DEMOVersion)
            {
                // The local stored report is removed in demo mode as well, before the generated
                // products are appended to the list.
                await DeleteOverviewReportFromLocalDB(ReportID);
                LoadDEMOData();
            }
            else
            {
                // stažení dat reportu
                string reportData = await DownloadDataReport(ReportID, ItemsCount);
                // A null or empty download is treated as failure; the method returns false before
                // anything is deleted or parsed.
                if (string.IsNullOrEmpty(reportData))
                {
  
                    ShowErrorMessage("Při stahování reportu došlo k chybě");
                    return Result;
                }

                // The local copy is deleted only after a non-empty download, so a failed download
                // keeps whatever was stored before.
                await DeleteOverviewReportFromLocalDB(ReportID);

                // The downloaded text is read as settings: section "main" holds the product list
                // under "AdresaProduktList" and the report info under "AdresaProduktInfoObject",
                // each as a JSON string.
                SimpleSettings dataini = new SimpleSettings(reportData, false);
                // The fallback keeps the list non-null when the stored value deserializes to null,
                // for example when the key is missing and the empty default is parsed.
                adresaProduktList = JsonConvert.DeserializeObject<List<AdresaProdukt>>(dataini.ReadString("main", "AdresaProduktList", string.Empty)) ?? new List<AdresaProdukt>();
                adresaProduktInfoObject = JsonConvert.DeserializeObject<AdresaProduktInfo>(dataini.ReadString("main", "AdresaProduktInfoObject", string.Empty));

            }

            Result = true;

            return Result;
        }


        // logika vykreslení na pozadí
        // seřadím, přeskočím, a vezmu 
        private List<AdresaProdukt> AdresaProduktOnCurrentPage
        {
            get
            {
                // For example, if pageSize were 20 and currentPageIndex 2, this skips 40 products
                // and takes items 41 to 60 of the sorted list; on the last page Take returns fewer
                // than pageSize.
                int SkipCount = pageSize * currentPageIndex;
                // The list is sorted by description again on each access. OrderBy is stable, so
                // products with the same description keep their stored order.
                return adresaProduktList.OrderBy(o => o.Popis).Skip(SkipCount).Take(pageSize).ToList();
            }
        }

        private int TotalPageIndex
        {
            get
            {
                // Rounds up to a whole page count, then subtracts one to get the last zero-based
                // index. With pageSize 20: 45 items give ceil(2.25) = 3, so 2; 40 items give 2, so
                // 1; 0 items give -1, which the clamp below raises to 0.
                int Result = Convert.ToInt32(Math.Ceiling((decimal)(adresaProduktList.Count) / (decimal)pageSize)) - 1;
                if (Result < 0) { Result = 0; }
                return Result;
            }
        }

        // Nastavení aktívního tlačítka / kontroly
        private void PreviousPageClick()
        {
            // již je první strana 
             if (currentPageIndex <= 0)
            {
                // není potřeba nic dělat 
                return;
            }
            // The JavaScript call is started but not awaited, so the handler returns at once and
            // any failure in the call is not observed here.
            currentPageIndex = currentPageIndex - 1;
            JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }

        // Nastavení aktívního tlačítka / kontroly
        private void NextPageClick()
        {
            // již je poslední strana
            if (currentPageIndex >= TotalPageIndex)
            {
                // není potřeba nic dělat 
                return;
            }
            // Mirrors PreviousPageClick: the index moves up only while it is below TotalPageIndex,
            // so it never passes the last page.
            currentPageIndex = currentPageIndex + 1;
            JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }

        private void PageShiftClick()
        {

        }

         // načte DEMO data
        private void LoadDEMOData()
        {
            // The subtitle year comes from the current clock, so it changes with the date the demo
            // runs.
            adresaProduktInfoObject.ReportCaption = "Prodané produkty firmě XY s.r.o";
            adresaProduktInfoObject.SubReportCaption = string.Format("Prodeje od roku {0}", DateTime.Now.Year);


            // Builds two products. The first has all three sale slots filled and dated today, two
            // days ago and three days ago. The second fills only slot 1, so the renderer shows one
            // sale for it.
            AdresaProdukt oItem = null;
            oItem = new AdresaProdukt();
            oItem.Popis = "Stan Camping";
            oItem.Katalog = "K10";
            oItem.CarovyKod = "0010";
            oItem.Zkratka = "Stan Camping";
            oItem.PLU = "10";
            oItem.TextMJ = "ks";
            oItem.CisloKmKarty = 1;
            oItem.CelkemProdanoMJ = 6;
            oItem.Prodej1_Datum = DateTime.Now.Date;
            oItem.Prodej1_CenaMJ = 4000;
            // The price type is stored as the integer 4 and is cast to MoneyTypCeny only when the
            // sale is rendered.
            oItem.Prodej1_CenaMJTypCeny = 4;  
            oItem.Prodej1_PocetMJ = 2;
            oItem.Prodej1_CisloDokladu = "1025013";
            oItem.Prodej1_CisloRadkuDokladu = 1;
            oItem.Prodej1_RokDokladu = 0;

            oItem.Prodej2_Datum = DateTime.Now.Date.AddDays(-2);
            oItem.Prodej2_CenaMJ = 3800;
            oItem.Prodej2_CenaMJTypCeny = 4;
            oItem.Prodej2_PocetMJ = 2;
            oItem.Prodej2_CisloDokladu = "1025014";
            oItem.Prodej2_CisloRadkuDokladu = 1;
            oItem.Prodej2_RokDokladu = 0;

            oItem.Prodej3_Datum = DateTime.Now.Date.AddDays(-3);
            oItem.Prodej3_CenaMJ = 3750;
            oItem.Prodej3_CenaMJTypCeny = 4;
            oItem.Prodej3_PocetMJ = 2;
            oItem.Prodej3_CisloDokladu = "1025015";
            oItem.Prodej3_CisloRadkuDokladu = 1;
            oItem.Prodej3_RokDokladu = 0;
            adresaProduktList.Add(oItem);

            oItem = new AdresaProdukt();
            oItem.Popis = "Bota Goretex";
            oItem.Katalog = "K50";
            oItem.CarovyKod = "0050";
            oItem.Zkratka = "Bota Goretex";
            oItem.PLU = "50";
            oItem.TextMJ = "ks";
            oItem.CisloKmKarty = 8;
            oItem.CelkemProdanoMJ = 2;
            oItem.Prodej1_Datum = DateTime.Now.Date;
            oItem.Prodej1_CenaMJ = 6700;
            oItem.Prodej1_CenaMJTypCeny = 4;
            oItem.Prodej1_PocetMJ = 2;
            oItem.Prodej1_CisloDokladu = "DV25005";
            oItem.Prodej1_CisloRadkuDokladu = 1;
            oItem.Prodej1_RokDokladu = 0;
            adresaProduktList.Add(oItem);
        }

        /// <summary>
        /// Only button number 2 triggers navigation to the main panel; any other number passed by
        /// BaseAppRoutines is ignored.
        /// </summary>
        private async Task MainButtonClick(int ButtonNumber)
        {
            // vyvolání stisku Home
            if (ButtonNumber == 2)
            {
                navManager.NavigateTo("/mainpanel", false, false);
            }
        }
        #endregion
    }
}
