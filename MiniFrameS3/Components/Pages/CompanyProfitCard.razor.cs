/*
 * Shows a report page that loads cost, revenue and profit figures (Naklady, Vynosy, Zisk) and
 * renders them as tables, bar graphs and a monthly vertical graph. OnInitializedAsync runs access
 * checks, then ParseData fills three flat lists, and only after that does it set pageIsReady so
 * BuildRenderTree draws more than the main button bar. The lists come either from a downloaded
 * report in SimpleSettings form holding JSON, or from random demo data built by LoadDEMOData. They
 * form a tree linked by ParentID: each ZiskFirmyPrehledRecord section owns ZiskFirmySoucetRecord
 * rows, each row owns ZiskFirmyRecord detail items, and Poradi sets the display order at every
 * level. TypSestavyID picks a section's layout, and showDetailniRozpis, which is set by a button
 * click, adds detail items under every row.
 */
namespace MiniFrameS3.Components.Pages
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using MiniFrameS3.Components.Shared;
    using static MiniFrameS3.Components.Shared.Common;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using static MiniFrameS3.Components.Shared.Common.Utils;

    /// <summary>
    /// Modul CompanyProfitCard = Zisk firmy
    /// </summary>
    [Route("/companyprofitcard")]
    public class CompanyProfitCard : BaseAppPage
    {
        /// <summary>
        /// Read from the "reportid" query-string value and passed to DownloadDataReport and
        /// DeleteOverviewReportFromLocalDB in ParseData. It stays empty when the URL omits it.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "reportid")]
        public string ReportID { get; set; } = string.Empty;

        /// <summary>
        /// Read from the "itemscount" query-string value and handed only to DownloadDataReport. The
        /// demo path ignores it, and it stays 0 when the URL omits it.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "itemscount")]
        public int ItemsCount { get; set; } = 0;

        /// <summary>
        /// Used to return to /mainpanel when a check or ParseData fails and when main button 2 is
        /// clicked.
        /// </summary>
        [Inject]
        private NavigationManager navManager { get; set; } = default!;

        /// <summary>
        /// Used once, on the success path of OnInitializedAsync, to call the JavaScript function
        /// OnScrollEvent.
        /// </summary>
        [Inject]
        private IJSRuntime JsRuntime { get; set; } = default!;

        /// <summary>
        /// List se zisky firmy
        /// </summary>
        private List<ZiskFirmyRecord> ziskFirmyList = new List<ZiskFirmyRecord>();

        /// <summary>
        /// List se součty zisků firmy
        /// </summary>
        private List<ZiskFirmySoucetRecord> ziskFirmySoucetList = new List<ZiskFirmySoucetRecord>();

        /// <summary>
        /// Přehled zisků firmyhy
        /// </summary>
        private List<ZiskFirmyPrehledRecord> ziskFirmyPrehledList = new List<ZiskFirmyPrehledRecord>();

        /// <summary>
        /// Informační text modulu
        /// </summary>
        private string ziskFirmyInfoText = string.Empty;


        /// <summary>
        /// Zobrazit detailní rozpis
        /// </summary>
        private bool showDetailniRozpis = false;


        /// <summary>
        /// Vykresleni stranky
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // BaseAppRoutines is added before the pageIsReady check, so it always renders. Its main button
            // keeps working while data loads and after a failed load.
            builder.OpenComponent<BaseAppRoutines>(0);
            // Passes the inherited RefreshBaseAppRoutinesSign value through unchanged and wires
            // main-button clicks to MainButtonClick, which receives the number of the button
            // pressed.
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", this.RefreshBaseAppRoutinesSign);
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, this.MainButtonClick));
            builder.CloseComponent();

            // pageIsReady turns true only after OnInitializedAsync has passed every check and
            // loaded the lists. The body below is therefore skipped while loading and after any
            // early return there.
            if (!this.pageIsReady)
            {
                return;
            }

            // Sequence numbers are fixed per source position, not per item, so the loops below
            // reuse the same numbers for each section and row. This is the pattern a hand-written
            // builder needs for Blazor's diff, and any edit must keep the numbers constant and
            // increasing through the source.
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");
            builder.AddMarkupContent(5, "<p></p>\r\n\r\n        ");
            builder.AddMarkupContent(6, "<div style=\"color: white; font-size: 2.5em;\">Zisk firmy</div>");

            // Shown only in demo mode, where ParseData fills the lists from LoadDEMOData instead
            // of the downloaded report.
            if (BaseApplication.DEMOVersion)
            {
                builder.AddMarkupContent(7, "<p style=\"color: darkorange;\"><b>Upozornění: v DEMO verzi obsahuje tato sestava náhodně vygenerovaná data, bez ohledu na vstupní filtr.</b></p>");
            }

            //Informacni panel modulu
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "module-info-panel");
            builder.AddMarkupContent(10, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n            ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "module-info-panel-text");
            // The text comes from ZiskFirmyInfoText in the report or from the fixed demo text.
            // AddContent inserts it as text, not as markup.
            builder.AddContent(13, this.ziskFirmyInfoText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n        <p></p>");

            // The button renders only while detail rows are hidden. ShowDetailniRozpisClick sets
            // the flag and nothing here clears it, so once pressed the button disappears for the
            // life of the page.
            if (!this.showDetailniRozpis)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "objgrid1-row");
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.ShowDetailniRozpisClick));
                builder.AddMarkupContent(19, "Zobrazit detailní rozpis");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(20, "\r\n                <p></p>");
            }

            // Sections render by ascending Poradi, not in list order. In demo data, Poradi 1, 2
            // and 3 give the totals table, then the vertical graph, then the monthly rows.
            foreach (ZiskFirmyPrehledRecord ziskFirmyPrehled in this.ziskFirmyPrehledList.OrderBy(x => x.Poradi))
            {
                // ZobrazitNazev decides whether the section gets a caption. GetNazevObdobi may
                // append the period to the name.
                if (ziskFirmyPrehled.ZobrazitNazev)
                {
                    builder.OpenComponent<ModuleCaption>(21);
                    builder.AddComponentParameter(22, "CaptionText", this.GetNazevObdobi(ziskFirmyPrehled));
                    builder.AddComponentParameter(23, "BackgroundColorName", "inherit");
                    builder.AddComponentParameter(24, "ExplicitStyleHeader1", "background-color: inherit;font-size: 1.4em;");
                    builder.CloseComponent();
                }

                // An optional note above the section, rendered only when it is non-empty.
                if (!string.IsNullOrEmpty(ziskFirmyPrehled.PoznamkaNaZacatku))
                {
                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "module-info-panel");
                    builder.AddMarkupContent(27, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n                    ");
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "module-info-panel-text");
                    builder.AddContent(30, ziskFirmyPrehled.PoznamkaNaZacatku);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(31, "\r\n                <p></p>");
                }

                builder.OpenElement(32, "div");

                // TypSestavyID picks the layout. A value of 2 draws only a vertical graph and no
                // table. A value of 1 draws plain bold values with a bar under each row. Any other
                // value (0 in the demo data) draws colored value cells under bold captions.
                if (ziskFirmyPrehled.TypSestavyID == 2)
                {
                    //Graf dle mesicu
                    if (!string.IsNullOrEmpty(ziskFirmyPrehled.VerticalGraphData))
                    {
                        // In demo data, VerticalGraphData is a ';'-joined list of "label|value"
                        // pairs from GetMonthValueForVerticalGraphDEMO, and MaxValue receives the
                        // largest absolute monthly Zisk. When the string is empty, the section's
                        // div stays empty.
                        builder.OpenComponent<VerticalGraph>(33);
                        builder.AddComponentParameter(34, "ValuesForGraph", ziskFirmyPrehled.VerticalGraphData);
                        builder.AddComponentParameter(35, "MaxValue", ziskFirmyPrehled.NejvyssiAbsolutniZisk);
                        builder.AddComponentParameter(36, "ShowValue", false);
                        builder.AddComponentParameter(37, "ColorForPositiveValue", "mediumseagreen");
                        builder.AddComponentParameter(38, "ColorForNegativeValue", "crimson");
                        builder.AddComponentParameter(39, "ComponentHeight", "150px");
                        builder.CloseComponent();
                    }
                }
                else
                {
                    // The rows of a section are the ZiskFirmySoucetRecord entries whose ParentID
                    // equals the section's ID, taken in ascending Poradi. A section with no
                    // matching rows renders no table at all.
                    IEnumerable<ZiskFirmySoucetRecord> soucty = this.ziskFirmySoucetList
                        .Where(x => x.ParentID == ziskFirmyPrehled.ID)
                        .OrderBy(x => x.Poradi);

                    foreach (ZiskFirmySoucetRecord ziskFirmySoucet in soucty)
                    {
                        builder.OpenElement(40, "div");
                        builder.AddAttribute(41, "class", "objgrid1-row");

                        // The row title is skipped when Nazev is empty, as happens for the single
                        // totals row in the demo data.
                        if (!string.IsNullOrEmpty(ziskFirmySoucet.Nazev))
                        {
                            builder.OpenElement(42, "div");
                            builder.AddAttribute(43, "class", "objgrid1-row-element3");
                            builder.AddAttribute(44, "style", "background-color: inherit; color: white;");
                            builder.OpenElement(45, "b");
                            builder.AddContent(46, ziskFirmySoucet.Nazev);
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        builder.OpenElement(47, "div");
                        builder.OpenElement(48, "table");
                        builder.AddAttribute(49, "class", "grid-table1");
                        builder.AddAttribute(50, "style", "width: 100%;");
                        // Only two columns get an explicit width, so the third (Zisk) takes the
                        // remaining space of the table.
                        builder.AddMarkupContent(51, "<colgroup><col style=\"width:33%\">\r\n                                        <col style=\"width:33%\"></colgroup>\r\n\r\n\r\n                                    ");
                        builder.OpenElement(52, "tbody");

                        //Hlavicka tabulky
                        builder.OpenElement(53, "tr");
                        string captionStyle = "text-align: right;";
                        // Only TypSestavyID 0 (or any value other than 1 and 2) gets bold
                        // captions; layout 1 keeps plain right-aligned captions.
                        if (ziskFirmyPrehled.TypSestavyID == 0)
                        {
                            captionStyle += "font-weight: bold;";
                        }
                        builder.OpenElement(54, "td");
                        builder.AddAttribute(55, "class", "grid-table1-caption-column");
                        builder.AddAttribute(56, "style", captionStyle);
                        builder.AddMarkupContent(57, "Náklady");
                        builder.CloseElement();
                        builder.AddMarkupContent(58, "\r\n                                            ");
                        builder.OpenElement(59, "td");
                        builder.AddAttribute(60, "class", "grid-table1-caption-column");
                        builder.AddAttribute(61, "style", captionStyle);
                        builder.AddMarkupContent(62, "Výnosy");
                        builder.CloseElement();
                        builder.AddMarkupContent(63, "\r\n                                            ");
                        builder.OpenElement(64, "td");
                        builder.AddAttribute(65, "class", "grid-table1-caption-column");
                        builder.AddAttribute(66, "style", captionStyle);
                        builder.AddContent(67, "Zisk");
                        builder.CloseElement();
                        builder.CloseElement();

                        //Hodnoty
                        if (ziskFirmyPrehled.TypSestavyID == 1)
                        {
                            builder.OpenElement(68, "tr");
                            builder.OpenElement(69, "td");
                            builder.AddAttribute(70, "style", "text-align: right;");
                            builder.OpenElement(71, "b");
                            // N2 formats with the current culture's group separator and two
                            // decimals, so 1234567.5 shows as 1,234,567.50 under an English
                            // culture.
                            builder.AddContent(72, ziskFirmySoucet.Naklady.ToString("N2"));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(73, "\r\n                                                    ");
                            builder.OpenElement(74, "td");
                            builder.AddAttribute(75, "style", "text-align: right;");
                            builder.OpenElement(76, "b");
                            builder.AddContent(77, ziskFirmySoucet.Vynosy.ToString("N2"));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(78, "\r\n                                                    ");
                            builder.OpenElement(79, "td");
                            // In layout 1, only the Zisk cell is colored, using its sign through
                            // GetColorNameForZisk.
                            builder.AddAttribute(80, "style", "text-align: right; color:" + this.GetColorNameForZisk(ziskFirmySoucet.Zisk, false) + ";");
                            builder.OpenElement(81, "b");
                            builder.AddContent(82, ziskFirmySoucet.Zisk.ToString("N2"));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(83, "tr");
                            builder.OpenElement(84, "td");
                            // In this layout each cell has its own background with white text:
                            // darkorange for Naklady, deepskyblue for Vynosy, and the sign-based
                            // color for Zisk.
                            builder.AddAttribute(85, "style", "padding: 8px 8px 8px 0px;text-align: right; color: white; background-color: darkorange;");
                            builder.OpenElement(86, "b");
                            builder.AddContent(87, ziskFirmySoucet.Naklady.ToString("N2"));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(88, "\r\n                                                    ");
                            builder.OpenElement(89, "td");
                            builder.AddAttribute(90, "style", "padding: 8px 8px 8px 0px;text-align: right; color: white; background-color: deepskyblue; ");
                            builder.OpenElement(91, "b");
                            builder.AddContent(92, ziskFirmySoucet.Vynosy.ToString("N2"));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(93, "\r\n                                                    ");
                            builder.OpenElement(94, "td");
                            builder.AddAttribute(95, "style", "padding: 8px 8px 8px 0px;text-align: right; color: white; background-color: " + this.GetColorNameForZisk(ziskFirmySoucet.Zisk, false) + "; ");
                            builder.OpenElement(96, "b");
                            builder.AddContent(97, ziskFirmySoucet.Zisk.ToString("N2"));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        //Detailni rozpis
                        if (this.showDetailniRozpis)
                        {
                            // When details are on, they follow a spacer row whose text is set in a
                            // dark color.
                            builder.AddMarkupContent(98, "<tr><td colspan=\"3\" style=\"color: #272727;\">...</td></tr>");

                            // Detail items are the ZiskFirmyRecord entries whose ParentID equals
                            // this row's ID, so row IDs must be unique across all sections. The
                            // demo data uses 1 to the current month for monthly rows and the next
                            // number for the totals row.
                            IEnumerable<ZiskFirmyRecord> polozky = this.ziskFirmyList
                                .Where(x => x.ParentID == ziskFirmySoucet.ID)
                                .OrderBy(x => x.Poradi);

                            foreach (ZiskFirmyRecord ziskFirmyItem in polozky)
                            {
                                builder.OpenElement(99, "tr");
                                builder.OpenElement(100, "td");
                                builder.AddAttribute(101, "colspan", "2");
                                // Each item spans the Naklady and Vynosy columns with "z toho "
                                // followed by its name, and its Castka sits in the Zisk column.
                                builder.AddContent(102, "z toho ");
                                builder.AddContent(103, ziskFirmyItem.Nazev);
                                builder.CloseElement();
                                builder.AddMarkupContent(104, "\r\n                                                        ");
                                builder.OpenElement(105, "td");
                                builder.AddAttribute(106, "style", "text-align: right;");
                                builder.AddContent(107, ziskFirmyItem.Castka.ToString("N2"));
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                        }

                        // Closes tbody, table and the wrapping div, in that order, before the
                        // optional bar is added.
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();

                        // Layout 1 adds a GridGraph bar under each row.
                        if (ziskFirmyPrehled.TypSestavyID == 1)
                        {
                            // The bar uses the absolute Zisk for its size while its color keeps
                            // the sign. For example, Zisk -50000 with NejvyssiAbsolutniZisk 150000
                            // passes 50000 and 150000 to GetPercentageValueForGridGraph and colors
                            // the bar crimson.
                            decimal AbsolutniZisk = ziskFirmySoucet.Zisk;
                            if (AbsolutniZisk < 0)
                            {
                                AbsolutniZisk = AbsolutniZisk * -1;
                            }

                            builder.OpenElement(108, "div");
                            builder.AddAttribute(109, "class", "objgrid1-row-element3");
                            builder.OpenComponent<GridGraph>(110);
                            builder.AddComponentParameter(111, "ValuePercent", Utils.GetPercentageValueForGridGraph(AbsolutniZisk, ziskFirmyPrehled.NejvyssiAbsolutniZisk));
                            builder.AddComponentParameter(112, "BackgroundColorName", this.GetColorNameForZisk(ziskFirmySoucet.Zisk, true));
                            builder.CloseComponent();
                            builder.CloseElement();
                        }

                        // A bottom-border line separating one row block from the next.
                        builder.AddMarkupContent(113, "<div style=\"border-width: 1px; border-style: none none solid none;margin: 16px 0px 16px 0px;\"></div>");
                        builder.CloseElement();
                    }
                }

                // An optional note below the section, rendered only when it is non-empty.
                if (!string.IsNullOrEmpty(ziskFirmyPrehled.PoznamkaNaKonci))
                {
                    builder.OpenElement(114, "div");
                    builder.AddAttribute(115, "class", "module-info-panel");
                    builder.AddMarkupContent(116, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n                        ");
                    builder.OpenElement(117, "div");
                    builder.AddAttribute(118, "class", "module-info-panel-text");
                    builder.AddContent(119, ziskFirmyPrehled.PoznamkaNaKonci);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(120, "\r\n                    <p></p>");
                }

                builder.CloseElement();
                builder.AddMarkupContent(121, "\r\n            <p></p>");
            }

            // Empty space after the last section at the bottom of the working container.
            builder.AddMarkupContent(122, "<p style=\"height: 200px\"></p>");
            builder.CloseElement();
        }


        /// <summary>
        /// Click na zobrazeni detailniho rozpisu
        /// </summary>
        private void ShowDetailniRozpisClick()
        {
            // The flag is only ever set to true. After the re-render, detail rows appear under
            // every row of every table section, and this button is no longer drawn.
            this.showDetailniRozpis = true;

            // Requests a re-render so BuildRenderTree picks up the new flag.
            StateHasChanged();
        }


        /// <summary>
        /// Click na tlacitko hlavniho panelu
        /// </summary>
        /// <param name="ButtonNumber"></param>
        private Task MainButtonClick(int ButtonNumber)
        {
            // Only button 2 leads back to /mainpanel; any other number is ignored. The two false
            // arguments are forceLoad and replace, so navigation stays inside the app and adds a
            // history entry.
            if (ButtonNumber == 2)
            {
                this.navManager.NavigateTo("/mainpanel", false, false);
            }

            return Task.CompletedTask;
        }


        /// <summary>
        /// Nacteni dat
        /// </summary>
        protected override async Task OnInitializedAsync()
        {            
            // Cleared first so that any render during the awaits below shows only the button bar.
            this.pageIsReady = false;

            await base.OnInitializedAsync();

            // When SetModule fails, the method returns without navigating and leaves pageIsReady
            // false, so only the button bar renders.
            if (!this.SetModule(AppModuleTypeEnum.CompanyProfitCard))
            {
                return;
            }

            // A missing agenda selection, a missing AR_CompanyProfit right, or a failed ParseData
            // each send the user to /mainpanel, and the page is never marked ready.
            if (!this.CheckSelectedAgenda())
            {
                this.navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            if (!BaseApplication.LoginInfo.AR_CompanyProfit)
            {
                this.navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            // ParseData returns false only when a non-demo download comes back empty, and by then
            // it has already shown an error message.
            if (!await ParseData())
            {
                this.navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            // Set only after the lists are filled, so BuildRenderTree draws the body from complete
            // data.
            this.pageIsReady = true;

            // Invoked only on the success path, after pageIsReady is set.
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }


        /// <summary>
        /// Zpracuje data sestavy stazene z internetu
        /// </summary>
        /// <returns></returns>
        private async Task<bool> ParseData()
        {
            bool Result = false;

            // In both modes, the stored copy of this report in the local database is deleted
            // before new data is loaded. In download mode this happens only after a non-empty
            // response, so a failed download never reaches the delete.
            if (BaseApplication.DEMOVersion)
            {
                //Nejdrive vymaze data v lokalni databazi
                await this.DeleteOverviewReportFromLocalDB(this.ReportID);

                // LoadDEMOData appends to the three lists and ignores ReportID and ItemsCount.
                this.LoadDEMOData();
            }
            else
            {
                // A null or empty result counts as a failed download.
                string ReportData = await DownloadDataReport(this.ReportID, ItemsCount);

                if (string.IsNullOrEmpty(ReportData))
                {
                    //Někde nastala chyba, zobrazi se chybova hláška
                    this.ShowErrorMessage("Při stahování reportu došlo k chybě");
                    return Result;
                }

                //Nejdrive vymaze data v lokalni databazi
                await this.DeleteOverviewReportFromLocalDB(this.ReportID);

                // The report text is read as SimpleSettings. Section "main" holds the three lists
                // as JSON under their own keys, plus the info text.
                SimpleSettings Settings = new SimpleSettings(ReportData, false);

                // A JSON value of null deserializes to null, so the ?? keeps each list non-null
                // for the LINQ calls in BuildRenderTree. Entries must carry matching ID/ParentID
                // links to appear under their parent.
                this.ziskFirmyList = JsonConvert.DeserializeObject<List<ZiskFirmyRecord>>(Settings.ReadString("main", "ZiskFirmyList", string.Empty)) ?? new List<ZiskFirmyRecord>();
                this.ziskFirmySoucetList = JsonConvert.DeserializeObject<List<ZiskFirmySoucetRecord>>(Settings.ReadString("main", "ZiskFirmySoucetList", string.Empty)) ?? new List<ZiskFirmySoucetRecord>();
                this.ziskFirmyPrehledList = JsonConvert.DeserializeObject<List<ZiskFirmyPrehledRecord>>(Settings.ReadString("main", "ZiskFirmyPrehledList", string.Empty)) ?? new List<ZiskFirmyPrehledRecord>();
                this.ziskFirmyInfoText = Settings.ReadString("main", "ZiskFirmyInfoText", string.Empty);
            }

            // Reached after either path; only the empty-download case returns false.
            Result = true;

            return Result;
        }


        /// <summary>
        /// Vrati nazev obdobi
        /// </summary>
        /// <param name="CurrentZiskFirmyPrehled"></param>
        /// <returns></returns>
        private string GetNazevObdobi(ZiskFirmyPrehledRecord CurrentZiskFirmyPrehled)
        {
            string Result = CurrentZiskFirmyPrehled.Nazev;


            // Returns Nazev unchanged unless PridatObdobiDoNazvu is set. In that case, the text
            // from Utils.GetNazevObdobi for DatumOd to DatumDo is appended after one space, as for
            // the demo totals section that spans the current year.
            if (!CurrentZiskFirmyPrehled.PridatObdobiDoNazvu)
            {
                return Result;
            }

            //Pridani obdobi k nazvu
            Result = string.Format("{0} {1}", Result, Utils.GetNazevObdobi(CurrentZiskFirmyPrehled.DatumOd, CurrentZiskFirmyPrehled.DatumDo));

            return Result;
        }


        /// <summary>
        /// Vrati nazev barvy pro celkovy zisk
        /// </summary>
        /// <param name="Castka"></param>
        /// <returns></returns>
        private string GetColorNameForZisk(decimal Castka, bool ColorForGraph)
        {
            string Result = string.Empty;

            // The sign decides the color: positive gives mediumseagreen, negative crimson, and
            // exactly zero darkgray. The same names serve table cells and GridGraph bars.
            if (Castka > 0)
            {
                Result = ColorForGraph ? "mediumseagreen" : "mediumseagreen";
            }
            else if (Castka < 0)
            {
                Result = "crimson";
            }
            else
            {
                Result = "darkgray";
            }

            return Result;
        }      
        

        /// <summary>
        /// Nacteni DEMO dat
        /// </summary>
        private void LoadDEMOData()
        {
            this.ziskFirmyInfoText = "Tento modul zobrazuje zisk podle nákladů a výnosů z účetního deníku. Sestava je dostupná, pokud v Money vedete podvojné účetnictví.";

            // Running totals, summed over the generated months and later written into the totals
            // section and its five detail items.
            decimal MzdoveNaklady = 0;
            decimal Vynosy = 0;
            decimal CelkoveNaklady = 0;
            decimal CelkoveVynosy = 0;
            decimal CelkoveMzdoveNaklady = 0;
            decimal CelkoveOperativniNaklady = 0;
            decimal CelkoveNakladyOpravyUdrzba = 0;
            decimal CelkoveVynosyZaSluzby = 0;
            decimal CelkoveVynosyMobil = 0;
            string NazevNakladuMzdove = "Mzdové náklady";
            string NazevNakladuOperativni = "Náklady na telefony, nájemné, reklamu, reprezentaci";
            string NazevNakladuOpravyUdrzba = "Náklady na opravy a udržování";
            string NazevVynosuZaSluzby = "Výnosy za služby";
            string NazevVynosuMobil = "Výnosy za mobilní prodej";
            Random Random = new Random();
            string MonthValuesForGraph = string.Empty;

            ZiskFirmyPrehledRecord ZiskFirmyPrehled;
            ZiskFirmySoucetRecord ZiskFirmySoucet;
            ZiskFirmyRecord ZiskFirmyItem;
            DateTime CurrentDate;
            int CurrentMonth;

            // Months from January through the current month are generated, so CurrentMonth is also
            // the number of monthly rows and graph bars.
            CurrentDate = DateTime.Now.Date;
            CurrentMonth = CurrentDate.Month;

            //Přehled
            ZiskFirmyPrehled = new ZiskFirmyPrehledRecord();

            // The monthly section comes last (Poradi 3), hides its caption, and uses layout 1. Its
            // NejvyssiAbsolutniZisk starts at 0 and grows inside the loop.
            ZiskFirmyPrehled.ID = 1;
            ZiskFirmyPrehled.Poradi = 3;
            ZiskFirmyPrehled.Nazev = "Zisk firmy dle měsíců";
            ZiskFirmyPrehled.ZobrazitNazev = false;
            ZiskFirmyPrehled.PridatObdobiDoNazvu = false;
            ZiskFirmyPrehled.DatumOd = new DateTime(CurrentDate.Year, 1, 1);
            // The first day of the current month, plus one month, minus one day, gives that
            // month's last day whatever its length.
            ZiskFirmyPrehled.DatumDo = new DateTime(CurrentDate.Year, CurrentDate.Month, 1).AddMonths(1).AddDays(-1);
            ZiskFirmyPrehled.NejvyssiAbsolutniZisk = 0;
            ZiskFirmyPrehled.TypSestavyID = 1;
            ZiskFirmyPrehled.VerticalGraphData = string.Empty;
            this.ziskFirmyPrehledList.Add(ZiskFirmyPrehled);

            //Měsíce
            for (int i = 1; i <= CurrentMonth; i++)
            {
                Random = new Random();
                MzdoveNaklady = Random.Next(2170000, 2230000);
                Random = new Random();
                // Random.Next excludes its upper bound. Naklady fall in 2,170,000 to 2,229,999,
                // and Vynosy in 2,320,000 to 2,379,999, except in February (i == 2), where they
                // fall in 2,000,000 to 2,149,999. So every other month shows a profit of 90,001 to
                // 209,999, and February always shows a loss of 20,001 to 229,999.
                Vynosy = Random.Next(
                    i == 2 ? 2000000 : 2320000,
                    i == 2 ? 2150000 : 2380000);

                ZiskFirmySoucet = new ZiskFirmySoucetRecord();

                // The row ID equals the month number, and this month's detail items point to it
                // through ParentID.
                ZiskFirmySoucet.ID = i;
                ZiskFirmySoucet.ParentID = ZiskFirmyPrehled.ID;
                ZiskFirmySoucet.Poradi = i;
                ZiskFirmySoucet.Nazev = GetNazevMesice(i);
                ZiskFirmySoucet.Naklady = MzdoveNaklady;
                ZiskFirmySoucet.Vynosy = Vynosy;
                ZiskFirmySoucet.Zisk = Vynosy - MzdoveNaklady;
                this.ziskFirmySoucetList.Add(ZiskFirmySoucet);

                // Tracks the largest absolute Zisk so far; months with Zisk 120000 and -80000
                // leave 120000. This value scales the GridGraph bars of this section and later
                // becomes the graph's MaxValue.
                decimal CurrentZisk = ZiskFirmySoucet.Zisk;
                if (CurrentZisk < 0)
                {
                    CurrentZisk = CurrentZisk * -1;
                }
                if (CurrentZisk > ZiskFirmyPrehled.NejvyssiAbsolutniZisk)
                {
                    ZiskFirmyPrehled.NejvyssiAbsolutniZisk = CurrentZisk;
                }

                // Pairs are joined with ';', with no separator before the first pair.
                if (!string.IsNullOrEmpty(MonthValuesForGraph))
                {
                    MonthValuesForGraph = MonthValuesForGraph + ";";
                }
                MonthValuesForGraph = MonthValuesForGraph + this.GetMonthValueForVerticalGraphDEMO(i, ZiskFirmySoucet.Zisk, CurrentMonth);

                // Five detail items per month, Poradi 1 to 5, covering three cost kinds and two
                // revenue kinds. Each amount is drawn on its own, apart from the month's Naklady
                // and Vynosy, and added to its running total.
                ZiskFirmyItem = new ZiskFirmyRecord();
                ZiskFirmyItem.ParentID = ZiskFirmySoucet.ID;
                ZiskFirmyItem.Poradi = 1;
                ZiskFirmyItem.Nazev = NazevNakladuMzdove;
                Random = new Random();
                ZiskFirmyItem.Castka = Random.Next(250000, 260000);                
                this.ziskFirmyList.Add(ZiskFirmyItem);
                CelkoveMzdoveNaklady = CelkoveMzdoveNaklady + ZiskFirmyItem.Castka;

                ZiskFirmyItem = new ZiskFirmyRecord();
                ZiskFirmyItem.ParentID = ZiskFirmySoucet.ID;
                ZiskFirmyItem.Poradi = 2;
                ZiskFirmyItem.Nazev = NazevNakladuOperativni;
                Random = new Random();
                ZiskFirmyItem.Castka = Random.Next(40000, 50000);
                this.ziskFirmyList.Add(ZiskFirmyItem);
                CelkoveOperativniNaklady = CelkoveOperativniNaklady + ZiskFirmyItem.Castka;

                ZiskFirmyItem = new ZiskFirmyRecord();
                ZiskFirmyItem.ParentID = ZiskFirmySoucet.ID;
                ZiskFirmyItem.Poradi = 3;
                ZiskFirmyItem.Nazev = NazevNakladuOpravyUdrzba;
                Random = new Random();
                ZiskFirmyItem.Castka = Random.Next(100, 15000);
                this.ziskFirmyList.Add(ZiskFirmyItem);
                CelkoveNakladyOpravyUdrzba = CelkoveNakladyOpravyUdrzba + ZiskFirmyItem.Castka;

                ZiskFirmyItem = new ZiskFirmyRecord();
                ZiskFirmyItem.ParentID = ZiskFirmySoucet.ID;
                ZiskFirmyItem.Poradi = 4;
                ZiskFirmyItem.Nazev = NazevVynosuZaSluzby;
                Random = new Random();
                ZiskFirmyItem.Castka = Random.Next(300000, 500000);
                this.ziskFirmyList.Add(ZiskFirmyItem);
                CelkoveVynosyZaSluzby = CelkoveVynosyZaSluzby + ZiskFirmyItem.Castka;

                ZiskFirmyItem = new ZiskFirmyRecord();
                ZiskFirmyItem.ParentID = ZiskFirmySoucet.ID;
                ZiskFirmyItem.Poradi = 5;
                ZiskFirmyItem.Nazev = NazevVynosuMobil;
                Random = new Random();
                ZiskFirmyItem.Castka = Random.Next(220000, 320000);
                this.ziskFirmyList.Add(ZiskFirmyItem);
                CelkoveVynosyMobil = CelkoveVynosyMobil + ZiskFirmyItem.Castka;

                // The totals add up the monthly Naklady and Vynosy, not the detail items, so the
                // total Zisk equals the sum of the monthly Zisk values.
                CelkoveNaklady = CelkoveNaklady + MzdoveNaklady;
                CelkoveVynosy = CelkoveVynosy + Vynosy;
            }

            //Celkem
            decimal CelkovyZiskRange = ZiskFirmyPrehled.NejvyssiAbsolutniZisk;

            // The monthly maximum was saved in CelkovyZiskRange just before this variable is
            // reused, because the graph section created last needs it.
            ZiskFirmyPrehled = new ZiskFirmyPrehledRecord();
            ZiskFirmyPrehled.ID = 2;
            ZiskFirmyPrehled.Poradi = 1;
            ZiskFirmyPrehled.Nazev = "Zisk firmy";
            ZiskFirmyPrehled.ZobrazitNazev = true;
            ZiskFirmyPrehled.PridatObdobiDoNazvu = true;
            ZiskFirmyPrehled.DatumOd = new DateTime(CurrentDate.Year, 1, 1);
            ZiskFirmyPrehled.DatumDo = new DateTime(CurrentDate.Year, 12, 31);
            // Stays 0 here, since layout 0 draws no bar and never reads it.
            ZiskFirmyPrehled.NejvyssiAbsolutniZisk = 0;
            // Layout 0 with PridatObdobiDoNazvu true gives the caption the period from DatumOd to
            // DatumDo, which here is the whole current year.
            ZiskFirmyPrehled.TypSestavyID = 0;
            ZiskFirmyPrehled.VerticalGraphData = string.Empty;
            this.ziskFirmyPrehledList.Add(ZiskFirmyPrehled);

            ZiskFirmySoucet = new ZiskFirmySoucetRecord();

            // ID CurrentMonth + 1 follows the monthly IDs 1 to CurrentMonth, so the totals' detail
            // items cannot attach to a monthly row.
            ZiskFirmySoucet.ID = CurrentMonth + 1;
            ZiskFirmySoucet.ParentID = ZiskFirmyPrehled.ID;
            ZiskFirmySoucet.Poradi = 1;
            ZiskFirmySoucet.Nazev = string.Empty;
            ZiskFirmySoucet.Naklady = CelkoveNaklady;
            ZiskFirmySoucet.Vynosy = CelkoveVynosy;
            ZiskFirmySoucet.Zisk = CelkoveVynosy - CelkoveNaklady;
            this.ziskFirmySoucetList.Add(ZiskFirmySoucet);

            ZiskFirmyItem = new ZiskFirmyRecord();
            ZiskFirmyItem.ParentID = ZiskFirmySoucet.ID;
            ZiskFirmyItem.Poradi = 1;
            ZiskFirmyItem.Nazev = NazevNakladuMzdove;
            // The totals' detail items carry the per-kind sums from the loop, in the same Poradi 1
            // to 5.
            ZiskFirmyItem.Castka = CelkoveMzdoveNaklady;
            this.ziskFirmyList.Add(ZiskFirmyItem);

            ZiskFirmyItem = new ZiskFirmyRecord();
            ZiskFirmyItem.ParentID = ZiskFirmySoucet.ID;
            ZiskFirmyItem.Poradi = 2;
            ZiskFirmyItem.Nazev = NazevNakladuOperativni;
            ZiskFirmyItem.Castka = CelkoveOperativniNaklady;
            this.ziskFirmyList.Add(ZiskFirmyItem);

            ZiskFirmyItem = new ZiskFirmyRecord();
            ZiskFirmyItem.ParentID = ZiskFirmySoucet.ID;
            ZiskFirmyItem.Poradi = 3;
            ZiskFirmyItem.Nazev = NazevNakladuOpravyUdrzba;
            ZiskFirmyItem.Castka = CelkoveNakladyOpravyUdrzba;
            this.ziskFirmyList.Add(ZiskFirmyItem);

            ZiskFirmyItem = new ZiskFirmyRecord();
            ZiskFirmyItem.ParentID = ZiskFirmySoucet.ID;
            ZiskFirmyItem.Poradi = 4;
            ZiskFirmyItem.Nazev = NazevVynosuZaSluzby;
            ZiskFirmyItem.Castka = CelkoveVynosyZaSluzby;
            this.ziskFirmyList.Add(ZiskFirmyItem);

            ZiskFirmyItem = new ZiskFirmyRecord();
            ZiskFirmyItem.ParentID = ZiskFirmySoucet.ID;
            ZiskFirmyItem.Poradi = 5;
            ZiskFirmyItem.Nazev = NazevVynosuMobil;
            ZiskFirmyItem.Castka = CelkoveVynosyMobil;
            this.ziskFirmyList.Add(ZiskFirmyItem);


            //Celkový graf
            ZiskFirmyPrehled = new ZiskFirmyPrehledRecord();
            ZiskFirmyPrehled.ID = 3;
            ZiskFirmyPrehled.Poradi = 2;
            ZiskFirmyPrehled.Nazev = "Zisk firmy dle měsíců";
            ZiskFirmyPrehled.ZobrazitNazev = true;
            ZiskFirmyPrehled.PridatObdobiDoNazvu = false;
            ZiskFirmyPrehled.DatumOd = new DateTime(CurrentDate.Year, 1, 1);
            ZiskFirmyPrehled.DatumDo = new DateTime(CurrentDate.Year, 12, 31);
            // The graph section uses the monthly maximum as its MaxValue and the ';'-joined month
            // string as its data. Poradi 2 places it between the totals and the monthly rows.
            ZiskFirmyPrehled.NejvyssiAbsolutniZisk = CelkovyZiskRange;
            ZiskFirmyPrehled.TypSestavyID = 2;
            ZiskFirmyPrehled.VerticalGraphData = MonthValuesForGraph;
            this.ziskFirmyPrehledList.Add(ZiskFirmyPrehled);
        }


        /// <summary>
        /// Vrati text pro graf pro DEMO data
        /// </summary>
        /// <param name="CisloMesice"></param>
        /// <returns></returns>
        private string GetMonthValueForVerticalGraphDEMO(int CisloMesice, decimal Zisk, int PocetMesicu)
        {
            string Result = string.Empty;
            string TextHodnoty = string.Empty;

            // Labels shorten as the bar count grows. Up to 5 months, Utils.GetNazevMesice gives
            // the label; 6 to 8 use the three-letter forms below; 9 or more use the month number.
            // Because CisloMesice never exceeds PocetMesicu, the switch always has a case for it.
            if (PocetMesicu <= 5)
            {
                TextHodnoty = Utils.GetNazevMesice(CisloMesice);
            }
            else if (PocetMesicu <= 8)
            {
                switch (CisloMesice)
                {
                    case 1:
                        TextHodnoty = $"led";
                        break;
                    case 2:
                        TextHodnoty = $"úno";
                        break;
                    case 3:
                        TextHodnoty = $"bře";
                        break;
                    case 4:
                        TextHodnoty = $"dub";
                        break;
                    case 5:
                        TextHodnoty = $"kvě";
                        break;
                    case 6:
                        TextHodnoty = $"čvn";
                        break;
                    case 7:
                        TextHodnoty = $"čvc";
                        break;
                    case 8:
                        TextHodnoty = $"srp";
                        break;
                }
            }
            else
            {
                TextHodnoty = CisloMesice.ToString();
            }

            // Zisk is written with the invariant culture, so the decimal separator stays '.'
            // whatever the UI culture. Month 10 with Zisk 95000 in a 10-month run gives
            // "10|95000".
            Result = string.Format("{0}|{1}", TextHodnoty, Convert.ToString(Zisk, CultureInfo.InvariantCulture));

            return Result;
        }
    }
}
