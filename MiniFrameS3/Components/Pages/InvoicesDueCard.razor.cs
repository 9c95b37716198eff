/*
 * Shows a Blazor page of invoice cards sorted by due date, each card headed by a colour and
 * caption that depend on how many days remain until payment is due. OnInitializedAsync runs a
 * chain of checks: the module, the selected agenda and the user's permission, then ParseData. Any
 * failing check except SetModule sends the user back to the main panel. ParseData fills three
 * fields, either with generated demo records or from a downloaded report whose JSON list is read
 * through SimpleSettings. BuildRenderTree reads those fields only once pageIsReady is true, so
 * until then just the BaseAppRoutines component is drawn.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MiniFrameS3.Components.Shared;
using Newtonsoft.Json;
using System.Data;
using System.Web;

namespace MiniFrameS3.Components.Pages
{
    /// <summary>
    /// The page is reached with query parameters reportid and itemscount, which are bound to the
    /// two properties below.
    /// </summary>
    [Route("/invoicesduecard")]
    public class InvoicesDueCard : BaseAppPage
    {
        [Inject]
        private NavigationManager navManager { get; set; }

        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        /// <summary>
        /// Identifies the report both when downloading it and when deleting its local copy in
        /// ParseData.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "reportid")]
        public string ReportID { get; set; } = string.Empty;

        /// <summary>
        /// Passed with ReportID to DownloadDataReport; it is not used when the demo version is
        /// active.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "itemscount")]
        public int ItemsCount { get; set; }

        /// <summary>
        /// Filled by ParseData or LoadDEMOData; the order in which records are stored does not
        /// matter because rendering sorts them by Poradi.
        /// </summary>
        private List<SplatnaFakturaRecord> splatnaFakturaList = [];
        /// <summary>
        /// Shown in the top info panel, which is rendered even when this text is empty.
        /// </summary>
        private string splatnaFakturaInfoText = string.Empty;
        /// <summary>
        /// Optional closing note; its info panel is rendered only when the text is non-empty.
        /// </summary>
        private string splatnaFakturaPoznamkaNaKonci = string.Empty;

        /// <summary>
        /// The BaseAppRoutines component is emitted before the pageIsReady check, so it is present
        /// while data is still loading. It also supplies MainButtonClick as its button callback.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            if (!pageIsReady)
                return;

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");
            builder.AddMarkupContent(5, "<p></p>");
            builder.AddMarkupContent(6, "<div style=\"color: white; font-size: 2.5em;\">Blížící se splatnosti</div>");

            if (BaseApplication.DEMOVersion)
            {
                builder.AddMarkupContent(7, "<p style=\"color: darkorange;\"><b>Upozornění: v DEMO verzi obsahuje tato sestava náhodně vygenerovaná data, bez ohledu na vstupní filtr.</b></p>");
            }

            AddInfoPanel(builder, 8, splatnaFakturaInfoText);
            builder.AddMarkupContent(9, "<p></p>");

            // Every card reuses sequence numbers 10 to 28, so the renderer matches cards by
            // position between renders. OrderBy is stable, so records with equal Poradi keep their
            // list order.
            foreach (SplatnaFakturaRecord record in splatnaFakturaList.OrderBy(o => o.Poradi))
            {
                // Computed once per record and used for both the header colour and the header
                // caption, so the two always agree.
                int dnuDoSplat = GetPocetDnuDoSplatnosti(record.Splatno);

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "objgrid1-row");

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "objgrid1-row-element3");
                builder.AddAttribute(14, "style", "color: white; background-color: " + GetObdobiBackGroundColor(dnuDoSplat) + ";border-radius: 5px 5px 0px 0px;");
                builder.OpenElement(15, "b");
                builder.AddContent(16, GetObdobiCaption(dnuDoSplat));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(17, "div");
                builder.OpenElement(18, "table");
                builder.AddAttribute(19, "class", "grid-table1");
                builder.AddAttribute(20, "style", "width: 100%;");
                builder.AddMarkupContent(21, "<colgroup><col style=\"width:120px\"></colgroup>");
                builder.OpenElement(22, "tbody");

                AddTableRow(builder, 23, "Název firmy", record.NazevFirmy, "text-align: right;", false);
                // N2 follows the current culture, so 9990 shows as 9,990.00 under an English
                // culture. It is followed by the currency text, for example 9,990.00 Kč.
                AddTableRow(builder, 24, "Zbývá uhradit", record.Castka.ToString("N2") + " " + record.Mena, "text-align: right;color:white;", true);
                AddTableRow(builder, 25, "Popis", record.PopisDokladu, "text-align: right;", false);
                // The d.M.yyyy pattern drops leading zeros, so the 5th of March 2024 is shown as
                // 5.3.2024.
                AddTableRow(builder, 26, "Splatno", record.Splatno.ToString("d.M.yyyy"), "text-align: right;color:white;", false);
                AddTableRow(builder, 27, "Var. symbol", record.VS, "text-align: right;", false);
                AddTableRow(builder, 28, "Číslo účtu", record.CisloUctu, "text-align: right;", false);

                // The four closes match, in reverse order, the tbody, the table, the inner div and
                // the row div opened above.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            if (!string.IsNullOrEmpty(splatnaFakturaPoznamkaNaKonci))
            {
                AddInfoPanel(builder, 29, splatnaFakturaPoznamkaNaKonci);
                builder.AddMarkupContent(30, "<p></p>");
            }

            builder.AddMarkupContent(31, "<p style=\"height: 200px\"></p>");
            builder.CloseElement();
        }

        /// <summary>
        /// OpenRegion starts a fresh sequence numbering from 0 inside the region, so this helper
        /// can be called at outer sequences 8 and 29 without clashing. The text goes in through
        /// AddContent, so it is rendered as encoded text and not as markup.
        /// </summary>
        private static void AddInfoPanel(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "module-info-panel");
            builder.AddMarkupContent(2, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "module-info-panel-text");
            builder.AddContent(5, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wrapped in a region like AddInfoPanel, so the inner numbers 0 to 8 are local to it. The
        /// bold branch uses sequences 6 and 7 and the plain branch uses 8, so switching between
        /// them is treated as a different frame rather than an in-place update.
        /// </summary>
        private static void AddTableRow(RenderTreeBuilder builder, int sequence, string caption, string value, string style, bool bold)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "tr");
            builder.OpenElement(1, "td");
            builder.AddAttribute(2, "class", "grid-table1-caption-column");
            builder.AddContent(3, caption);
            builder.CloseElement();
            builder.OpenElement(4, "td");
            builder.AddAttribute(5, "style", style);
            if (bold)
            {
                builder.OpenElement(6, "b");
                builder.AddContent(7, value);
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(8, value);
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // Cleared first so that any render while the awaits below are pending shows only
            // BaseAppRoutines.
            pageIsReady = false;

            await base.OnInitializedAsync();

            // When SetModule fails, the method returns without navigating, and the page stays
            // showing only BaseAppRoutines.
            if (!SetModule(AppModuleTypeEnum.InvoicesDueCard))
                return;

            //Kontrola, jestli je vybrána správná agenda
            if (!CheckSelectedAgenda())
            {
                navManager.NavigateTo("/mainpanel", false);
                return;
            }

            //Kontrola oprávnění

            if (!BaseApplication.LoginInfo.AR_InvoicesDue)
            {
                navManager.NavigateTo("/mainpanel", false);
                return;
            }

            //Parsovani dat
            if (!await ParseData())
            {
                navManager.NavigateTo("/mainpanel", false);
                return;
            }

            // Set only after every check and the data load have succeeded, so the next render
            // includes the cards.
            pageIsReady = true;

            // Calls the JavaScript function OnScrollEvent once the content is ready.
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }

        /// <summary>
        /// Načte data reportu
        /// </summary>
        private async Task<bool> ParseData()
        {
            // Returns false only when the non-demo download yields null or an empty string, after
            // showing an error message. The demo branch reports success without downloading
            // anything.
            bool Result = false;

            if (BaseApplication.DEMOVersion)
            {
                // The local report copy is removed in demo mode as well, even though its contents
                // are never read here.
                await DeleteOverviewReportFromLocalDB(ReportID);
                LoadDEMOData();
            }
            else
            {
                string? reportData = await DownloadDataReport(ReportID, ItemsCount);
                if (string.IsNullOrEmpty(reportData))
                {
                    ShowErrorMessage("Při stahování reportu došlo k chybě");
                    return Result;
                }

                // Deleted only after a successful download, and the downloaded text is already
                // held in reportData.
                await DeleteOverviewReportFromLocalDB(ReportID);
                SimpleSettings simpleSettings = new(reportData, false);

                // All three values are read from the main section. A missing key yields an empty
                // string, which Newtonsoft deserializes to null, so the ?? [] leaves an empty
                // list. Malformed JSON throws a JsonReaderException, which is not caught here.
                splatnaFakturaList = JsonConvert.DeserializeObject<List<SplatnaFakturaRecord>>(simpleSettings.ReadString("main", "SplatnaFakturaList", string.Empty)) ?? [];
                splatnaFakturaInfoText = simpleSettings.ReadString("main", "SplatnaFakturaInfoText", string.Empty);
                splatnaFakturaPoznamkaNaKonci = simpleSettings.ReadString("main", "SplatnaFakturaPoznamkaNaKonci", string.Empty);
            }

            Result = true;
            return Result;
        }

        private int GetPocetDnuDoSplatnosti(DateTime DatumSplatnosti)
        {
            // The integer part of an OLE Automation date is a day count, so subtracting the two
            // gives whole calendar days. For example, a due date of the 5th on the 3rd gives 2,
            // and a due date of the 1st gives -2.
            int Result = (int)DatumSplatnosti.ToOADate() - (int)DateTime.Now.Date.ToOADate();
            return Result;
        }

        private string GetObdobiBackGroundColor(int DnuDoSplat)
        {
            string Result = string.Empty;

            // There are four buckets: overdue (below 0), today (0), tomorrow (1), and two or more
            // days ahead.
            if (DnuDoSplat < 0)
            {
                Result = "crimson";
            }
            else if (DnuDoSplat == 0)
            {
                Result = "orangered";
            }
            else if (DnuDoSplat == 1)
            {
                Result = "darkslateblue";
            }
            else
            {
                Result = "lightseagreen";
            }

            return Result;
        }

        private string GetObdobiCaption(int DnuDoSplat)
        {
            string Result = string.Empty;

            if (DnuDoSplat < 0)
            {
                // The negative count is flipped for display, so -5 gives "již po splatnosti 5 dnů"
                // and -3 gives "již po splatnosti 3 dny".
                Result = string.Format("již po splatnosti {0} {1}", DnuDoSplat * -1, GetDayText(DnuDoSplat));
            }
            else if (DnuDoSplat == 0)
            {
                Result = "splatné dnes";
            }
            else if (DnuDoSplat == 1)
            {
                Result = "splatné zítra";
            }
            else
            {
                // Reached for 2 or more days, so 3 gives "splatné za 3 dny" and 7 gives "splatné
                // za 7 dnů".
                Result = string.Format("splatné za {0} {1}", DnuDoSplat, GetDayText(DnuDoSplat));
            }

            return Result;
        }

        /// <summary>
        /// Chooses the word form from the absolute value: 1 gives "den", 2 to 4 give "dny", and
        /// anything else, including 0 and 22, gives "dnů".
        /// </summary>
        private string GetDayText(int NumberOfDays)
        {
            string Result = "dnů";

            if (NumberOfDays < 0) 
                NumberOfDays *= -1;
            if ((NumberOfDays == 2) || (NumberOfDays == 3) || (NumberOfDays == 4))
            {
                Result = "dny";
            }
            else if (NumberOfDays == 1)
            {
                Result = "den";
            }

            return Result;
        }

        /// <summary>
        /// Adds nine records to the list, with due dates relative to today that run from 4 days
        /// overdue to 3 days ahead, so every header colour and caption branch appears.
        /// </summary>
        private void LoadDEMOData()
        {
            // The date in the note is yesterday's date, formatted like the due dates.
            splatnaFakturaInfoText = string.Format("Tento přehled zobrazuje doklady splatné v nejbližších dnech a vychází z existujících úhrad v Money. Poslední evidovaný datum platby v bankovních dokladech Money: {0}", DateTime.Now.Date.AddDays(-1).ToString("d.M.yyyy"));

            var record = new SplatnaFakturaRecord();
            record.Poradi = 1;
            record.NazevFirmy = "Kopecký Jonáš";
            record.PopisDokladu = "Nákup materiálu";
            record.Castka = 9990;
            record.Mena = "Kč";
            record.Splatno = DateTime.Now.Date.AddDays(-4);
            record.CisloUctu = "123456789/0100";
            record.VS = "9876543210";
            splatnaFakturaList.Add(record);

            record = new SplatnaFakturaRecord();
            record.Poradi = 2;
            record.NazevFirmy = "Residents s.r.o.";
            record.PopisDokladu = "Poradenská činnost";
            record.Castka = 50000;
            record.Mena = "Kč";
            record.Splatno = DateTime.Now.Date.AddDays(-3);
            record.CisloUctu = "123456789/0100";
            record.VS = "9876543210";
            splatnaFakturaList.Add(record);

            record = new SplatnaFakturaRecord();
            record.Poradi = 3;
            record.NazevFirmy = "Upeer a.s.";
            record.PopisDokladu = "Oprava strojního vybavení (I. část)";
            record.Castka = 10514;
            record.Mena = "Kč";
            record.Splatno = DateTime.Now.Date.AddDays(-2);
            record.CisloUctu = "123456789/0100";
            record.VS = "9876543210";
            splatnaFakturaList.Add(record);

            record = new SplatnaFakturaRecord();
            record.Poradi = 4;
            record.NazevFirmy = "Upeer a.s.";
            record.PopisDokladu = "Oprava strojního vybavení (II. část)";
            record.Castka = 6000;
            record.Mena = "Kč";
            // Shares its due date with record 3, so two consecutive cards get the same header.
            record.Splatno = DateTime.Now.Date.AddDays(-2);
            record.CisloUctu = "123456789/0100";
            record.VS = "9876543210";
            splatnaFakturaList.Add(record);

            record = new SplatnaFakturaRecord();
            record.Poradi = 5;
            record.NazevFirmy = "Komín a syn s.r.o.";
            record.PopisDokladu = "Pravidelná revize kotle";
            record.Castka = 4355;
            record.Mena = "Kč";
            record.Splatno = DateTime.Now.Date.AddDays(-1);
            record.CisloUctu = "123456789/0100";
            record.VS = "9876543210";
            splatnaFakturaList.Add(record);

            record = new SplatnaFakturaRecord();
            record.Poradi = 6;
            record.NazevFirmy = "Nováček Lumír";
            record.PopisDokladu = "Servis chlazení";
            record.Castka = 2356;
            record.Mena = "Kč";
            record.Splatno = DateTime.Now.Date;
            record.CisloUctu = "123456789/0100";
            record.VS = "9876543210";
            splatnaFakturaList.Add(record);

            record = new SplatnaFakturaRecord();
            record.Poradi = 7;
            record.NazevFirmy = "Bohatý Jindřich";
            record.PopisDokladu = "Úklidové služby";
            record.Castka = 1500;
            record.Mena = "Kč";
            record.Splatno = DateTime.Now.Date.AddDays(1);
            record.CisloUctu = "123456789/0100";
            record.VS = "9876543210";
            splatnaFakturaList.Add(record);

            record = new SplatnaFakturaRecord();
            record.Poradi = 8;
            record.NazevFirmy = "Bugeta a.s.";
            record.PopisDokladu = "Nákup materiálu do výroby";
            record.Castka = 25447;
            record.Mena = "Kč";
            record.Splatno = DateTime.Now.Date.AddDays(2);
            record.CisloUctu = "123456789/0100";
            record.VS = "9876543210";
            splatnaFakturaList.Add(record);

            record = new SplatnaFakturaRecord();
            record.Poradi = 9;
            record.NazevFirmy = "SAPWOOD s.r.o.";
            record.PopisDokladu = "Celní služby";
            record.Castka = 247;
            // The only record in EUR, so its amount row shows a different currency from the rest.
            record.Mena = "EUR";
            record.Splatno = DateTime.Now.Date.AddDays(3);
            record.CisloUctu = "123456789/0100";
            record.VS = "9876543210";
            splatnaFakturaList.Add(record);
        }

        private async Task MainButtonClick(int ButtonNumber)
        {
            // Only button number 2 is handled, and it returns to the main panel; any other button
            // number is ignored.
            if (ButtonNumber == 2)
            {
                navManager.NavigateTo("/mainpanel", false);
            }
        }
    }
}
