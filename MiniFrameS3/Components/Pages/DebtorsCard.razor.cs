/*
 * Shows a report of grouped records (dluznikSoucetList) and their child rows (dluznikList), as a
 * hand-written Blazor render tree. OnInitializedAsync runs the module, agenda and permission
 * checks, then ParseData fills both lists and dluznikInfoText, from the downloaded report or from
 * built-in demo data. Only after that does it set pageIsReady, and until then BuildRenderTree
 * emits nothing but the BaseAppRoutines host. Each group is drawn with its caption, optional
 * notes, its rows (matched by ParentID and ordered by Poradi) and a total row. A group with
 * TypSestavyID 1 collapses to one total and a button until ShowSouhrnDleIntervaluPodrobnostiClick
 * expands it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MiniFrameS3.Components.Shared;
using static MiniFrameS3.Components.Shared.Common;

namespace MiniFrameS3.Components.Pages
{
    /// <summary>
    /// The query string keys reportid and itemscount are bound to ReportID and ItemsCount before
    /// OnInitializedAsync reads them.
    /// </summary>
    [Route("/debtorscard")]
    public class DebtorsCard : BaseAppPage
    {
        /// <summary>
        /// Passed both to DownloadDataReport and to DeleteOverviewReportFromLocalDB, so it names
        /// the same report for both calls; it stays empty when the query lacks the key.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "reportid")]
        public string ReportID { get; set; } = string.Empty;

        /// <summary>
        /// Only DownloadDataReport uses this; it stays 0 when the query lacks the key.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "itemscount")]
        public int ItemsCount { get; set; } = 0;

        [Inject] private NavigationManager navManager { get; set; }
        [Inject] private IJSRuntime JsRuntime { get; set; }

        /// <summary>
        /// Holds the rows of every group in one flat list; BuildRenderTree picks a group's rows by
        /// matching ParentID to the group's ID.
        /// </summary>
        private List<DluznikRecord> dluznikList = new List<DluznikRecord>();
        /// <summary>
        /// Group records; each one renders as a section, ordered by Poradi rather than by list
        /// position.
        /// </summary>
        private List<DluznikSoucetRecord> dluznikSoucetList = new List<DluznikSoucetRecord>();
        private string dluznikInfoText = string.Empty;
        /// <summary>
        /// Starts false, so a TypSestavyID 1 group first shows only its total; this class only ever
        /// sets it to true, so once expanded it stays expanded for this page instance.
        /// </summary>
        private bool showSouhrnDleIntervaluPodrobnosti;

        /// <summary>
        /// Sequence numbers are fixed per source location and repeat on every loop pass, which is
        /// what Blazor's diffing expects, so a branch or loop body must keep its own numbers when
        /// edited.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The routines host is emitted before the readiness check, so it is present during
            // initialization and on pages that leave early.
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            // Main button presses from the host arrive as a button number in MainButtonClick.
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            // Until OnInitializedAsync has passed every check and loaded the data, pageIsReady stays
            // false, so only the BaseAppRoutines host renders. This also keeps a page that is
            // about to navigate away from reading the lists.
            if (!pageIsReady)
                return;

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");
            builder.AddMarkupContent(5, "<p></p>\r\n\r\n        ");
            builder.AddMarkupContent(6, "<div style=\"color: white; font-size: 2.5em;\">Dlužníci</div>");

            // In demo mode this warning is added above the data, because ParseData then ignores
            // ReportID and shows the generated records.
            if (BaseApplication.DEMOVersion)
                builder.AddMarkupContent(7, "<p style=\"color: darkorange;\"><b>Upozornění: v DEMO verzi obsahuje tato sestava náhodně vygenerovaná data, bez ohledu na vstupní filtr.</b></p>");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "module-info-panel");
            builder.AddMarkupContent(10, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n            ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "module-info-panel-text");
            // AddContent writes the info text as encoded text, not markup, so report text cannot
            // inject HTML here.
            builder.AddContent(13, dluznikInfoText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n        <p></p>");

            // OrderBy is stable, so groups with equal Poradi keep their order from the list.
            foreach (DluznikSoucetRecord dluznikSoucet in dluznikSoucetList.OrderBy(o => o.Poradi))
            {
                // TypSestavyID 1 switches the row layout: names in gold without a number, no
                // days-overdue row and no bar graph. Every other type gets numbered white names,
                // the days row and the graph.
                bool isIntervalSummary = dluznikSoucet.TypSestavyID == 1;
                // The total shown comes from the group record itself, not from summing its rows;
                // in the demo data both totals are 326929, which matches their rows' sums.
                decimal remainingTotal = dluznikSoucet.ZbyvaUhraditCelkem_DM;

                builder.AddMarkupContent(15, "<div></div>");

                // The collapsed form shows the total and the expand button, then continue skips
                // the caption, notes, rows and total row for this group.
                if (isIntervalSummary && !showSouhrnDleIntervaluPodrobnosti)
                {
                    builder.OpenComponent<ModuleCaption>(16);
                    builder.AddComponentParameter(17, "CaptionText", string.Format("Celkem po splatnosti: {0} {1}", remainingTotal.ToString("N2"), BaseApplication.LoginInfo.SymbolDomaciMeny));
                    builder.AddComponentParameter(18, "BackgroundColorName", "inherit");
                    builder.AddComponentParameter(19, "ExplicitStyleHeader1", "background-color: inherit;font-size: 1.4em;");
                    builder.CloseComponent();
                    builder.AddMarkupContent(20, "<p></p>\r\n                ");
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "objgrid1-row");
                    builder.OpenElement(23, "button");
                    // An EventCallback created with this as receiver re-renders the component
                    // after the handler, and the handler also calls StateHasChanged.
                    builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowSouhrnDleIntervaluPodrobnostiClick()));
                    builder.AddMarkupContent(25, "Zobrazit rozpis podle intervalů po splatnosti");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(26, "\r\n                <p></p>");
                    continue;
                }

                builder.OpenComponent<ModuleCaption>(27);
                builder.AddComponentParameter(28, "CaptionText", $"{dluznikSoucet.Nazev}");
                builder.AddComponentParameter(29, "BackgroundColorName", "inherit");
                builder.AddComponentParameter(30, "ExplicitStyleHeader1", "background-color: inherit;font-size: 1.4em;");
                builder.CloseComponent();

                // Notes before and after the rows are optional; an empty or null note adds
                // nothing.
                if (!string.IsNullOrEmpty(dluznikSoucet.PoznamkaNaZacatku))
                {
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", "module-info-panel");
                    builder.AddMarkupContent(33, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n                    ");
                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", "module-info-panel-text");
                    builder.AddContent(36, dluznikSoucet.PoznamkaNaZacatku);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(37, "\r\n                <p></p>");
                }

                builder.OpenElement(38, "div");

                // A row whose ParentID matches no group ID is never rendered, and a group with no
                // rows still shows its caption and total row.
                foreach (DluznikRecord dluznik in dluznikList.Where(o => o.ParentID == dluznikSoucet.ID).OrderBy(o => o.Poradi))
                {
                    // The group's highest amount is the graph scale. In the demo's second group
                    // this is 110554, so row 1 is passed (110554, 110554) and row 2 (90554,
                    // 110554).
                    decimal maxAmount = dluznikSoucet.NejvyssiCastkaZbyvaUhraditCelkem_DM;
                    decimal amount = dluznik.ZbyvaUhraditCelkem_DM;
                    string amountText = amount.ToString("N2");
                    string nameColor = isIntervalSummary ? "gold" : "white";
                    // For a non-interval group the Poradi number is prefixed, for example "1. "
                    // before the name of the first row.
                    string displayName = isIntervalSummary ? dluznik.Nazev : $"{dluznik.Poradi}. {dluznik.Nazev}";

                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "objgrid1-row");

                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class", "objgrid1-row-element3");
                    builder.AddAttribute(43, "style", "background-color: inherit; color: " + nameColor + ";");
                    builder.OpenElement(44, "b");
                    builder.AddContent(45, displayName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(46, "\r\n                        ");

                    builder.OpenElement(47, "div");
                    builder.OpenElement(48, "table");
                    builder.AddAttribute(49, "class", "grid-table1");
                    builder.AddAttribute(50, "style", "width: 100%;");
                    // The first column, the captions, takes half the table width.
                    builder.AddMarkupContent(51, "<colgroup><col style=\"width:50%\"></colgroup>\r\n\r\n\r\n                                ");
                    builder.OpenElement(52, "tbody");

                    builder.OpenElement(53, "tr");
                    builder.AddMarkupContent(54, "<td class=\"grid-table1-caption-column\">Počet dokladů</td>\r\n                                        ");
                    builder.OpenElement(55, "td");
                    builder.AddAttribute(56, "style", "text-align: right;");
                    // The cast to object picks the object overload of AddContent, which renders
                    // the number's text.
                    builder.AddContent(57, (object)dluznik.PocetDokladu);
                    builder.CloseElement();
                    builder.CloseElement();

                    if (!isIntervalSummary)
                    {
                        // When a row covers more than one document, the days value is captioned as
                        // a maximum; a count of 1 or less uses the plain caption.
                        string daysCaption = dluznik.PocetDokladu > 1 ? "Dnů po splat. (max.)" : "Dnů po splat.";
                        builder.OpenElement(58, "tr");
                        builder.OpenElement(59, "td");
                        builder.AddAttribute(60, "class", "grid-table1-caption-column");
                        builder.AddContent(61, daysCaption);
                        builder.CloseElement();
                        builder.AddMarkupContent(62, "\r\n                                            ");
                        builder.OpenElement(63, "td");
                        builder.AddAttribute(64, "style", "text-align: right;");
                        builder.AddContent(65, (object)dluznik.DnuPoSplatMax);
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.OpenElement(66, "tr");
                    builder.AddMarkupContent(67, "<td class=\"grid-table1-caption-column\">Zbývá uhradit</td>\r\n                                        ");
                    builder.OpenElement(68, "td");
                    builder.AddAttribute(69, "style", "text-align: right;color: white;");
                    builder.OpenElement(70, "b");
                    builder.AddContent(71, amountText);
                    builder.AddContent(72, " ");
                    builder.AddContent(73, BaseApplication.LoginInfo.SymbolDomaciMeny);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    // These three closes end the tbody, the table and the div opened before the
                    // table, in reverse order of opening.
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    if (!isIntervalSummary)
                    {
                        builder.OpenElement(74, "div");
                        builder.AddAttribute(75, "class", "objgrid1-row-element3");
                        builder.OpenComponent<GridGraph>(76);
                        // The amount and the group maximum go to GetPercentageValueForGridGraph,
                        // which produces the bar value for this row.
                        builder.AddComponentParameter(77, "ValuePercent", Common.Utils.GetPercentageValueForGridGraph(amount, maxAmount));
                        builder.AddComponentParameter(78, "BackgroundColorName", "crimson");
                        builder.CloseComponent();
                        builder.CloseElement();
                    }

                    // Closes the row container opened for this record; the separator below follows
                    // every row, the last one included.
                    builder.CloseElement();
                    builder.AddMarkupContent(79, "<div style=\"border-width: 1px; border-style: none none solid none;margin: 16px 0px 16px 0px;\"></div>");
                }

                if (!string.IsNullOrEmpty(dluznikSoucet.PoznamkaNaKonci))
                {
                    builder.OpenElement(80, "div");
                    builder.AddAttribute(81, "class", "module-info-panel");
                    builder.AddMarkupContent(82, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n                        ");
                    builder.OpenElement(83, "div");
                    builder.AddAttribute(84, "class", "module-info-panel-text");
                    builder.AddContent(85, dluznikSoucet.PoznamkaNaKonci);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(86, "\r\n                    <p></p>");
                }

                // The total row repeats remainingTotal, the same value the collapsed form shows.
                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "objgrid1-sum-row");
                builder.AddMarkupContent(89, "<div class=\"objgrid1-sum-row-element1\" style=\"background-color: inherit;\"><b>Zbývá uhradit celkem</b></div>\r\n                    ");
                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "objgrid1-sum-row-element2");
                builder.AddAttribute(92, "style", "background-color: inherit;");
                builder.OpenElement(93, "b");
                builder.AddContent(94, remainingTotal.ToString("N2"));
                builder.AddContent(95, " ");
                builder.AddContent(96, BaseApplication.LoginInfo.SymbolDomaciMeny);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Closes the rows wrapper opened before the row loop.
                builder.CloseElement();
                builder.AddMarkupContent(97, "\r\n            <p></p>");
            }

            // A fixed-height spacer at the end of the content, inside the working container closed
            // just after.
            builder.AddMarkupContent(98, "<p style=\"height: 200px\"></p>");
            builder.CloseElement();
        }

        /// <summary>
        /// pageIsReady is reset before anything else so nothing past the routines host renders during
        /// initialization. The agenda, permission and download checks each send the user back to
        /// /mainpanel on failure. A false from SetModule only stops initialization.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            pageIsReady = false;
            await base.OnInitializedAsync();

            // When SetModule fails, initialization stops without navigating, and pageIsReady stays
            // false, so only the host renders.
            if (!SetModule(AppModuleTypeEnum.DebtorsCard)) return;

            
            if (!CheckSelectedAgenda())
            {
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            if (!BaseApplication.LoginInfo.AR_Debtors)
            {
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            // ParseData returns false only when a non-demo download comes back null or empty, and
            // that path also sends the user to /mainpanel.
            if (!await ParseData())
            {
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            pageIsReady = true;
            // Called only after every check has passed and the data is loaded; failed paths return
            // before this line.
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }

        /// <summary>
        /// Fills the lists and info text. In demo mode it always returns true. Otherwise it returns
        /// false only when the download text is null or empty, and in that case the local report
        /// entry is not deleted.
        /// </summary>
        private async Task<bool> ParseData()
        {
            bool Result = false;

            if (BaseApplication.DEMOVersion)
            {
                // In demo mode the local report entry is still deleted, just as after a real
                // download, before the generated data is loaded.
                await DeleteOverviewReportFromLocalDB(ReportID);
                LoadDEMOData();
            }
            else
            {
                string reportData = await DownloadDataReport(ReportID, ItemsCount);

                if (string.IsNullOrEmpty(reportData))
                {
                    ShowErrorMessage("Při stahování reportu došlo k chybě");
                    return Result;
                }

                // Deletion follows a successful download, so a failed download leaves the local
                // entry in place.
                await DeleteOverviewReportFromLocalDB(ReportID);

                // The downloaded text is read as settings; the lists and info text all come from
                // keys in the "main" section.
                SimpleSettings ss = new(reportData, false);
                // A null result from deserialization, such as JSON null, becomes an empty list, so
                // the render loops never meet a null list.
                dluznikList = JsonConvert.DeserializeObject<List<DluznikRecord>>(ss.ReadString("main", "DluznikList", string.Empty)) ?? new List<DluznikRecord>();
                dluznikSoucetList = JsonConvert.DeserializeObject<List<DluznikSoucetRecord>>(ss.ReadString("main", "DluznikSoucetList", string.Empty)) ?? new List<DluznikSoucetRecord>();
                // A missing key falls back to an empty string, which renders an empty info panel.
                dluznikInfoText = ss.ReadString("main", "DluznikInfoText", string.Empty);
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Adds to the existing lists instead of replacing them; on a fresh page instance they
        /// start empty, so the result is exactly two groups.
        /// </summary>
        private void LoadDEMOData()
        {
            // The info text carries the day before the current date, formatted d.M.yyyy.
            dluznikInfoText = string.Format("Sestava zobrazuje aktuální dlužníky podle existujících úhrad v Money. Poslední evidovaný datum platby v bankovních dokladech Money: {0}",
                              DateTime.Now.Date.AddDays(-1).ToString("d.M.yyyy"));

            DluznikSoucetRecord rec;

            // The interval group has TypSestavyID 1, so it starts collapsed. Its total of 326929
            // is the sum 212821 + 90554 + 23554 of its three rows, and its highest amount of
            // 212821 is row 1's amount.
            rec = new DluznikSoucetRecord();
            rec.TypSestavyID = 1;
            rec.ID = 1;
            rec.Poradi = 1;
            rec.Nazev = "Souhrn dlužníků podle intervalů po splatnosti";
            rec.ZbyvaUhraditCelkem_DM = 326929;
            rec.NejvyssiCastkaZbyvaUhraditCelkem_DM = 212821;
            dluznikSoucetList.Add(rec);

            // The three interval rows set DnuPoSplatMax to 0; that value is never shown for
            // TypSestavyID 1.
            for (int i = 1; i <= 3; i++)
            {
                DluznikRecord drec = new DluznikRecord();
                drec.ParentID = rec.ID;
                drec.Poradi = i;
                drec.DnuPoSplatMax = 0;

                switch (i)
                {
                    case 1:
                        drec.Nazev = "Doklady od 1. do 30. dne po splatnosti";
                        drec.PocetDokladu = 8;
                        drec.ZbyvaUhraditCelkem_DM = 212821;
                        break;

                    case 2:
                        drec.Nazev = "Doklady od 31. do 90. dne po splatnosti";
                        drec.PocetDokladu = 1;
                        drec.ZbyvaUhraditCelkem_DM = 90554;
                        break;

                    case 3:
                        drec.Nazev = "Doklady od 91. dne po splatnosti";
                        drec.PocetDokladu = 1;
                        drec.ZbyvaUhraditCelkem_DM = 23554;
                        break;
                }

                dluznikList.Add(drec);
            }

            // The second group has TypSestavyID 0, so it renders in full with numbered rows and
            // graphs. Its total of 326929 equals the sum of its ten rows, and its highest amount
            // of 110554 is row 1's.
            rec = new DluznikSoucetRecord();
            rec.TypSestavyID = 0;
            rec.ID = 2;
            rec.Poradi = 2;
            rec.Nazev = "TOP 50 dlužníků";
            rec.ZbyvaUhraditCelkem_DM = 326929;
            rec.NejvyssiCastkaZbyvaUhraditCelkem_DM = 110554;
            dluznikSoucetList.Add(rec);

            // The ten rows get Poradi 1 to 10 with falling amounts, so numbering by Poradi also
            // orders them from the largest amount down.
            for (int i = 1; i <= 10; i++)
            {
                DluznikRecord drec = new DluznikRecord();
                drec.ParentID = rec.ID;
                drec.Poradi = i;

                switch (i)
                {
                    case 1:
                        drec.Nazev = "Sportovní potřeby s.r.o.";
                        drec.DnuPoSplatMax = 20;
                        drec.PocetDokladu = 3;
                        drec.ZbyvaUhraditCelkem_DM = 110554;
                        break;

                    case 2:
                        drec.Nazev = "Rucksack Sport";
                        drec.DnuPoSplatMax = 45;
                        drec.PocetDokladu = 5;
                        drec.ZbyvaUhraditCelkem_DM = 90554;
                        break;

                    case 3:
                        drec.Nazev = "LÁTKY s.r.o";
                        drec.DnuPoSplatMax = 10;
                        drec.PocetDokladu = 6;
                        drec.ZbyvaUhraditCelkem_DM = 55155;
                        break;

                    case 4:
                        drec.Nazev = "Kancelářské potřeby s.r.o.";
                        drec.DnuPoSplatMax = 200;
                        drec.PocetDokladu = 2;
                        drec.ZbyvaUhraditCelkem_DM = 23554;
                        break;

                    case 5:
                        drec.Nazev = "Bistro NIGHT";
                        drec.DnuPoSplatMax = 17;
                        drec.PocetDokladu = 1;
                        drec.ZbyvaUhraditCelkem_DM = 16122;
                        break;

                    case 6:
                        drec.Nazev = "DST spol. s r.o.";
                        drec.DnuPoSplatMax = 23;
                        drec.PocetDokladu = 3;
                        drec.ZbyvaUhraditCelkem_DM = 15000;
                        break;

                    case 7:
                        drec.Nazev = "E-CARD s.r.o.";
                        drec.DnuPoSplatMax = 16;
                        drec.PocetDokladu = 1;
                        drec.ZbyvaUhraditCelkem_DM = 8500;
                        break;

                    case 8:
                        drec.Nazev = "H14 s.r.o.";
                        drec.DnuPoSplatMax = 18;
                        drec.PocetDokladu = 2;
                        drec.ZbyvaUhraditCelkem_DM = 5000;
                        break;

                    case 9:
                        drec.Nazev = "Svoboda Petr";
                        drec.DnuPoSplatMax = 11;
                        drec.PocetDokladu = 1;
                        drec.ZbyvaUhraditCelkem_DM = 1500;
                        break;

                    case 10:
                        drec.Nazev = "Stavební firma BETON a.s.";
                        drec.DnuPoSplatMax = 14;
                        drec.PocetDokladu = 1;
                        drec.ZbyvaUhraditCelkem_DM = 990;
                        break;
                }

                dluznikList.Add(drec);
            }
        }

        /// <summary>
        /// Setting the flag makes the next render draw the TypSestavyID 1 group in full, in place
        /// of its collapsed total and button.
        /// </summary>
        private void ShowSouhrnDleIntervaluPodrobnostiClick()
        {
            showSouhrnDleIntervaluPodrobnosti = true;
            StateHasChanged();
        }

        /// <summary>
        /// Only button number 2 is handled, by going to /mainpanel; every other number does
        /// nothing.
        /// </summary>
        private async Task MainButtonClick(int ButtonNumber)
        {
            if (ButtonNumber == 2)
                navManager.NavigateTo("/mainpanel", false, false);
        }
    }
}
