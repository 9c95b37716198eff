/*
 * Renders a report of grouped records that is identified by the reportid and itemscount query
 * parameters. OnInitializedAsync runs its guards in order: SetModule, CheckSelectedAgenda and the
 * AR_TurnoverCustomers flag. ParseData then fills the two lists and the info fields, either from
 * built-in demo values or by downloading the report and reading JSON values from a SimpleSettings
 * text. BuildRenderTree shows the report only after pageIsReady is set to true. Each record in
 * obratOdberateleList belongs to the group in obratOdberateleSoucetList whose ID equals the
 * record's ParentID, and both levels are ordered by Poradi.
 */
using Microsoft.AspNetCore.Components;
using MiniFrameS3.Components.Shared;
using static MiniFrameS3.Components.Shared.Common;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System;

namespace MiniFrameS3.Components.Pages
{
    [Route("/turnovercustomerscard")]
    public class TurnoverCustomersCard : BaseAppPage
    {
        [Inject]
        private NavigationManager navManager { get; set; } = default!;

        [Inject]
        private IJSRuntime JsRuntime { get; set; } = default!;

        /// <summary>
        /// Filled from the "reportid" query value and empty when that value is absent. ParseData
        /// passes it to DownloadDataReport and to DeleteOverviewReportFromLocalDB.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "reportid")]
        public string ReportID { get; set; } = string.Empty;

        /// <summary>
        /// Starts empty, so the render loops draw nothing for a group until ParseData fills this
        /// list; records are matched to their group only through ParentID.
        /// </summary>
        List<ObratOdberateleRecord> obratOdberateleList = new List<ObratOdberateleRecord>();

        /// <summary>
        /// Each group supplies the caption, optional notes, the total row and NejvyssiCastka_DM,
        /// which is the reference amount for every bar graph in that group.
        /// </summary>
        List<ObratOdberateleSoucetRecord> obratOdberateleSoucetList = new List<ObratOdberateleSoucetRecord>();
        string obratOdberateleInfoText = string.Empty;
        /// <summary>
        /// Only chooses the wording of the label under the info text; no amount is converted based
        /// on it.
        /// </summary>
        bool useCenyVcetneDPH = false;

        /// <summary>
        /// BaseAppRoutines raises this callback with a button number; only number 2 does anything,
        /// and any other number is ignored.
        /// </summary>
        private async Task MainButtonClick(int ButtonNumber)
        {
            if (ButtonNumber == 2) // zpět
            {
                // Navigates client-side (forceLoad false) and adds a history entry (replace
                // false), so the browser back button returns to this page's URL.
                navManager.NavigateTo("/mainpanel", false, false);
            }
        }

        /// <summary>
        /// Sequence numbers are fixed per position in this method, not per rendered item; the loops
        /// reuse the same numbers for every iteration, and the renderer matches old and new output
        /// by them, so new calls need their own constant numbers.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Rendered on every pass, before the pageIsReady check, so the main buttons exist even
            // when initialization stops early.
            __builder.OpenComponent<BaseAppRoutines>(0);
            __builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            __builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            __builder.CloseComponent();

