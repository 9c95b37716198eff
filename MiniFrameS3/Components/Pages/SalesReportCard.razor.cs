/*
 * Shows a sales summary report page. On initialization it checks the module, the selected agenda
 * and the sales report permission, then fills its record lists either from a downloaded report
 * (JSON lists inside a settings text) or from generated demo data, and only then sets pageIsReady
 * so BuildRenderTree draws the content. BuildRenderTree turns the year-over-year month list into
 * four quarterly bar graphs, and turns each sum record into a heading, its child rows with
 * proportional grid bars, and a total row. Every amount shown is read from either the with-VAT or
 * the without-VAT field, chosen by one shared flag.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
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

namespace MiniFrameS3.Components.Pages
{
    /// <summary>
    /// Query values reportid and itemscount bind to ReportID and ItemsCount, which ParseData passes
    /// on to the report download and to the local report deletion.
    /// </summary>
    [Route("/salesreportcard")]
    public class SalesReportCard : BaseAppPage
    {
        [Parameter]
        [SupplyParameterFromQuery(Name = "reportid")]
        public string ReportID { get; set; } = string.Empty;

        [Parameter]
        [SupplyParameterFromQuery(Name = "itemscount")]
        public int ItemsCount { get; set; }

        [Inject] NavigationManager? navManager { get; set; }
        [Inject] IJSRuntime? JsRuntime { get; set; }

        /// <summary>
        /// Detail rows; each belongs to the sum record whose ID equals its ParentID, and rows whose
        /// ParentID matches no sum record are never rendered.
        /// </summary>
        private List<TrzbaRecord> trzbaList = new List<TrzbaRecord>();
        /// <summary>
        /// Sum records; each becomes one section, shown in ascending Poradi order, carrying the
        /// section total and the largest single row amount used to scale the row bars.
        /// </summary>
        private List<TrzbaSoucetRecord> trzbaSoucetList = new List<TrzbaSoucetRecord>();
        /// <summary>
        /// Month entries for the quarterly graphs, grouped by Ctvrtleti (1 to 4) and ordered by
        /// Poradi inside a quarter; when empty, no graphs are drawn at all.
        /// </summary>
        private List<TrzbaMezirocniMesiceRecord> trzbaMezirocniMesiceList = new List<TrzbaMezirocniMesiceRecord>();
        private string reportCaption = string.Empty;
        private string trzbaInfoText = string.Empty;
        private bool useCenyVcetneDPH = false; //atribut se používá v renderTree

        /// <summary>
        /// Colors are matched to graph entries by their position within a quarter; the demo data
        /// puts six entries in each quarter (three months times two years), which uses up exactly
        /// these six colors.
        /// </summary>
        private static readonly string[] graphColorList = { "#047BAE", "#069CDB", "#AD5405", "#F8821A", "#A043A3", "#C26EC4" };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Rendered outside the pageIsReady guard, so the main-button callback works while data is
            // still loading or after a failed start.
            builder.OpenComponent<BaseAppRoutines>(0);
            // Sequence numbers in this method are fixed literals, as Blazor requires, so that
            // diffing can match the same source position across renders, including inside loops;
            // they must not be computed at run time.
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            if (pageIsReady)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "working-container");
                builder.AddMarkupContent(5, "<p></p>\r\n\r\n        ");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "style", "color: white; font-size: 2.5em;");
                builder.AddContent(8, reportCaption);
                builder.CloseElement();

                // The DEMO warning is shown whenever the demo flag is set, because in that mode
                // ParseData ignores the downloaded report and generates data.
                if (MiniFrameS3.Components.Shared.BaseApplication.DEMOVersion)
                {
                    builder.AddMarkupContent(9, "<p style=\"color: darkorange;\"><b>Upozornění: v DEMO verzi obsahuje tato sestava náhodně vygenerovaná data, bez ohledu na vstupní filtr.</b></p>");
                }

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "module-info-panel");
                builder.AddMarkupContent(12, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n            ");
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "module-info-panel-text");
                builder.AddContent(15, trzbaInfoText);
                builder.AddContent(16, " ");
                builder.OpenElement(17, "b");
                builder.AddContent(18, string.Format("Částky jsou {0}", useCenyVcetneDPH ? "včetně DPH" : "bez DPH"));
                builder.AddContent(19, ".");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(20, "\r\n        <p></p>");

                if (trzbaMezirocniMesiceList.Count > 0)
                {
                    // One maximum is taken across all four quarters rather than per quarter, so
                    // bar heights stay comparable between the four graphs.
                    decimal maxValue = useCenyVcetneDPH
                        ? trzbaMezirocniMesiceList.Max(o => o.CastkaSDPH_DM)
                        : trzbaMezirocniMesiceList.Max(o => o.CastkaBDPH_DM);

                    // All four quarters are always drawn once the list has any entry; a quarter
                    // without entries still gets its caption and a graph with empty value and
                    // color strings.
                    for (int ctvrtleti = 1; ctvrtleti <= 4; ctvrtleti++)
                    {
                        string caption = string.Format("Meziroční srovnání za {0}. čtvrtletí", ctvrtleti);
                        builder.OpenComponent<ModuleCaption>(21);
                        builder.AddComponentParameter(22, "CaptionText", caption);
                        builder.AddComponentParameter(23, "BackgroundColorName", "inherit");
                        builder.AddComponentParameter(24, "ExplicitStyleHeader1", "background-color: inherit;font-size: 1.4em;");
                        builder.CloseComponent();
                        builder.AddMarkupContent(25, "<p></p>");

                        // colorIndex is 1-based and is reset for each quarter, so the first entry
                        // of every quarter gets the first color.
                        int colorIndex = 1;
                        string graphValues = string.Empty;
                        string graphColors = string.Empty;
                        foreach (TrzbaMezirocniMesiceRecord mesic in trzbaMezirocniMesiceList.Where(o => o.Ctvrtleti == ctvrtleti).OrderBy(o => o.Poradi))
                        {
                            // Past the sixth entry the color is an empty string, which still adds
                            // an empty slot to graphColors so colors stay aligned with values by
                            // position.
                            string color = colorIndex <= graphColorList.Length ? graphColorList[colorIndex - 1] : string.Empty;
                            decimal amount = useCenyVcetneDPH ? mesic.CastkaSDPH_DM : mesic.CastkaBDPH_DM;
                            if (!string.IsNullOrEmpty(graphValues))
                                graphValues += ";";
                            // Entries are built as name|amount and joined with semicolons, for
                            // example Nazev1|12345;Nazev2|15000. InvariantCulture keeps a dot as
                            // the decimal separator whatever the UI culture is, so the graph
                            // component can parse the numbers.
                            graphValues = graphValues + mesic.Nazev + "|" + Convert.ToString(amount, CultureInfo.InvariantCulture);
                            if (!string.IsNullOrEmpty(graphColors))
                                graphColors += ";";
                            graphColors += color;
                            colorIndex++;
                        }

                        builder.OpenComponent<VerticalGraph2>(26);
                        builder.AddComponentParameter(27, "ValuesForGraph", graphValues);
                        builder.AddComponentParameter(28, "ColorsForGraph", graphColors);
                        builder.AddComponentParameter(29, "MaxValue", maxValue);
                        builder.AddComponentParameter(30, "NumberFormat", "N0");
                        builder.AddComponentParameter(31, "AppendixForValue", MiniFrameS3.Components.Shared.BaseApplication.LoginInfo.SymbolDomaciMeny);
                        builder.AddComponentParameter(32, "ComponentHeight", "150px");
                        builder.CloseComponent();
                        builder.AddMarkupContent(33, "<p style=\"height: 40px\"></p>");
                    }
                }

                // Each sum record yields a caption, an optional opening note, its child rows, an
                // optional closing note and a total row, in that order.
                foreach (TrzbaSoucetRecord trzbaSoucet in trzbaSoucetList.OrderBy(o => o.Poradi))
                {
                    // The total is taken from the sum record itself, not recomputed from the rows
                    // it has, so it shows whatever the report or demo generator stored.
                    decimal total = useCenyVcetneDPH ? trzbaSoucet.CelkemSDPH_DM : trzbaSoucet.CelkemBDPH_DM;

                    builder.OpenComponent<ModuleCaption>(34);
                    builder.AddComponentParameter(35, "CaptionText", GetNazevObdobi(trzbaSoucet));
                    builder.AddComponentParameter(36, "BackgroundColorName", "inherit");
                    builder.AddComponentParameter(37, "ExplicitStyleHeader1", "background-color: inherit;font-size: 1.4em;");
                    builder.CloseComponent();

                    if (!string.IsNullOrEmpty(trzbaSoucet.PoznamkaNaZacatku))
                    {
                        builder.OpenElement(38, "div");
                        builder.AddAttribute(39, "class", "module-info-panel");
                        builder.AddMarkupContent(40, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n                    ");
                        builder.OpenElement(41, "div");
                        builder.AddAttribute(42, "class", "module-info-panel-text");
                        builder.AddContent(43, trzbaSoucet.PoznamkaNaZacatku);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(44, "\r\n                <p></p>");
                    }

                    builder.OpenElement(45, "div");
                    // Child rows are chosen by ParentID, so a row appears only under the section
                    // whose ID matches, in Poradi order.
                    foreach (TrzbaRecord trzba in trzbaList.Where(o => o.ParentID == trzbaSoucet.ID).OrderBy(o => o.Poradi))
                    {
                        // The scale maximum is the sum record's highest row amount for the chosen
                        // VAT mode; it is the same for every row of this section and is read again
                        // on each pass.
                        decimal maxAmount = useCenyVcetneDPH ? trzbaSoucet.NejvyssiCastkaSDPH_DM : trzbaSoucet.NejvyssiCastkaBDPH_DM;
                        decimal amount = useCenyVcetneDPH ? trzba.CastkaSDPH_DM : trzba.CastkaBDPH_DM;
                        // Row amounts and totals use N2 with the current culture, unlike the graph
                        // values, which are formatted invariantly for parsing.
                        string amountText = amount.ToString("N2");

                        builder.OpenElement(46, "div");
                        builder.AddAttribute(47, "class", "objgrid1-row");
                        builder.OpenElement(48, "div");
                        builder.AddAttribute(49, "class", "objgrid1-row-element1");
                        builder.AddAttribute(50, "style", "background-color: inherit; color: white;");
                        builder.OpenElement(51, "b");
                        builder.AddContent(52, trzba.Nazev);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(53, "\r\n                        ");
                        builder.OpenElement(54, "div");
                        builder.AddAttribute(55, "class", "objgrid1-row-element2");
                        builder.AddAttribute(56, "style", "background-color: inherit; color: white;");
                        builder.OpenElement(57, "b");
                        builder.AddContent(58, amountText);
                        builder.AddContent(59, " ");
                        builder.AddContent(60, MiniFrameS3.Components.Shared.BaseApplication.LoginInfo.SymbolDomaciMeny);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(61, "\r\n                        ");
                        builder.OpenElement(62, "div");
                        builder.AddAttribute(63, "class", "objgrid1-row-element3");
                        builder.OpenComponent<GridGraph>(64);
                        // The bar length comes from the row amount relative to the section's
                        // highest amount, so the largest row is the reference the other bars are
                        // measured against.
                        builder.AddComponentParameter(65, "ValuePercent", GetPercentageValueForGridGraph(amount, maxAmount));
                        builder.AddComponentParameter(66, "BackgroundColorName", "mediumseagreen");
                        builder.CloseComponent();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(67, "<div style=\"border-width: 1px; border-style: none none solid none;margin: 16px 0px 16px 0px;\"></div>");
                    }

                    if (!string.IsNullOrEmpty(trzbaSoucet.PoznamkaNaKonci))
                    {
                        builder.OpenElement(68, "div");
                        builder.AddAttribute(69, "class", "module-info-panel");
                        builder.AddMarkupContent(70, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n                        ");
                        builder.OpenElement(71, "div");
                        builder.AddAttribute(72, "class", "module-info-panel-text");
                        builder.AddContent(73, trzbaSoucet.PoznamkaNaKonci);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(74, "\r\n                    <p></p>");
                    }

                    builder.OpenElement(75, "div");
                    builder.AddAttribute(76, "class", "objgrid1-sum-row");
                    builder.AddMarkupContent(77, "<div class=\"objgrid1-sum-row-element1\" style=\"background-color: inherit;\"><b>Celkem</b></div>\r\n                    ");
                    builder.OpenElement(78, "div");
                    builder.AddAttribute(79, "class", "objgrid1-sum-row-element2");
                    builder.AddAttribute(80, "style", "background-color: inherit;");
                    builder.OpenElement(81, "b");
                    builder.AddContent(82, total.ToString("N2"));
                    builder.AddContent(83, " ");
                    builder.AddContent(84, MiniFrameS3.Components.Shared.BaseApplication.LoginInfo.SymbolDomaciMeny);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(85, "\r\n            <p></p>");
                }

                builder.AddMarkupContent(86, "<p style=\"height: 200px\"></p>");
                builder.CloseElement();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // pageIsReady stays false until the data is loaded, so until then only BaseAppRoutines
            // renders and the report body is skipped.
            pageIsReady = false;
            await base.OnInitializedAsync();

            // When SetModule fails the method returns without redirecting, leaving the page in its
            // not-ready state.
            if (!SetModule(AppModuleTypeEnum.SalesReportCard))
                return;

            // Without a selected agenda, or without the sales report permission, the user is sent
            // back to the main panel before any download starts.
            if (!CheckSelectedAgenda())
            {
                navManager.NavigateTo("/mainpanel", forceLoad: false);
                return;
            }
            if (!MiniFrameS3.Components.Shared.BaseApplication.LoginInfo.AR_SalesReport)
            {
                navManager.NavigateTo("/mainpanel", forceLoad: false);
                return;
            }

            //načtení dat:
            var parseDataResult = await ParseData();
            // A failed load also returns to the main panel; ParseData has already shown the error
            // message by then.
            if (!parseDataResult)
            {
                navManager.NavigateTo("/mainpanel", forceLoad: false);
                return;
            }

            pageIsReady = true;
            await JsRuntime.InvokeVoidAsync("OnScrollEvent"); //nutná volat znovu po vykreslení celé stránky
        }

        /// <summary>
        /// Fills the fields that BuildRenderTree reads and reports whether the page can be shown.
        /// In demo mode it always succeeds; otherwise it fails only when the downloaded report text
        /// is empty.
        /// </summary>
        private async Task<bool> ParseData()
        {
            bool result = false;
            if (MiniFrameS3.Components.Shared.BaseApplication.DEMOVersion)
            {
                // In demo mode the local report entry is still deleted, although no download is
                // made and its content is not used.
                await DeleteOverviewReportFromLocalDB(ReportID);
                LoadDEMOData();
            }
            else
            {
                string reportData = await DownloadDataReport(ReportID, ItemsCount);
                // On an empty download the local report entry is kept, because deletion happens
                // only after a non-empty download.
                if (string.IsNullOrEmpty(reportData))
                {
                    ShowErrorMessage("Při stahování reportu došlo k chybě");
                    return result;
                }
                await DeleteOverviewReportFromLocalDB(ReportID);

                // The report text is read as a settings text; the three lists are JSON strings
                // stored under the main section, and the caption, info text and VAT flag sit
                // beside them.
                SimpleSettings settings = new SimpleSettings(reportData, false);
                // A null result from deserialization is replaced with an empty list, so the render
                // code can call Count, Where and Max without null checks.
                trzbaList = JsonConvert.DeserializeObject<List<TrzbaRecord>>(settings.ReadString("main", "TrzbaList", string.Empty)) ?? new List<TrzbaRecord>();
                trzbaSoucetList = JsonConvert.DeserializeObject<List<TrzbaSoucetRecord>>(settings.ReadString("main", "TrzbaSoucetList", string.Empty)) ?? new List<TrzbaSoucetRecord>();
                trzbaMezirocniMesiceList = JsonConvert.DeserializeObject<List<TrzbaMezirocniMesiceRecord>>(settings.ReadString("main", "TrzbaMezirocniMesiceList", string.Empty)) ?? new List<TrzbaMezirocniMesiceRecord>();
                reportCaption = settings.ReadString("main", "ReportCaption", string.Empty);
                trzbaInfoText = settings.ReadString("main", "TrzbaInfoText", string.Empty);
                // A missing UseCenyVcetneDPH value falls back to false, so the amounts then come
                // from the without-VAT fields.
                useCenyVcetneDPH = settings.ReadBool("main", "UseCenyVcetneDPH", false);
            }
            result = true;
            return result;
        }

        /// <summary>
        /// Builds a section caption from the sum record name. A range covering a full calendar
        /// year, from 1 January to 31 December of the same year, becomes name za rok plus the year;
        /// any other range gets the text produced by Utils.GetNazevObdobi for the two dates.
        /// </summary>
        private string GetNazevObdobi(TrzbaSoucetRecord CurrentTrzbaSoucet)
        {
            string nazev = CurrentTrzbaSoucet.Nazev;
            // Without PridatObdobiDoNazvu the plain name is returned, and the dates are not looked
            // at.
            if (!CurrentTrzbaSoucet.PridatObdobiDoNazvu)
                return nazev;

            if (CurrentTrzbaSoucet.DatumOd.Day == 1 && CurrentTrzbaSoucet.DatumOd.Month == 1 &&
                CurrentTrzbaSoucet.DatumDo.Day == 31 && CurrentTrzbaSoucet.DatumDo.Month == 12 &&
                CurrentTrzbaSoucet.DatumOd.Year == CurrentTrzbaSoucet.DatumDo.Year)
            {
                nazev = string.Format("{0} za rok {1}", nazev, CurrentTrzbaSoucet.DatumOd.Year);
            }
            else
            {
                nazev = string.Format("{0} {1}", nazev, Utils.GetNazevObdobi(CurrentTrzbaSoucet.DatumOd, CurrentTrzbaSoucet.DatumDo));
            }
            return nazev;
        }

        /// <summary>
        /// Generates the four demo sections: this week, last week, this year and last year. The
        /// order matters, because the two week calls first record their daily amounts in daysDict,
        /// and the two year calls then reuse those days instead of drawing random values, so month
        /// totals contain the week amounts. Detail and sum rows are appended to the lists as they
        /// stand, while the month comparison list is replaced with a new one.
        /// </summary>
        private void LoadDEMOData()
        {
            reportCaption = "Souhrn prodejů";
            trzbaInfoText = "Souhrn prodejů zobrazuje součty vystavených faktur a prodejek za konkrétní období.";
            useCenyVcetneDPH = false;
            trzbaMezirocniMesiceList = new List<TrzbaMezirocniMesiceRecord>();

            // Keyed by date; each value holds that day's without-VAT and with-VAT amounts as two
            // invariant-culture numbers separated by a semicolon.
            Dictionary<DateTime, string> daysDict = new Dictionary<DateTime, string>();

            TrzbaSoucetRecord trzbaSoucet = new TrzbaSoucetRecord();
            trzbaSoucet.ID = 1;
            trzbaSoucet.Poradi = 1;
            // The sum record's ID must be set before the generator runs, because the generated
            // rows copy it into their ParentID.
            foreach (TrzbaRecord trzba in GetDEMOTrzbaRecordTyden(true, trzbaSoucet, DateTime.Now.Date, ref daysDict))
                trzbaList.Add(trzba);
            trzbaSoucetList.Add(trzbaSoucet);

            trzbaSoucet = new TrzbaSoucetRecord();
            trzbaSoucet.ID = 2;
            trzbaSoucet.Poradi = 2;
            foreach (TrzbaRecord trzba in GetDEMOTrzbaRecordTyden(false, trzbaSoucet, DateTime.Now.Date, ref daysDict))
                trzbaList.Add(trzba);
            trzbaSoucetList.Add(trzbaSoucet);

            trzbaSoucet = new TrzbaSoucetRecord();
            trzbaSoucet.ID = 3;
            trzbaSoucet.Poradi = 3;
            foreach (TrzbaRecord trzba in GetDEMOTrzbaRecordRok(true, trzbaSoucet, DateTime.Now.Date, ref daysDict, ref trzbaMezirocniMesiceList))
                trzbaList.Add(trzba);
            trzbaSoucetList.Add(trzbaSoucet);

            trzbaSoucet = new TrzbaSoucetRecord();
            trzbaSoucet.ID = 4;
            trzbaSoucet.Poradi = 4;
            foreach (TrzbaRecord trzba in GetDEMOTrzbaRecordRok(false, trzbaSoucet, DateTime.Now.Date, ref daysDict, ref trzbaMezirocniMesiceList))
                trzbaList.Add(trzba);
            trzbaSoucetList.Add(trzbaSoucet);
        }

        /// <summary>
        /// Produces Monday to Friday rows for the current week or the previous one from fixed
        /// amount tables, keeping running totals and maxima on the sum record, and records each day
        /// in CurrentDaysDict for the year generator.
        /// </summary>
        private List<TrzbaRecord> GetDEMOTrzbaRecordTyden(bool TentoTyden, TrzbaSoucetRecord CurrentTrzbaSoucet, DateTime SyncDate, ref Dictionary<DateTime, string> CurrentDaysDict)
        {
            // Each table holds five entries, one per weekday from Monday to Friday, indexed by den
            // - 1.
            decimal[] thisWeekBDPH = { 25345m, 16345m, 39255m, 20000m, 5324m };
            decimal[] thisWeekSDPH = { 30667m, 19777m, 47499m, 24200m, 6442m };
            decimal[] lastWeekBDPH = { 21533m, 18479m, 37622m, 23447m, 9884m };
            decimal[] lastWeekSDPH = { 26055m, 22360m, 45523m, 28371m, 11960m };

            List<TrzbaRecord> result = new List<TrzbaRecord>();
            CurrentTrzbaSoucet.Nazev = "Prodeje";
            CurrentTrzbaSoucet.PridatObdobiDoNazvu = true;
            if (TentoTyden)
            {
                CurrentTrzbaSoucet.DatumOd = GetFirstDayOfWeekDate();
                CurrentTrzbaSoucet.DatumDo = GetLastDayOfWeekDate();
            }
            else
            {
                CurrentTrzbaSoucet.DatumOd = GetFirstDayOfWeekDate().AddDays(-7);
                CurrentTrzbaSoucet.DatumDo = GetLastDayOfWeekDate().AddDays(-7);
            }
            CurrentTrzbaSoucet.CelkemBDPH_DM = 0m;
            CurrentTrzbaSoucet.CelkemSDPH_DM = 0m;
            CurrentTrzbaSoucet.NejvyssiCastkaBDPH_DM = 0m;
            CurrentTrzbaSoucet.NejvyssiCastkaSDPH_DM = 0m;

            // Finds the Monday of the week: Sunday is counted as day 7 instead of 0, so the week
            // runs from Monday to Sunday. For example a Wednesday (3) goes back 2 days and a
            // Sunday goes back 6.
            DateTime monday = TentoTyden ? DateTime.Now.Date : DateTime.Now.Date.AddDays(-7);
            int dayOfWeek = monday.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)monday.DayOfWeek;
            monday = monday.AddDays(-(dayOfWeek - 1));

            for (int den = 1; den <= 5; den++)
            {
                DateTime datum = monday.AddDays(den - 1);
                TrzbaRecord trzba = new TrzbaRecord();
                trzba.ParentID = CurrentTrzbaSoucet.ID;
                trzba.Poradi = den;
                trzba.Nazev = string.Format("{0} {1}", GetNazevDne(den), datum.ToString("d.M.yyyy"));
                trzba.CastkaBDPH_DM = TentoTyden ? thisWeekBDPH[den - 1] : lastWeekBDPH[den - 1];
                trzba.CastkaSDPH_DM = TentoTyden ? thisWeekSDPH[den - 1] : lastWeekSDPH[den - 1];

                // Days after the sync date are shown with zero amounts, so the current week is
                // filled only up to that date; they still count toward totals (as zero) and are
                // still stored in the dictionary.
                if (datum > SyncDate.Date)
                {
                    trzba.CastkaBDPH_DM = 0m;
                    trzba.CastkaSDPH_DM = 0m;
                }

                CurrentTrzbaSoucet.CelkemBDPH_DM += trzba.CastkaBDPH_DM;
                CurrentTrzbaSoucet.CelkemSDPH_DM += trzba.CastkaSDPH_DM;
                // The maxima start at zero, so a week that is all zero leaves them at zero.
                if (trzba.CastkaBDPH_DM > CurrentTrzbaSoucet.NejvyssiCastkaBDPH_DM)
                    CurrentTrzbaSoucet.NejvyssiCastkaBDPH_DM = trzba.CastkaBDPH_DM;
                if (trzba.CastkaSDPH_DM > CurrentTrzbaSoucet.NejvyssiCastkaSDPH_DM)
                    CurrentTrzbaSoucet.NejvyssiCastkaSDPH_DM = trzba.CastkaSDPH_DM;

                result.Add(trzba);

                // Only the first amounts stored for a date are kept; a date already present is not
                // overwritten.
                if (!CurrentDaysDict.ContainsKey(datum))
                {
                    CurrentDaysDict.Add(datum, string.Format("{0};{1}",
                        Convert.ToString(trzba.CastkaBDPH_DM, CultureInfo.InvariantCulture),
                        Convert.ToString(trzba.CastkaSDPH_DM, CultureInfo.InvariantCulture)));
                }
            }
            return result;
        }

        /// <summary>
        /// Produces twelve month rows for the current or the previous calendar year, adding up each
        /// day in the month, and also appends one year-over-year entry per month to the shared
        /// comparison list.
        /// </summary>
        private List<TrzbaRecord> GetDEMOTrzbaRecordRok(bool TentoRok, TrzbaSoucetRecord CurrentTrzbaSoucet, DateTime SyncDate, ref Dictionary<DateTime, string> CurrentDaysDict, ref List<TrzbaMezirocniMesiceRecord> TrzbaMezirocniMesiceList)
        {
            List<TrzbaRecord> result = new List<TrzbaRecord>();
            CurrentTrzbaSoucet.Nazev = "Prodeje";
            CurrentTrzbaSoucet.PridatObdobiDoNazvu = true;
            if (TentoRok)
            {
                CurrentTrzbaSoucet.DatumOd = new DateTime(DateTime.Now.Year, 1, 1);
                CurrentTrzbaSoucet.DatumDo = new DateTime(DateTime.Now.Year, 12, 31);
            }
            else
            {
                CurrentTrzbaSoucet.DatumOd = new DateTime(DateTime.Now.Year - 1, 1, 1);
                CurrentTrzbaSoucet.DatumDo = new DateTime(DateTime.Now.Year - 1, 12, 31);
            }
            CurrentTrzbaSoucet.CelkemBDPH_DM = 0m;
            CurrentTrzbaSoucet.CelkemSDPH_DM = 0m;
            CurrentTrzbaSoucet.NejvyssiCastkaBDPH_DM = 0m;
            CurrentTrzbaSoucet.NejvyssiCastkaSDPH_DM = 0m;

            for (int mesic = 1; mesic <= 12; mesic++)
            {
                TrzbaRecord trzba = new TrzbaRecord();
                trzba.ParentID = CurrentTrzbaSoucet.ID;
                trzba.Poradi = mesic;
                // The month name gets the year of DatumOd, which is the year the section covers.
                trzba.Nazev = string.Format("{0} {1}", GetNazevMesice(mesic), CurrentTrzbaSoucet.DatumOd.Year);
                trzba.CastkaBDPH_DM = 0m;
                trzba.CastkaSDPH_DM = 0m;

                // The do-while starts on day 1 and stops once adding a day moves into the next
                // month, so it visits every day of the month, including 29 February in leap years.
                DateTime datum = new DateTime(CurrentTrzbaSoucet.DatumOd.Year, mesic, 1);
                do
                {
                    // A day after the sync date adds nothing to its month.
                    if (datum > SyncDate.Date)
                    {
                    }
                    else if (CurrentDaysDict.ContainsKey(datum))
                    {
                        string[] values = CurrentDaysDict[datum].Split(';');
                        trzba.CastkaBDPH_DM += Convert.ToDecimal(values[0], CultureInfo.InvariantCulture);
                        trzba.CastkaSDPH_DM += Convert.ToDecimal(values[1], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Other days draw a whole amount from 7000 to 40999, since the upper bound
                        // of Random.Next is exclusive.
                        decimal castka = new Random().Next(7000, 41000);
                        trzba.CastkaBDPH_DM += castka;
                        // The with-VAT amount is the base times 1.21, truncated toward zero by the
                        // int cast; for example 12345 gives 14937.45, which is stored as 14937.
                        trzba.CastkaSDPH_DM += (int)(castka * 1.21m);
                    }
                    datum = datum.AddDays(1);
                } while (datum.Month == mesic);

                CurrentTrzbaSoucet.CelkemBDPH_DM += trzba.CastkaBDPH_DM;
                CurrentTrzbaSoucet.CelkemSDPH_DM += trzba.CastkaSDPH_DM;
                if (trzba.CastkaBDPH_DM > CurrentTrzbaSoucet.NejvyssiCastkaBDPH_DM)
                    CurrentTrzbaSoucet.NejvyssiCastkaBDPH_DM = trzba.CastkaBDPH_DM;
                if (trzba.CastkaSDPH_DM > CurrentTrzbaSoucet.NejvyssiCastkaSDPH_DM)
                    CurrentTrzbaSoucet.NejvyssiCastkaSDPH_DM = trzba.CastkaSDPH_DM;

                result.Add(trzba);

                TrzbaMezirocniMesiceRecord mezirocniMesic = new TrzbaMezirocniMesiceRecord();
                // Integer division maps months to quarters: months 1 to 3 give 1, 4 to 6 give 2,
                // and so on; for example month 5 gives 7 / 3 = 2.
                mezirocniMesic.Ctvrtleti = (mesic + 2) / 3;
                // Poradi interleaves the two years: the previous year's month m gets 2m - 1 and
                // the current year's gets 2m, so inside each quarter the previous year's month is
                // drawn just before the same month of the current year. For example month 4 gives
                // 7 and 8.
                mezirocniMesic.Poradi = TentoRok ? mesic * 2 : mesic * 2 - 1;
                mezirocniMesic.Nazev = string.Format("{0}/{1}", mesic, CurrentTrzbaSoucet.DatumOd.Year);
                mezirocniMesic.CastkaBDPH_DM = trzba.CastkaBDPH_DM;
                mezirocniMesic.CastkaSDPH_DM = trzba.CastkaSDPH_DM;
                TrzbaMezirocniMesiceList.Add(mezirocniMesic);
            }
            return result;
        }

        /// <summary>
        /// Only button number 2 is handled, by returning to the main panel; any other button number
        /// does nothing.
        /// </summary>
        private async Task MainButtonClick(int ButtonNumber)
        {
            if (ButtonNumber == 2)
            {
                navManager.NavigateTo("/mainpanel", forceLoad: false);
            }
        }
    }
}
