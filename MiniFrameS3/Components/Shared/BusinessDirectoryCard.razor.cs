/*
 * Renders a read-only card for one company held as a JSON token. OnInitializedAsync calls
 * ParseData, which copies values from the Company parameter into private fields and two lists, and
 * only then lets BuildRenderTree draw. The render tree is built by hand from small helpers that
 * each open a region, so their sequence numbers can restart at zero. Report buttons appear only
 * when the matching LoginInfo flag is set, and each click handler checks access and licence again
 * before it navigates to the report page with the company number and its Base64-encoded name.
 * Error text shared through BaseApplication is shown in a modal, and ErrorMessageClose clears it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniFrameS3.Components.Shared
{
    public class BusinessDirectoryCard : BaseAppPage
    {
        /// <summary>
        /// Inline CSS shared by the helpers. PanelStyle caps a panel at 460px wide, while
        /// WidePanelStyle lets it fill the row. The grid styles give one column, a 60px label
        /// column beside the values, or two equal halves.
        /// </summary>
        private const string PanelStyle = "background-color:#303030;width: 100%;max-width: 460px;padding: 8px;margin-right: 8px;margin-bottom: 8px;border-radius: 8px;";
        private const string WidePanelStyle = "background-color:#303030;width: 100%; padding: 8px;margin-right: 8px;margin-bottom: 8px;border-radius: 8px;";
        private const string GridOneColumn = "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;";
        private const string GridLabelColumn = "display: grid; grid-gap: 1px; grid-template-columns: 60px auto; grid-template-rows: auto;";
        private const string GridTwoColumns = "display: grid; grid-gap: 1px; grid-template-columns: 50% 50%; grid-template-rows: auto;";
        private const string ButtonStyle = "background-color: #0086b3;width: auto;padding: 8px;font-size: 13px;";
        /// <summary>
        /// Spacer is raw HTML, so it is only passed to AddMarkupContent; AddContent would encode
        /// the tags and show them as text.
        /// </summary>
        private const string Spacer = "<div style=\"height:8px;\"></div>";
        private const string SpanTwoColumns = "grid-column: 1 / span 2;";

        /// <summary>
        /// ParseData fills these fields and BuildRenderTree reads them. They start as empty
        /// strings, which is what the card shows for any field ParseData leaves unset, such as
        /// adrKlice when there are no address keys.
        /// </summary>
        private int cislo = 0;
        private string obchNazev = string.Empty;
        private string obchUlice = string.Empty;
        private string obchMisto = string.Empty;
        private string obchPSC = string.Empty;
        private string obchStat = string.Empty;
        private string provozovnaNazev = string.Empty;
        private string provozovnaUlice = string.Empty;
        private string provozovnaMisto = string.Empty;
        private string provozovnaPSC = string.Empty;
        private string provozovnaStat = string.Empty;
        private string ico = string.Empty;
        private string dic = string.Empty;
        private string bankaUcty = string.Empty;
        private string kodPartnera = string.Empty;
        private string zprava = string.Empty;
        private string telefon = string.Empty;
        private string mobil = string.Empty;
        private string email = string.Empty;
        private string web = string.Empty;
        private string adrKlice = string.Empty;
        private string poznamka = string.Empty;

        /// <summary>
        /// Rows for the two lists drawn under the panels. ParseData appends one entry per JSON
        /// array element, and the render loops walk them in that order.
        /// </summary>
        private List<KontaktniOsobaList> kontaktniOsoby = new List<KontaktniOsobaList>();
        private List<ProvozovnaList> provozovny = new List<ProvozovnaList>();

        /// <summary>
        /// JSON for the address being shown. ParseData uses the null-forgiving operator and calls
        /// SelectTokens on it directly, so it must be set before initialisation.
        /// </summary>
        [Parameter] public JToken? Company { get; set; }

        [Inject] NavigationManager navManager { get; set; }

        /// <summary>
        /// Builds the card by hand in this order: the modal window wrapper, an optional error
        /// modal, the headline, a flex row of six panels, the contact-person and branch lists, and
        /// a tall empty paragraph. Each call site here has its own fixed sequence number from 0 to
        /// 33, so the diff can match elements between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until OnInitializedAsync has finished ParseData and set pageIsReady, so
            // no half-filled card is ever emitted.
            if (!pageIsReady)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "full-card-modal-window");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "full-card-modal-content");

            // The error modal is emitted inside the content div whenever
            // BaseApplication.ErrorMessageText is non-empty. Its close callback points at
            // ErrorMessageClose, which empties the text so the next render leaves the modal out.
            if (!string.IsNullOrEmpty(BaseApplication.ErrorMessageText))
            {
                builder.OpenComponent<ModalMsg>(4);
                builder.AddComponentParameter(5, "ModalMsgCaption", "Chyba");
                builder.AddComponentParameter(6, "IsErrorMessage", true);
                builder.AddComponentParameter(7, "ModalMsgText", BaseApplication.ErrorMessageText);
                builder.AddComponentParameter(8, "ModalMsgClose", EventCallback.Factory.Create<int>(this, ErrorMessageClose));
                builder.CloseComponent();
            }

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "grid-container");
            builder.AddAttribute(11, "style", GridOneColumn);

            builder.OpenElement(12, "div");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "control-caption-headline");
            // The headline joins the fixed caption, the integer cislo and " (online)". For
            // example, cislo 1234 ends the line with "1234 (online)".
            builder.AddMarkupContent(15, "Karta adresy č. ");
            builder.AddContent(16, cislo);
            builder.AddContent(17, " (online)");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(18, Spacer);

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "flex-container");

            // Each panel helper wraps its output in a region opened at the sequence number it is
            // given (21 to 26), so its inner numbering, which starts at 0, cannot clash with the
            // numbers used here. The first panel colours the name gold; passing null for the
            // second skips the style attribute entirely.
            RenderAddressPanel(builder, 21, "Obchodní název", obchNazev, "color: gold;", obchUlice, obchPSC, obchMisto, obchStat);
            RenderAddressPanel(builder, 22, "Provozovna", provozovnaNazev, null, provozovnaUlice, provozovnaPSC, provozovnaMisto, provozovnaStat);

            // Rows are passed as (label, value) tuples and drawn in the given order, with the
            // label in the 60px column and the value beside it.
            RenderLabelPanel(builder, 23, "Další údaje",
                ("IČO", ico),
                ("DIČ", dic),
                ("Účty", bankaUcty),
                ("Kód part.", kodPartnera),
                ("Zpráva", zprava));

            RenderLabelPanel(builder, 24, "Spojení",
                ("Telefon", telefon),
                ("Mobil", mobil),
                ("E-mail", email),
                ("Web", web),
                ("Adr. klíče", adrKlice));

            RenderReportsPanel(builder, 25);
            RenderNotePanel(builder, 26);

            builder.CloseElement();

            builder.AddMarkupContent(27, Spacer);
            builder.AddMarkupContent(28, "<div><div class=\"control-caption-headline\">Kontaktní osoby</div></div>" + Spacer);

            // alternate flips before each row, so the first row gets true and the class
            // "list-grid-record2", the second gets false and "list-grid-record", and so on. It is
            // reset before the branch list so both lists start with the same style.
            bool alternate = false;
            // Every person is drawn at sequence 29 in its own region, and without keys the diff
            // pairs rows by their position.
            foreach (KontaktniOsobaList osoba in kontaktniOsoby)
            {
                alternate = !alternate;
                RenderContactPerson(builder, 29, osoba, alternate);
            }

            builder.AddMarkupContent(30, Spacer);
            builder.AddMarkupContent(31, "<div><div class=\"control-caption-headline\">Provozovny</div></div>" + Spacer);

            alternate = false;
            foreach (ProvozovnaList provoz in provozovny)
            {
                alternate = !alternate;
                RenderBranch(builder, 32, provoz, alternate);
            }

            // Ends the content with a 500px-high empty paragraph below the last branch row.
            builder.AddMarkupContent(33, "<p style=\"height: 500px\"></p>");

            // These three closes match, in reverse order, the grid-container div, the modal
            // content div and the modal window div opened at the top.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Opens two nested divs, the styled panel and its grid container, using sequences 0 to 4.
        /// For that reason every caller's own content starts at 5, and each call must be followed
        /// by ClosePanel to close both divs.
        /// </summary>
        private static void OpenPanel(RenderTreeBuilder builder, string panelStyle, string gridStyle)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", panelStyle);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "grid-container");
            builder.AddAttribute(4, "style", gridStyle);
        }

        private static void ClosePanel(RenderTreeBuilder builder)
        {
            builder.CloseElement();
            builder.CloseElement();
        }

        private static void RenderAddressPanel(RenderTreeBuilder builder, int sequence, string caption, string name, string? nameStyle,
                                               string street, string postalCode, string municipality, string country)
        {
            builder.OpenRegion(sequence);
            OpenPanel(builder, PanelStyle, GridOneColumn);

            // The caption is inserted as markup through String.Format, so any tags in it become
            // elements. The data values below go through AddContent and are shown as encoded text.
            builder.AddMarkupContent(5, String.Format("<div class=\"groupbox-caption\">{0}</div>", caption));

            builder.OpenElement(6, "div");
            if (nameStyle != null)
                builder.AddAttribute(7, "style", nameStyle);
            builder.AddContent(8, name);
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddContent(10, street);
            builder.CloseElement();

            // Postal code and municipality share one line separated by a space; when both are
            // empty the line holds just the space.
            builder.OpenElement(11, "div");
            builder.AddContent(12, postalCode);
            builder.AddContent(13, " ");
            builder.AddContent(14, municipality);
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddContent(16, country);
            builder.CloseElement();

            ClosePanel(builder);
            builder.CloseRegion();
        }

        /// <summary>
        /// params lets callers pass any number of rows. With none, only the caption spanning both
        /// columns is drawn.
        /// </summary>
        private static void RenderLabelPanel(RenderTreeBuilder builder, int sequence, string caption, params (string Label, string Value)[] rows)
        {
            builder.OpenRegion(sequence);
            OpenPanel(builder, PanelStyle, GridLabelColumn);

            builder.AddMarkupContent(5, String.Format("<div class=\"groupbox-caption\" style=\"grid-column: 1 / span 2;\">{0}</div>", caption));

            foreach (var row in rows)
            {
                // Every row reuses sequences 6 to 8. The label goes in as markup and the value as
                // encoded text.
                builder.AddMarkupContent(6, String.Format("<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">{0}</div>", row.Label));
                builder.OpenElement(7, "div");
                builder.AddContent(8, row.Value);
                builder.CloseElement();
            }

            ClosePanel(builder);
            builder.CloseRegion();
        }

        /// <summary>
        /// A button is added only for each LoginInfo flag that is set, each in its own region (7 to
        /// 10), so a missing button does not shift the numbering of those after it. With no flags
        /// set, the panel shows just its caption and an empty div.
        /// </summary>
        private void RenderReportsPanel(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            OpenPanel(builder, WidePanelStyle, GridOneColumn);

            builder.AddMarkupContent(5, "<div class=\"groupbox-caption\">Přehledové sestavy</div>");

            builder.OpenElement(6, "div");

            if (BaseApplication.LoginInfo.AR_SalesReport)
                RenderReportButton(builder, 7, "Souhrn prodejů", SalesReportAdresaClick, true);

            if (BaseApplication.LoginInfo.AR_SalesCompanyProducts)
                RenderReportButton(builder, 8, "Které produkty firma odebrala?", SalesCompanyProductsClick, true);

            if (BaseApplication.LoginInfo.AR_CompanyDocuments)
                RenderReportButton(builder, 9, "Doklady vystavené / přijaté na tuto firmu", CompanyDocumentsClick, true);

            if (BaseApplication.LoginInfo.AR_GlobalSearch)
                RenderReportButton(builder, 10, "Hledání klíčového slova v dokladech této firmy", GlobalSearchClick, false);

            builder.CloseElement();

            ClosePanel(builder);
            builder.CloseRegion();
        }

        /// <summary>
        /// The handler is wrapped by EventCallback.Factory with this component as the receiver.
        /// withMargin adds a 4px right margin; only the last button, global search, is passed
        /// false.
        /// </summary>
        private void RenderReportButton(RenderTreeBuilder builder, int sequence, string text, Action onClick, bool withMargin)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "style", withMargin ? ButtonStyle + " margin-right: 4px;" : ButtonStyle);
            builder.AddAttribute(2, "class", "card-button");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddMarkupContent(4, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The note is encoded text in a div with overflow auto, so text that overflows the div
        /// scrolls inside it.
        /// </summary>
        private void RenderNotePanel(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            OpenPanel(builder, WidePanelStyle, GridOneColumn);

            builder.AddMarkupContent(5, "<div class=\"groupbox-caption\">Poznámka</div>");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "overflow: auto;");
            builder.AddContent(8, poznamka);
            builder.CloseElement();

            ClosePanel(builder);
            builder.CloseRegion();
        }

        /// <summary>
        /// Counterpart of OpenPanel for list rows. It opens the row div, whose class is chosen by
        /// alternate, and its two-column grid with sequences 0 to 4. The caller must close both
        /// divs itself.
        /// </summary>
        private static void OpenRecord(RenderTreeBuilder builder, bool alternate)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", alternate ? "list-grid-record2" : "list-grid-record");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "grid-container");
            builder.AddAttribute(4, "style", GridTwoColumns);
        }

        /// <summary>
        /// The caption spans both grid columns and is inserted as markup, not encoded text.
        /// </summary>
        private static void RenderWideCaption(RenderTreeBuilder builder, int sequence, string caption)
        {
            builder.AddMarkupContent(sequence, String.Format("<div style=\"grid-column: 1 / span 2;\" class=\"list-grid-record-small-caption\">{0}</div>", caption));
        }

        /// <summary>
        /// Wrapped in a region, so the caller passes one sequence number and the inner numbers 0 to
        /// 2 stay local.
        /// </summary>
        private static void RenderWideValue(RenderTreeBuilder builder, int sequence, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", SpanTwoColumns);
            builder.AddContent(2, value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Adds both captions first and then both values, so the two-column grid lays them out as a
        /// caption row above a value row, with phone on the left and mobile on the right.
        /// </summary>
        private static void RenderPhones(RenderTreeBuilder builder, int sequence, string phone, string mobile)
        {
            builder.OpenRegion(sequence);
            builder.AddMarkupContent(0, "<div class=\"list-grid-record-small-caption\">Telefon</div>");
            builder.AddMarkupContent(1, "<div class=\"list-grid-record-small-caption\">Mobil</div>");

            builder.OpenElement(2, "div");
            builder.AddContent(3, phone);
            builder.CloseElement();

            builder.OpenElement(4, "div");
            builder.AddContent(5, mobile);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Draws one person as name and e-mail rows spanning both columns, then phone and mobile
        /// side by side. The two CloseElement calls match the divs from OpenRecord.
        /// </summary>
        private static void RenderContactPerson(RenderTreeBuilder builder, int sequence, KontaktniOsobaList osoba, bool alternate)
        {
            builder.OpenRegion(sequence);
            OpenRecord(builder, alternate);

            RenderWideCaption(builder, 5, "Jméno a příjmení");
            RenderWideValue(builder, 6, osoba.JmenoPrijmeni);
            RenderWideCaption(builder, 7, "E-mail");
            RenderWideValue(builder, 8, osoba.Email);
            RenderPhones(builder, 9, osoba.Telefon, osoba.Mobil);

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Same layout as a contact person, plus a line joining street and municipality with a
        /// comma. When both are empty, that line shows only ", ".
        /// </summary>
        private static void RenderBranch(RenderTreeBuilder builder, int sequence, ProvozovnaList provoz, bool alternate)
        {
            builder.OpenRegion(sequence);
            OpenRecord(builder, alternate);

            RenderWideCaption(builder, 5, "Název provozovny");
            RenderWideValue(builder, 6, provoz.Nazev);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "style", SpanTwoColumns);
            builder.AddContent(9, provoz.Ulice);
            builder.AddContent(10, ", ");
            builder.AddContent(11, provoz.Misto);
            builder.CloseElement();

            RenderWideCaption(builder, 12, "E-mail");
            RenderWideValue(builder, 13, provoz.Email);
            RenderPhones(builder, 14, provoz.Telefon, provoz.Mobil);

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // pageIsReady is cleared before the base initialisation and set only after the JSON has been
            // copied into the fields.
            pageIsReady = false;
            await base.OnInitializedAsync();
            // ParseData is called only from here, so the card shows Company as it was when the
            // component initialised.
            ParseData();
            pageIsReady = true;
        }

        /// <summary>
        /// Copies values from Company into the fields by dotted paths. Arrays are read with
        /// SelectTokens and "[*]", which in Newtonsoft returns an empty sequence when the property
        /// is absent. So a company without bank accounts, address keys, contact persons or branches
        /// yields empty text or empty lists.
        /// </summary>
        private void ParseData()
        {
            cislo = BaseApplication.GetJTokenIntegerValue(Company!, "id");
            obchNazev = BaseApplication.GetJTokenStringValue(Company!, "businessAddress.name");
            obchUlice = BaseApplication.GetJTokenStringValue(Company!, "businessAddress.street");
            obchMisto = BaseApplication.GetJTokenStringValue(Company!, "businessAddress.municipality");
            obchPSC = BaseApplication.GetJTokenStringValue(Company!, "businessAddress.municipalityPostalCode.postalCode");
            obchStat = BaseApplication.GetJTokenStringValue(Company!, "businessAddress.countryName");

            provozovnaNazev = BaseApplication.GetJTokenStringValue(Company!, "deliveryAddress.name");
            provozovnaUlice = BaseApplication.GetJTokenStringValue(Company!, "deliveryAddress.street");
            provozovnaMisto = BaseApplication.GetJTokenStringValue(Company!, "deliveryAddress.municipality");
            provozovnaPSC = BaseApplication.GetJTokenStringValue(Company!, "deliveryAddress.municipalityPostalCode.postalCode");
            provozovnaStat = BaseApplication.GetJTokenStringValue(Company!, "deliveryAddress.countryName");

            ico = BaseApplication.GetJTokenStringValue(Company!, "identificationNumber");
            dic = BaseApplication.GetJTokenStringValue(Company!, "vatIdentificationNumber");

            // Reset before joining. Each account is added as "number / bank code", separated by ",
            // ": two accounts A with code X and B with code Y give "A / X, B / Y".
            bankaUcty = string.Empty;

            foreach (JToken xu in Company!.SelectTokens("bankAccounts[*]")!)
            {
                if (!string.IsNullOrEmpty(bankaUcty))
                    bankaUcty = bankaUcty + ", ";

                bankaUcty = bankaUcty + String.Format("{0} / {1}",
                                              BaseApplication.GetJTokenStringValue(xu, "accountNumber"),
                                              BaseApplication.GetJTokenStringValue(xu, "bank.code")
                                              );
            }

            kodPartnera = BaseApplication.GetJTokenStringValue(Company!, "code");
            zprava = BaseApplication.GetJTokenStringValue(Company!, "message");

            telefon = BaseApplication.GetJTokenStringValue(Company!, "phoneNumber");
            mobil = BaseApplication.GetJTokenStringValue(Company!, "mobileNumber");
            email = BaseApplication.GetJTokenStringValue(Company!, "email");
            web = BaseApplication.GetJTokenStringValue(Company!, "www");

            poznamka = BaseApplication.GetJTokenStringValue(Company!, "note");

            // Address key shortcuts are appended to adrKlice the same way, separated by ", ",
            // giving for example "K1, K2".
            foreach (JToken xu in Company!.SelectTokens("addressKeys[*]")!)
            {
                if (!string.IsNullOrEmpty(adrKlice))
                    adrKlice = adrKlice + ", ";

                adrKlice = adrKlice + BaseApplication.GetJTokenStringValue(xu, "shortCut");
            }

            // Builds the display name in four steps: the name; the surname, after a space if a
            // name is already there; titleBefore as a prefix; titleAfter as a suffix, each added
            // with a space. Name N, surname S, titleBefore T and titleAfter U give "T N S U"; a
            // surname S alone gives "S".
            foreach (JToken xu in Company!.SelectTokens("contactPersons[*]")!)
            {
                KontaktniOsobaList newOsoba = new KontaktniOsobaList();

                string txt = BaseApplication.GetJTokenStringValue(xu, "name");
                if (!string.IsNullOrEmpty(txt))
                    newOsoba.JmenoPrijmeni = txt;

                txt = BaseApplication.GetJTokenStringValue(xu, "surname");
                if (!string.IsNullOrEmpty(txt))
                {
                    if (!string.IsNullOrEmpty(newOsoba.JmenoPrijmeni))
                        newOsoba.JmenoPrijmeni += " ";

                    newOsoba.JmenoPrijmeni += txt;
                }

                txt = BaseApplication.GetJTokenStringValue(xu, "titleBefore");
                if (!string.IsNullOrEmpty(txt))
                    newOsoba.JmenoPrijmeni = String.Format("{0} {1}", txt, newOsoba.JmenoPrijmeni);

                txt = BaseApplication.GetJTokenStringValue(xu, "titleAfter");
                if (!string.IsNullOrEmpty(txt))
                    newOsoba.JmenoPrijmeni = String.Format("{0} {1}", newOsoba.JmenoPrijmeni, txt);

                newOsoba.Telefon = BaseApplication.GetJTokenStringValue(xu, "phoneNumber");
                newOsoba.Mobil = BaseApplication.GetJTokenStringValue(xu, "mobileNumber");
                newOsoba.Email = BaseApplication.GetJTokenStringValue(xu, "email");
                newOsoba.Funkce = BaseApplication.GetJTokenStringValue(xu, "position");

                kontaktniOsoby.Add(newOsoba);
            }

            // Name, street and municipality come from each branch's nested address object, while
            // phone, mobile and e-mail are read from the branch itself.
            foreach (JToken xu in Company!.SelectTokens("branches[*]")!)
            {
                ProvozovnaList newProvoz = new ProvozovnaList();

                newProvoz.Nazev = BaseApplication.GetJTokenStringValue(xu, "address.name");
                newProvoz.Ulice = BaseApplication.GetJTokenStringValue(xu, "address.street");
                newProvoz.Misto = BaseApplication.GetJTokenStringValue(xu, "address.municipality");
                newProvoz.Telefon = BaseApplication.GetJTokenStringValue(xu, "phoneNumber");
                newProvoz.Mobil = BaseApplication.GetJTokenStringValue(xu, "mobileNumber");
                newProvoz.Email = BaseApplication.GetJTokenStringValue(xu, "email");

                provozovny.Add(newProvoz);
            }
        }

        /// <summary>
        /// Checks the access flag again, even though the button is only drawn when it is set, and
        /// then the licence flag. If either fails, the matching text goes to ShowErrorMessage and
        /// the method stops without navigating.
        /// </summary>
        private void SalesReportAdresaClick()
        {
            if (!BaseApplication.LoginInfo.AR_SalesReport)
            {
                ShowErrorMessage(Common.Utils.GetAccessDeniedText());
                return;
            }

            if (!BaseApplication.LoginInfo.LicSalesReport)
            {
                ShowErrorMessage(Common.Utils.GetLicenseDeniedText());
                return;
            }

            // The name is converted to UTF-8 bytes, then Base64, then URI-escaped. Base64 output
            // can contain '+', '/' and '=', which have meaning in a query string; for example,
            // "ab+/=" is sent as "ab%2B%2F%3D".
            byte[] nazevBytes = System.Text.Encoding.UTF8.GetBytes(obchNazev);

            // The two false arguments to NavigateTo are forceLoad and replace. The target is
            // reached by client-side routing and added as a new history entry.
            navManager.NavigateTo(String.Format(
                    "/overviewreportcard?reporttype={0}&cisloadresy={1}&nazevadresy={2}",
                    0,
                    cislo,
                    Uri.EscapeDataString(System.Convert.ToBase64String(nazevBytes))),
                    false,
                    false);
        }


        /// <summary>
        /// Same checks and URL as SalesReportAdresaClick, using its own access and licence flags
        /// and reporttype 8.
        /// </summary>
        private void SalesCompanyProductsClick()
        {
            if (!BaseApplication.LoginInfo.AR_SalesCompanyProducts)
            {
                ShowErrorMessage(Common.Utils.GetAccessDeniedText());
                return;
            }

            if (!BaseApplication.LoginInfo.LicSalesCompanyProducts)
            {
                ShowErrorMessage(Common.Utils.GetLicenseDeniedText());
                return;
            }

            byte[] nazevBytes = System.Text.Encoding.UTF8.GetBytes(obchNazev);

            navManager.NavigateTo(String.Format(
                    "/overviewreportcard?reporttype={0}&cisloadresy={1}&nazevadresy={2}",
                    8,
                    cislo,
                    Uri.EscapeDataString(System.Convert.ToBase64String(nazevBytes))),
                    false,
                    false);
        }

        /// <summary>
        /// Same pattern with the company-documents flags and reporttype 9.
        /// </summary>
        private void CompanyDocumentsClick()
        {
            if (!BaseApplication.LoginInfo.AR_CompanyDocuments)
            {
                ShowErrorMessage(Common.Utils.GetAccessDeniedText());
                return;
            }

            if (!BaseApplication.LoginInfo.LicCompanyDocuments)
            {
                ShowErrorMessage(Common.Utils.GetLicenseDeniedText());
                return;
            }

            byte[] nazevBytes = System.Text.Encoding.UTF8.GetBytes(obchNazev);

            navManager.NavigateTo(String.Format(
                    "/overviewreportcard?reporttype={0}&cisloadresy={1}&nazevadresy={2}",
                    9,
                    cislo,
                    Uri.EscapeDataString(System.Convert.ToBase64String(nazevBytes))),
                    false,
                    false);
        }

        /// <summary>
        /// Same pattern with the global-search flags and reporttype 10.
        /// </summary>
        private void GlobalSearchClick()
        {
            if (!BaseApplication.LoginInfo.AR_GlobalSearch)
            {
                ShowErrorMessage(Common.Utils.GetAccessDeniedText());
                return;
            }

            if (!BaseApplication.LoginInfo.LicGlobalSearch)
            {
                ShowErrorMessage(Common.Utils.GetLicenseDeniedText());
                return;
            }

            byte[] nazevBytes = System.Text.Encoding.UTF8.GetBytes(obchNazev);

            navManager.NavigateTo(String.Format(
                    "/overviewreportcard?reporttype={0}&cisloadresy={1}&nazevadresy={2}",
                    10,
                    cislo,
                    Uri.EscapeDataString(System.Convert.ToBase64String(nazevBytes))),
                    false,
                    false);
        }

        /// <summary>
        /// Clearing the shared text makes BuildRenderTree skip the ModalMsg block, and
        /// StateHasChanged requests the render that removes it.
        /// </summary>
        private void ErrorMessageClose()
        {
            BaseApplication.ErrorMessageText = string.Empty;
            StateHasChanged();
            return;
        }

    }
}