            // False until OnInitializedAsync has passed every guard and loaded data, so earlier
            // renders produce only BaseAppRoutines.
            if (pageIsReady)
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "working-container");
                __builder.AddMarkupContent(5, "<p></p>\r\n\r\n        ");
                __builder.AddMarkupContent(6, "<div style=\"color: white; font-size: 2.5em;\">Obraty odběratelů</div>");
                if (BaseApplication.DEMOVersion)
                {
                    __builder.AddMarkupContent(7, "<p style=\"color: darkorange;\"><b>Upozornění: v DEMO verzi obsahuje tato sestava náhodně vygenerovaná data, bez ohledu na vstupní filtr.</b></p>");
                }

                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "module-info-panel");
                __builder.AddMarkupContent(10, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n            ");
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "module-info-panel-text");
                // AddContent HTML-encodes the value, so report text always appears as plain text;
                // only the constant strings go through AddMarkupContent.
                __builder.AddContent(13, obratOdberateleInfoText);
                __builder.AddContent(14, " ");
                __builder.OpenElement(15, "b");
                __builder.AddContent(16, string.Format("Částky jsou {0}", useCenyVcetneDPH ? "včetně DPH" : "bez DPH"));
                __builder.AddContent(17, ".");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(18, "\r\n        <p></p>");

                // OrderBy is stable, so groups with equal Poradi keep the order they had in the
                // deserialized list.
                foreach (ObratOdberateleSoucetRecord obratOdberateleSoucet in obratOdberateleSoucetList.OrderBy(o => o.Poradi))
                {
                    __builder.OpenComponent<ModuleCaption>(19);
                    // The caption is the group name, with a period text appended when the group's
                    // PridatObdobiDoNazvu flag is set.
                    __builder.AddComponentParameter(20, "CaptionText", GetNazevObdobi(obratOdberateleSoucet));
                    __builder.AddComponentParameter(21, "BackgroundColorName", "inherit");
                    __builder.AddComponentParameter(22, "ExplicitStyleHeader1", "background-color: inherit;font-size: 1.4em;");
                    __builder.CloseComponent();

                    // The note panel before the records is rendered only when the note is
                    // non-empty, and the same rule applies to the note after them.
                    if(!string.IsNullOrEmpty(obratOdberateleSoucet.PoznamkaNaZacatku))
                    {
                        __builder.OpenElement(23, "div");
                        __builder.AddAttribute(24, "class", "module-info-panel");
                        __builder.AddMarkupContent(25, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n                    ");
                        __builder.OpenElement(26, "div");
                        __builder.AddAttribute(27, "class", "module-info-panel-text");
                        __builder.AddContent(28, obratOdberateleSoucet.PoznamkaNaZacatku);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(29, "\r\n                <p></p>");
                    }

                    __builder.OpenElement(30, "div");

                    // A record whose ParentID matches no group ID is never rendered. In the demo
                    // data, all 20 records have ParentID 1 and fall under the single group.
                    foreach (ObratOdberateleRecord item in obratOdberateleList.Where(o => o.ParentID == obratOdberateleSoucet.ID).OrderBy(o => o.Poradi))
                    {
                        // For example, Poradi 3 gives a label of the form "3. " followed by the
                        // record name.
                        string itemInfo = string.Format("{0}. {1}", item.Poradi, item.Nazev);

                        __builder.OpenElement(31, "div");
                        __builder.AddAttribute(32, "class", "objgrid1-row");

                        __builder.OpenElement(33, "div");
                        __builder.AddAttribute(34, "class", "objgrid1-row-element3");
                        __builder.AddAttribute(35, "style", "background-color: inherit; color: white;");
                        __builder.OpenElement(36, "b");
                        __builder.AddContent(37, itemInfo);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(38, "\r\n                        ");

                        __builder.OpenElement(39, "div");
                        __builder.OpenElement(40, "table");
                        __builder.AddAttribute(41, "class", "grid-table1");
                        __builder.AddAttribute(42, "style", "width: 100%;");
                        __builder.AddMarkupContent(43, "<colgroup><col style=\"width:50%\"></colgroup>\r\n\r\n\r\n                                ");
                        __builder.OpenElement(44, "tbody");
                        __builder.OpenElement(45, "tr");
                        __builder.AddMarkupContent(46, "<td class=\"grid-table1-caption-column\">Hodnota obratu</td>\r\n                                        ");
                        __builder.OpenElement(47, "td");
                        __builder.AddAttribute(48, "style", "text-align: right; color: white;");
                        __builder.OpenElement(49, "b");
                        // "N2" formats with the current culture, giving two decimals and group
                        // separators; for example, 180335 becomes "180,335.00" under en-US.
                        __builder.AddContent(50, item.Castka_DM.ToString("N2"));
                        __builder.AddContent(51, " ");
                        __builder.AddContent(52, BaseApplication.LoginInfo.SymbolDomaciMeny);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(53, "\r\n\r\n                        ");

                        __builder.OpenElement(54, "div");
                        __builder.AddAttribute(55, "class", "objgrid1-row-element3");
                        __builder.OpenComponent<GridGraph>(56);
                        // The helper receives the record amount and the group's highest amount. In
                        // the demo, the first record's 180335 equals NejvyssiCastka_DM, so it is
                        // the reference the other bars are scaled against.
                        __builder.AddComponentParameter(57, "ValuePercent", Shared.Common.Utils.GetPercentageValueForGridGraph(item.Castka_DM, obratOdberateleSoucet.NejvyssiCastka_DM));
                        __builder.AddComponentParameter(58, "BackgroundColorName", "mediumseagreen");
                        __builder.CloseComponent();
                        __builder.CloseElement();

                        __builder.CloseElement();
                        __builder.AddMarkupContent(59, "<div style=\"border-width: 1px; border-style: none none solid none;margin: 16px 0px 16px 0px;\"></div>");
                    }

                    if (!string.IsNullOrEmpty(obratOdberateleSoucet.PoznamkaNaKonci))
                    {
                        __builder.OpenElement(60, "div");
                        __builder.AddAttribute(61, "class", "module-info-panel");
                        __builder.AddMarkupContent(62, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n                        ");
                        __builder.OpenElement(63, "div");
                        __builder.AddAttribute(64, "class", "module-info-panel-text");
                        __builder.AddContent(65, obratOdberateleSoucet.PoznamkaNaKonci);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(66, "\r\n                    <p></p>");
                    }

                    __builder.OpenElement(67, "div");
                    __builder.AddAttribute(68, "class", "objgrid1-sum-row");
                    __builder.AddMarkupContent(69, "<div class=\"objgrid1-sum-row-element1\" style=\"background-color: inherit;\"><b>Celkem</b></div>\r\n                    ");
                    __builder.OpenElement(70, "div");
                    __builder.AddAttribute(71, "class", "objgrid1-sum-row-element2");
                    __builder.AddAttribute(72, "style", "background-color: inherit;");
                    __builder.OpenElement(73, "b");
                    // The total is shown as supplied by the group record and is not summed from
                    // the rendered rows.
                    __builder.AddContent(74, obratOdberateleSoucet.Celkem_DM.ToString("N2"));
                    __builder.AddContent(75, " ");
                    __builder.AddContent(76, BaseApplication.LoginInfo.SymbolDomaciMeny);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(77, "\r\n            <p></p>");
                }

                // A fixed-height empty paragraph that leaves space below the last group.
                __builder.AddMarkupContent(78, "<p style=\"height: 200px\"></p>");
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// The guards run in a fixed order, and each failure leaves pageIsReady false. The
        /// permission and data failures navigate back to /mainpanel, as the agenda check does.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Cleared before the first await, so any render triggered while initialization is
            // awaiting shows only BaseAppRoutines.
            pageIsReady = false;

            // Base initialization finishes before SetModule and the other guards are consulted.
            await base.OnInitializedAsync();

            // A failed SetModule returns without navigating, so pageIsReady stays false and the page shows
            // only BaseAppRoutines.
            if (!SetModule(AppModuleTypeEnum.TurnoverCustomersCard))
            {
                return;
            }

            if (!CheckSelectedAgenda())
            {
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            // A permission flag on the login info; without it, the page leaves before any report
            // is downloaded.
            if (!BaseApplication.LoginInfo.AR_TurnoverCustomers) 
            {
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            // ParseData returns false only when the download yields no data; in that case it has
            // already shown an error message.
            if(!await ParseData())
            {
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            // Set only after the lists are filled, so the first full render already has all groups
            // and records.
            pageIsReady = true;

            // Calls a JavaScript function named OnScrollEvent, which must be defined by the page's
            // scripts; it runs only after the page is ready.
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }

        /// <summary>
        /// Returns true after demo data is loaded or after a successful download and parse, and
        /// false for an empty download. A failure leaves the fields unchanged.
        /// </summary>
        private async Task<bool> ParseData()
        {
            bool Result = false;

            if (BaseApplication.DEMOVersion)
            {
                // In demo mode, the local copy of the report is deleted and the demo values are
                // appended to the lists; nothing is downloaded.
                await DeleteOverviewReportFromLocalDB(this.ReportID);
                LoadDEMOData();
            }
            else
            {
                // ItemsCount is passed along with the report id. A null or empty result stops
                // here, before the local copy is deleted.
                string reportData = await DownloadDataReport(this.ReportID, ItemsCount);
                if (string.IsNullOrEmpty(reportData))
                {
                    ShowErrorMessage("Při stahování reportu došlo k chybě");
                    return Result;
                }

                // The local report entry is deleted only after the download has returned data.
                await DeleteOverviewReportFromLocalDB(this.ReportID);

                // All values are read from the "main" section of the downloaded text; each key
                // falls back to its default when it is absent.
                SimpleSettings sSettings = new SimpleSettings(reportData, false);

                // A missing key yields an empty string, which Newtonsoft deserializes to null, and
                // the ?? turns that into an empty list, so the render loops never receive a null
                // list.
                obratOdberateleList = JsonConvert.DeserializeObject<List<ObratOdberateleRecord>>(sSettings.ReadString("main", "ObratOdberateleList", string.Empty)) ?? new List<ObratOdberateleRecord>();
                obratOdberateleSoucetList = JsonConvert.DeserializeObject<List<ObratOdberateleSoucetRecord>>(sSettings.ReadString("main", "ObratOdberateleSoucetList", string.Empty)) ?? new List<ObratOdberateleSoucetRecord>();
                obratOdberateleInfoText = sSettings.ReadString("main", "ObratOdberateleInfoText", string.Empty);
                useCenyVcetneDPH = sSettings.ReadBool("main", "UseCenyVcetneDPH", false);
            }

            Result = true;

            return Result;
        }

        /// <summary>
        /// Builds a group caption. For example, the name plus a space plus the period text that
        /// Utils.GetNazevObdobi produces for DatumOd and DatumDo, when PridatObdobiDoNazvu is true.
        /// </summary>
        private string GetNazevObdobi(ObratOdberateleSoucetRecord CurrentObratOdberateleSoucet)
        {
            string Result = CurrentObratOdberateleSoucet.Nazev;

            if (CurrentObratOdberateleSoucet.PridatObdobiDoNazvu)
            {
                Result = string.Format("{0} {1}", Result, Shared.Common.Utils.GetNazevObdobi(CurrentObratOdberateleSoucet.DatumOd, CurrentObratOdberateleSoucet.DatumDo));
            }

            return Result;
        }

        // DEMO DATA
        private void LoadDEMOData()
        {
            // Fills the page with fixed sample values. It appends to the existing lists and does
            // not clear them first.
            obratOdberateleInfoText = "Obraty odběratelů zobrazují celkové částky z vystavených faktur a prodejek za konkrétní období.";

            // The single demo group has ID 1, and each demo record points to it through ParentID.
            ObratOdberateleSoucetRecord SoucetRecord = new ObratOdberateleSoucetRecord();

            SoucetRecord.ID = 1;
            SoucetRecord.Poradi = 1;
            SoucetRecord.Nazev = "Obrat odběratelů (TOP 50 odběratelů)";
            SoucetRecord.PridatObdobiDoNazvu = true;
            // The period always spans 1 January to 31 December of the current year, taken from
            // DateTime.Now.
            SoucetRecord.DatumOd = new DateTime(DateTime.Now.Year, 1, 1);
            SoucetRecord.DatumDo = new DateTime(DateTime.Now.Year, 12, 31);
            SoucetRecord.Celkem_DM = 967388;
            // Equal to the amount of record 1, which gives the graphs their reference value.
            SoucetRecord.NejvyssiCastka_DM = 180335;

            obratOdberateleSoucetList.Add(SoucetRecord);
            
            // The loop index becomes Poradi, so the records are numbered 1 to 20, and their
            // amounts fall from 180335 down to 871.
            for(int i = 1; i <= 20; i ++)
            {
                ObratOdberateleRecord item = new ObratOdberateleRecord();

                item.ParentID = SoucetRecord.ID;
                item.Poradi = i;
                switch (i)
                {
                    case 1:
                        item.Nazev = "Sportovní potřeby s.r.o.";
                        item.Castka_DM = 180335;
                        break;
                    case 2:
                        item.Nazev = "Rucksack Sport";
                        item.Castka_DM = 140354;
                        break;
                    case 3:
                        item.Nazev = "LÁTKY s.r.o";
                        item.Castka_DM = 110884;
                        break;
                    case 4:
                        item.Nazev = "Kancelářské potřeby s.r.o.";
                        item.Castka_DM = 100735;
                        break;
                    case 5:
                        item.Nazev = "Bistro NIGHT";
                        item.Castka_DM = 95334;
                        break;
                    case 6:
                        item.Nazev = "DST spol. s r.o.";
                        item.Castka_DM = 90447;
                        break;
                    case 7:
                        item.Nazev = "E-CARD s.r.o.";
                        item.Castka_DM = 65884;
                        break;
                    case 8:
                        item.Nazev = "H14 s.r.o.";
                        item.Castka_DM = 34321;
                        break;
                    case 9:
                        item.Nazev = "Novák František";
                        item.Castka_DM = 30365;
                        break;
                    case 10:
                        item.Nazev = "Stavební firma BETON a.s.";
                        item.Castka_DM = 25533;
                        break;
                    case 11:
                        item.Nazev = "Zelený Gustav MUDr.";
                        item.Castka_DM = 24884;
                        break;
                    case 12:
                        item.Nazev = "4 DIGI, s.r.o.";
                        item.Castka_DM = 20441;
                        break;
                    case 13:
                        item.Nazev = "Beneš Josef";
                        item.Castka_DM = 15001;
                        break;
                    case 14:
                        item.Nazev = "Faltus Vojtěch";
                        item.Castka_DM = 11554;
                        break;
                    case 15:
                        item.Nazev = "Účetní firma LOCH";
                        item.Castka_DM = 9114;
                        break;
                    case 16:
                        item.Nazev = "Pila Novák - zpracování dřeva";
                        item.Castka_DM = 4114;
                        break;
                    case 17:
                        item.Nazev = "Kocourek Robert Ing.";
                        item.Castka_DM = 3225;
                        break;
                    case 18:
                        item.Nazev = "Havíř Rostislav - JAMPA";
                        item.Castka_DM = 2111;
                        break;
                    case 19:
                        item.Nazev = "Forman Vladimír";
                        item.Castka_DM = 1881;
                        break;
                    case 20:
                        item.Nazev = "Šebesta Jan";
                        item.Castka_DM = 871;
                        break;
                }
                
                obratOdberateleList.Add(item);
            }
        }

        /// <summary>
        /// Filled from the "itemscount" query value and 0 when absent; it is used only when
        /// downloading the report, not in demo mode.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "itemscount")]
        public int ItemsCount { get; set; }
    }
}
