/*
 * Renders and drives an admin-only card that creates, edits or deletes one application user:
 * identity, access rights and per-agenda basket settings. On init the page checks module and admin
 * status, loads the user through the API in edit mode and copies every field into bindable
 * properties. The properties are edited through the hand-built render tree, then written back onto
 * a User object when the main button bar reports a click. Settings that depend on the selected
 * agenda are read from and merged into the user's OtherSettings text under a section named after
 * that agenda. Deletion needs two presses, and the agenda filter is filled from the Money S3 API.
 */
using MiniFrameS3.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Data.Sqlite;
using System.Data;
using Newtonsoft.Json;
using System.Net.Http.Json;

namespace MiniFrameS3.Components.Pages
{
    /// <summary>
    /// The page is reached at /usercard; the id query value selects edit mode, and an id of 0 or no
    /// id selects the new-user card.
    /// </summary>
    [Route("/usercard")]
    public class UserCard : MiniFrameS3.Components.Shared.BaseAppPage
    {
        /// <summary>
        /// Empty grid cell spanning both columns of the two-column form grid, used as vertical
        /// spacing between blocks.
        /// </summary>
        private const string SpacerMarkup = "<div style=\"grid-column: 1 / span 2; height:8px;\"></div>";
        /// <summary>
        /// Dashed horizontal rule spanning both grid columns, used to split the access-right
        /// checkboxes into groups.
        /// </summary>
        private const string SeparatorMarkup = "<div style=\"grid-column: 1 / span 2; border-width: 1px; border-style: none none dashed none;margin: 8px 0px 0px 0px;color: dimgray;\"></div>";

        /// <summary>
        /// Used to call the page's OnScrollEvent script and, through the captured element
        /// reference, to focus the name field.
        /// </summary>
        [Inject]
        private IJSRuntime JsRuntime { get; set; }
        /// <summary>
        /// Filled by AddElementReferenceCapture while the name input renders, so it is only valid
        /// after a render that drew the form.
        /// </summary>
        private ElementReference userNameInput;

        [Inject]
        private NavigationManager navManager { get; set; }

        /// <summary>
        /// Bound from the "id" query string; OnInitializedAsync maps 0 to NewUserCard and any other
        /// value to EditUserCard.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "id")]
        public int ID { get; set; } = 0;

        public string LoginName { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;

        public bool IsAdmin { get; set; } = false;

        public bool IsBlocked { get; set; } = false;

        /// <summary>
        /// Agenda filter text that SelectAgenda receives and that SelectAgendaAction replaces; it
        /// is saved to the user unchanged.
        /// </summary>
        public string VisibleAgendasIDs { get; set; } = string.Empty;

        /// <summary>
        /// Copied from the loaded user for display state only; SaveCurrentUser does not write it
        /// back onto the user.
        /// </summary>
        public string LastAgendaID { get; set; } = string.Empty;

        public string LastAgendaName { get; set; } = string.Empty;

        /// <summary>
        /// All access-right flags start true, so a new user is created with every right granted
        /// unless boxes are cleared.
        /// </summary>
        public bool AR_SkladoveZasoby { get; set; } = true;

        public bool AR_AdresarFirem { get; set; } = true;

        public bool AR_FakturyVystavene { get; set; } = true;

        public bool AR_FakturyPrijate { get; set; } = true;

        public bool AR_Kosik { get; set; } = true;

        public bool AR_SalesReport { get; set; } = true;

        public bool AR_Prodejky { get; set; } = true;

        public bool AR_ObjednavkyPrijate { get; set; } = true;

        public bool AR_ObjednavkyVystavene { get; set; } = true;

        public bool AR_DodaciListyPrijate { get; set; } = true;

        public bool AR_DodaciListyVystavene { get; set; } = true;

        public bool AR_NabidkyPrijate { get; set; } = true;

        public bool AR_NabidkyVystavene { get; set; } = true;

        public bool AR_PoptavkyPrijate { get; set; } = true;

        public bool AR_PoptavkyVystavene { get; set; } = true;

        public bool AR_PorizovaciCeny { get; set; } = true;

        public bool AR_CompanyProfit { get; set; } = true;

        public bool AR_TurnoverCustomers { get; set; } = true;

        public bool AR_Debtors { get; set; } = true;

        public bool AR_Creditors { get; set; } = true;

        public bool AR_InvoicesDue { get; set; } = true;

        public bool AR_CashBankState { get; set; } = true;

        public bool AR_GlobalAction { get; set; } = true;

        public bool AR_SalesCompanyProducts { get; set; } = true;

        public bool AR_MzdoveDoklady { get; set; } = true;

        public bool AR_CompanyDocuments { get; set; } = true;

        public bool AR_GlobalSearch { get; set; } = true;

        /// <summary>
        /// Semicolon-separated order type codes; SaveCurrentUser upper-cases, trims and validates
        /// them before storing them per agenda.
        /// </summary>
        public string MoneyTypyOP { get; set; } = string.Empty;

        /// <summary>
        /// Stored per agenda in OtherSettings and written only when an agenda is selected.
        /// </summary>
        public string KosikVSTemplate { get; set; } = string.Empty;
        /// <summary>
        /// Padding width for the counter; the default of 5 matches the ReadInteger default and lies
        /// inside the 3 to 5 range SaveCurrentUser enforces.
        /// </summary>
        public int KosikVSPocetMist { get; set; } = 5;

        public bool KosikVSNulovatRokCitac { get; set; } = true;

        /// <summary>
        /// Serialized settings text of the edited user; agenda-specific values are merged into it
        /// on save, and other content is carried through.
        /// </summary>
        public string OtherSettings { get; set; } = string.Empty;

        /// <summary>
        /// Null for a new user until SaveCurrentUser creates one; in edit mode it holds the server
        /// copy, so fields not shown on the card keep their values.
        /// </summary>
        private MiniFrameS3.Components.Shared.User currentUser;

        private bool isNew = false;

        /// <summary>
        /// First Delete press only sets this flag and shows the warning; the second press with the
        /// flag set performs the delete.
        /// </summary>
        private bool showDeleteWarning = false;

        /// <summary>
        /// Shows the SelectAgenda picker; set after the agenda list loads and cleared by
        /// SelectAgendaAction.
        /// </summary>
        private bool showSeznamAgend = false;


        private List<Components.Shared.Agenda> seznamAgendList;

        /// <summary>
        /// True when the logged-in admin has no agenda selected; the per-agenda fields are then
        /// read-only and are not saved.
        /// </summary>
        private bool isSelectedAgendaEmpty;

        /// <summary>
        /// The login e-mail can be typed only on a new card; for an existing user it is read-only
        /// and greyed.
        /// </summary>
        private bool loginNameisReadOnly
        {
            get
            {
                return !isNew;
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        /// rows built by the helper methods sit in regions and number their own frames from 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The button bar component is rendered even before the page is ready, so
            // MainButtonClick can receive its clicks from the start.
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();
            // Until OnInitializedAsync finishes loading, only the button bar is drawn and the form
            // is skipped.
            if (!pageIsReady)
            {
                return;
            }
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");
            // Shown after the first Delete press and left visible, warning that the operation
            // cannot be undone.
            if (showDeleteWarning)
            {
                builder.AddMarkupContent(5, "<div class=\"grid-container\" style=\"display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;\"><div class=\"card-info-panel\" style=\"background-color: darkred;\">Varování: jedná se o nevratnou operaci. Chcete-li pokračovat, klepněte znovu na [Smazat].</div></div>");
            }
            // The picker is drawn above the form and gets the current filter so it can show
            // existing selections.
            if (showSeznamAgend)
            {
                builder.OpenComponent<SelectAgenda>(6);
                builder.AddComponentParameter(7, "SeznamAgend", seznamAgendList);
                builder.AddComponentParameter(8, "VisibleAgendasIDs", VisibleAgendasIDs);
                builder.AddComponentParameter(9, "SelectAgendaAction", EventCallback.Factory.Create<string>(this, SelectAgendaAction));
                builder.CloseComponent();
            }
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "grid-container");
            builder.AddAttribute(12, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto auto; grid-template-rows: auto;");
            builder.AddMarkupContent(13, SpacerMarkup + HeadlineMarkup("Identifikace uživatele") + SpacerMarkup);

            // OpenInputRow leaves the input element open, so the attributes below, numbered from 8
            // within the row's region, land on that input.
            OpenInputRow(builder, 14, "username", "Příjmení a jméno");
            builder.AddAttribute(8, "style", "max-width: 650px;");
            builder.AddAttribute(9, "maxlength", "255");
            builder.AddAttribute(10, "value", BindConverter.FormatValue(UserName));
            builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, value => UserName = value, UserName));
            builder.SetUpdatesAttributeName("value");
            // Captures the input so OnAfterRender can focus it on a new card.
            builder.AddElementReferenceCapture(12, reference => userNameInput = reference);
            CloseInputRow(builder);

            builder.AddMarkupContent(15, SpacerMarkup);

            // For an existing user the login field gets a silver background on top of the shared
            // width style.
            string loginNameStyle = "max-width: 650px;";
            if (loginNameisReadOnly)
            {
                loginNameStyle += "background-color: silver;";
            }
            OpenInputRow(builder, 16, "loginname", "Přihlašovací e-mail");
            builder.AddAttribute(8, "style", loginNameStyle);
            builder.AddAttribute(9, "maxlength", "255");
            // Blazor renders a true boolean value as the readonly attribute and omits it when
            // false, so new cards stay editable.
            builder.AddAttribute(10, "readonly", loginNameisReadOnly);
            builder.AddAttribute(11, "value", BindConverter.FormatValue(LoginName));
            builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, value => LoginName = value, LoginName));
            builder.SetUpdatesAttributeName("value");
            CloseInputRow(builder);

            builder.AddMarkupContent(17, SpacerMarkup + HeadlineMarkup("Přístupová práva") + SpacerMarkup);
            AddCheckBox(builder, 18, "isadmin", "administrátor *", IsAdmin, value => IsAdmin = value);
            AddCheckBox(builder, 19, "isblocked", "účet je zablokován", IsBlocked, value => IsBlocked = value);
            builder.AddMarkupContent(20, SpacerMarkup + "<div style=\"grid-column: 1 / span 2;\">* administrátor může upravovat seznam uživatelů a měnit nastavení aplikace</div>" + SpacerMarkup);

            // Wrapper div keeps the button in its own grid cell; the click loads agendas from
            // Money S3 before showing the picker.
            builder.OpenElement(21, "div");
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "style", "background-color: #0086b3;max-width: 200px;");
            builder.AddAttribute(24, "class", "card-button");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VisibleAgendasClick));
            builder.AddContent(26, "Filtr agend Money S3");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(27, SpacerMarkup);
            // Each checkbox gets its own region sequence, so rows can be added or removed without
            // renumbering the others.
            AddCheckBox(builder, 28, "ar_skladovezasoby", "skladové zásoby", AR_SkladoveZasoby, value => AR_SkladoveZasoby = value);
            AddCheckBox(builder, 29, "ar_adresarfirem", "adresář firem", AR_AdresarFirem, value => AR_AdresarFirem = value);
            AddCheckBox(builder, 30, "ar_fakturyvystavene", "faktury vystavené", AR_FakturyVystavene, value => AR_FakturyVystavene = value);
            AddCheckBox(builder, 31, "ar_fakturyprijate", "faktury přijaté", AR_FakturyPrijate, value => AR_FakturyPrijate = value);
            AddCheckBox(builder, 32, "ar_objednavkyvystavene", "objednávky vystavené", AR_ObjednavkyVystavene, value => AR_ObjednavkyVystavene = value);
            AddCheckBox(builder, 33, "ar_objednavkyprijate", "objednávky přijaté", AR_ObjednavkyPrijate, value => AR_ObjednavkyPrijate = value);
            AddCheckBox(builder, 34, "ar_dodacilistyvystavene", "dodací listy vystavené", AR_DodaciListyVystavene, value => AR_DodaciListyVystavene = value);
            AddCheckBox(builder, 35, "ar_dodacilistyprijate", "dodací listy přijaté", AR_DodaciListyPrijate, value => AR_DodaciListyPrijate = value);
            AddCheckBox(builder, 36, "ar_nabidkyvystavene", "nabídky vystavené", AR_NabidkyVystavene, value => AR_NabidkyVystavene = value);
            AddCheckBox(builder, 37, "ar_nabidkyprijate", "nabídky přijaté", AR_NabidkyPrijate, value => AR_NabidkyPrijate = value);
            AddCheckBox(builder, 38, "ar_poptavkyvystavene", "poptávky vystavené", AR_PoptavkyVystavene, value => AR_PoptavkyVystavene = value);
            AddCheckBox(builder, 39, "ar_poptavkyprijate", "poptávky přijaté", AR_PoptavkyPrijate, value => AR_PoptavkyPrijate = value);
            AddCheckBox(builder, 40, "ar_prodejky", "prodejky", AR_Prodejky, value => AR_Prodejky = value);
            // The empty div fills the second column of the last row so the separator starts on a
            // fresh row.
            builder.AddMarkupContent(41, "<div></div>" + SeparatorMarkup);

            AddCheckBox(builder, 42, "ar_kosik", "funkce košíku", AR_Kosik, value => AR_Kosik = value);
            AddCheckBox(builder, 43, "ar_porizovaciceny", "zobrazení pořizovacích cen", AR_PorizovaciCeny, value => AR_PorizovaciCeny = value);
            // The longer caption spans both columns instead of taking one cell of the two-column
            // layout.
            AddCheckBox(builder, 44, "ar_mzdovedoklady", "umožnit načítání mzdových dokladů v přehledových sestavách", AR_MzdoveDoklady, value => AR_MzdoveDoklady = value, "grid-column: 1 / span 2;padding-top: 12px;");
            builder.AddMarkupContent(45, SeparatorMarkup);

            AddCheckBox(builder, 46, "ar_salesreport", "souhrn prodejů", AR_SalesReport, value => AR_SalesReport = value);
            AddCheckBox(builder, 47, "ar_companyprofit", "zisk firmy", AR_CompanyProfit, value => AR_CompanyProfit = value);
            AddCheckBox(builder, 48, "ar_turnovercustomers", "obraty odběratelů", AR_TurnoverCustomers, value => AR_TurnoverCustomers = value);
            AddCheckBox(builder, 49, "ar_debtors", "dlužníci", AR_Debtors, value => AR_Debtors = value);
            AddCheckBox(builder, 50, "ar_creditors", "věřitelé", AR_Creditors, value => AR_Creditors = value);
            AddCheckBox(builder, 51, "ar_invoicesdue", "blížící se splatnosti", AR_InvoicesDue, value => AR_InvoicesDue = value);
            AddCheckBox(builder, 52, "ar_cashbankstate", "stav bank. účtů a pokladen", AR_CashBankState, value => AR_CashBankState = value);
            AddCheckBox(builder, 53, "ar_globalaction", "poslední aktivity uživatelů", AR_GlobalAction, value => AR_GlobalAction = value);
            AddCheckBox(builder, 54, "ar_salescompanyproducts", "prodej produktů vybrané firmě", AR_SalesCompanyProducts, value => AR_SalesCompanyProducts = value);
            AddCheckBox(builder, 55, "ar_companydocuments", "výpis dokladů vybrané firmy", AR_CompanyDocuments, value => AR_CompanyDocuments = value);
            AddCheckBox(builder, 56, "ar_globalsearch", "hledání v Money podle klíčového slova", AR_GlobalSearch, value => AR_GlobalSearch = value);

            builder.AddMarkupContent(57, "<div></div>" + SpacerMarkup + HeadlineMarkup("Uživatelská konfigurace") + SpacerMarkup + NoteMarkup("Uživatelská konfigurace se váže na aktuálně vybranou agendu."));
            // Extra note telling the admin to select an agenda first; the fields below are then
            // read-only.
            if (isSelectedAgendaEmpty)
            {
                builder.AddMarkupContent(58, NoteMarkup("Chcete-li nastavovat tyto hodnoty, vyberte nejprve v hlavním modulu agendu."));
            }
            builder.AddMarkupContent(59, SpacerMarkup);

            OpenInputRow(builder, 60, "moneytypyop", "Povolené typy objednávek přijatých **");
            builder.AddAttribute(8, "style", "max-width: 650px;");
            // Per-agenda fields are locked when no agenda is selected, because SaveCurrentUser
            // skips writing them in that case.
            builder.AddAttribute(9, "readonly", isSelectedAgendaEmpty);
            builder.AddAttribute(10, "maxlength", "255");
            builder.AddAttribute(11, "value", BindConverter.FormatValue(MoneyTypyOP));
            builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, value => MoneyTypyOP = value, MoneyTypyOP));
            builder.SetUpdatesAttributeName("value");
            CloseInputRow(builder);

            builder.AddMarkupContent(61, SpacerMarkup + NoteMarkup("** zadejte zkratku typu, který se použije pro import objednávky do Money S3, pokud tento uživatel vloží produkty do košíku (jestliže chcete umožnit uživateli výběr z více typů, oddělte zde jejich zkratky středníkem). Pokud uživatel funkci \"Košík\" nebude používat, toto políčko vyplňovat nemusíte. <i>Pozn.: zkratku typu zjistíte v Money S3 volbou Obchod > Typy dokladů > Typy objednávek přijatých). Pokud je seznam typů v Money prázdný, tlačítkem [Přidat] si nejprve založte nový typ a uvnitř typu vyberte vhodnou číselnou řadu (pozor, číselná řada je povinná hodnota).</i>") + SpacerMarkup);

            OpenInputRow(builder, 62, "kosikvstemplate", "Maska pro generování var. symbolu (VS) ***");
            builder.AddAttribute(8, "style", "max-width: 650px;");
            builder.AddAttribute(9, "readonly", isSelectedAgendaEmpty);
            builder.AddAttribute(10, "maxlength", "255");
            builder.AddAttribute(11, "value", BindConverter.FormatValue(KosikVSTemplate));
            builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, value => KosikVSTemplate = value, KosikVSTemplate));
            builder.SetUpdatesAttributeName("value");
            CloseInputRow(builder);

            builder.AddMarkupContent(63, SpacerMarkup + NoteMarkup("*** pokud bude uživatel využívat funkci Košík, můžete zde nastavit masku pro automatické generování Variabilního symbolu. Povolené proměnné: %RR% = aktuální rok v dvoumístném formátu %RRRR% = aktuální rok ve čtyřmístném formátu %C% = čítač, který se automaticky zvyšuje o jedničku (startovací hodnotu čítače si může každý uživatel upravit sám v modulu Nastavení aplikace)") + SpacerMarkup);

            OpenInputRow(builder, 64, "kosikvspocetmist", "Počet míst pro zarovnání čítače VS");
            builder.AddAttribute(8, "style", "max-width: 50px;");
            builder.AddAttribute(9, "inputmode", "numeric");
            builder.AddAttribute(10, "readonly", isSelectedAgendaEmpty);
            // Single character keeps input to one digit; the 3 to 5 range itself is checked only
            // in SaveCurrentUser.
            builder.AddAttribute(11, "maxlength", "1");
            builder.AddAttribute(12, "value", BindConverter.FormatValue(KosikVSPocetMist));
            // This row adds one more attribute than the text rows, so its binder and value are
            // numbered 12 and 13.
            builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, value => KosikVSPocetMist = value, KosikVSPocetMist));
            builder.SetUpdatesAttributeName("value");
            CloseInputRow(builder);

            builder.AddMarkupContent(65, SpacerMarkup);
            AddCheckBox(builder, 66, "kosikvsnulovatrokcitac", "na začátku roku vynulovat čítač VS", KosikVSNulovatRokCitac, value => KosikVSNulovatRokCitac = value);
            // Closes the grid-container div opened before the first headline.
            builder.CloseElement();

            // The last CloseElement closes the working-container div opened at the top of the
            // form.
            builder.AddMarkupContent(67, "<p><div class=\"module-info-panel\"><div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div><div class=\"module-info-panel-text\">Upozornění: změna přístupových práv a nastavení se projeví až po odhlášení a opětovném přihlášení uživatele.</div></div></p><p style=\"height: 200px\"></p>");
            builder.CloseElement();
        }

        /// <summary>
        /// The caption is placed into the markup string as is, so it may hold HTML and is not
        /// encoded.
        /// </summary>
        private static string HeadlineMarkup(string caption)
        {
            return "<div style=\"grid-column: 1 / span 2\"><div class=\"control-caption-headline\">" + caption + "</div></div>";
        }

        /// <summary>
        /// Text is inserted as raw markup, which the notes rely on for their italic parts.
        /// </summary>
        private static string NoteMarkup(string text)
        {
            return "<div style=\"margin-top: 8px;grid-column: 1 / span 2;\">" + text + "</div>";
        }

        /// <summary>
        /// Opens a region, a full-width row, the caption label, a wrapper div and a text input, and
        /// leaves the input open so the caller can add attributes from sequence 8 onward; it must
        /// be paired with CloseInputRow.
        /// </summary>
        private void OpenInputRow(RenderTreeBuilder builder, int sequence, string id, string caption)
        {
            // The region gives the row its own sequence space, so several rows can reuse 0 to 13
            // without clashing.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "grid-column: 1 / span 2");
            builder.AddMarkupContent(2, "<div class=\"control-caption\"><label for=\"" + id + "\">" + caption + "</label></div>");
            builder.OpenElement(3, "div");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "text");
            builder.AddAttribute(6, "autocomplete", "off");
            builder.AddAttribute(7, "id", id);
        }

        /// <summary>
        /// Closes the input, its wrapper div and the row div, then the region, in that order; fewer
        /// closes would leave later content nested inside the input.
        /// </summary>
        private static void CloseInputRow(RenderTreeBuilder builder)
        {
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Emits one checkbox with a clickable label inside a region; the setter lambda updates the
        /// matching property when the box changes.
        /// </summary>
        private void AddCheckBox(RenderTreeBuilder builder, int sequence, string id, string caption, bool value, Action<bool> setter, string style = "padding-top: 12px;")
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", style);
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "checkbox");
            builder.AddAttribute(4, "id", id);
            builder.AddAttribute(5, "style", "width:15px; height: 15px;");
            // BindConverter formats the bool for the checked attribute, and
            // SetUpdatesAttributeName lets Blazor keep it in sync with what the browser changed.
            builder.AddAttribute(6, "checked", BindConverter.FormatValue(value));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(8, " ");
            builder.AddMarkupContent(9, "<label for=\"" + id + "\" style=\"cursor: pointer;\">" + caption + "</label>");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// pageIsReady is cleared first so renders that happen during the awaits below draw only
        /// the button bar.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            pageIsReady = false;
            await base.OnInitializedAsync();
            // SetModule gets the mode picked from ID; if it refuses the module, initialization
            // stops and the form is never shown.
            if (!SetModule(ID == 0 ? AppModuleTypeEnum.NewUserCard : AppModuleTypeEnum.EditUserCard))
            {
                return;
            }
            // Users without admin rights are sent to the main panel, and the page stays not ready.
            if (!BaseApplication.LoginInfo.IsAdmin)
            {
                //pokus o navigaci na usercard bez titulu admin
                navManager.NavigateTo("/mainpanel");
                return;
            }
            // Per-agenda values are tied to the logged-in admin's selected agenda, not to the
            // edited user's last agenda.
            isSelectedAgendaEmpty = string.IsNullOrEmpty(BaseApplication.LoginInfo.LastAgendaID);
            // Only edit mode loads from the API; a new card keeps the property initializers as its
            // defaults.
            if (BaseApplication.AppModuleType == AppModuleTypeEnum.EditUserCard)
            {
                await LoadCurrentUser();
            }
            // isNew is set after loading, so the copying below runs only for edit mode, where
            // LoadCurrentUser has filled currentUser.
            isNew = (BaseApplication.AppModuleType == AppModuleTypeEnum.NewUserCard);
            if (!isNew)
            {
                LoginName = currentUser.LoginName;
                UserName = currentUser.UserName;
                IsAdmin = currentUser.IsAdmin;
                IsBlocked = currentUser.IsBlocked;
                VisibleAgendasIDs = currentUser.VisibleAgendasIDs;
                LastAgendaID = currentUser.LastAgendaID;
                LastAgendaName = currentUser.LastAgendaName;
                AR_SkladoveZasoby = currentUser.AR_SkladoveZasoby;
                AR_AdresarFirem = currentUser.AR_AdresarFirem;
                AR_FakturyVystavene = currentUser.AR_FakturyVystavene;
                AR_FakturyPrijate = currentUser.AR_FakturyPrijate;
                AR_Kosik = currentUser.AR_Kosik;
                AR_SalesReport = currentUser.AR_SalesReport;
                AR_Prodejky = currentUser.AR_Prodejky;
                AR_ObjednavkyPrijate = currentUser.AR_ObjednavkyPrijate;
                AR_ObjednavkyVystavene = currentUser.AR_ObjednavkyVystavene;
                AR_DodaciListyPrijate = currentUser.AR_DodaciListyPrijate;
                AR_DodaciListyVystavene = currentUser.AR_DodaciListyVystavene;
                AR_NabidkyPrijate = currentUser.AR_NabidkyPrijate;
                AR_NabidkyVystavene = currentUser.AR_NabidkyVystavene;
                AR_PoptavkyPrijate = currentUser.AR_PoptavkyPrijate;
                AR_PoptavkyVystavene = currentUser.AR_PoptavkyVystavene;
                AR_PorizovaciCeny = currentUser.AR_PorizovaciCeny;
                AR_CompanyProfit = currentUser.AR_CompanyProfit;
                AR_TurnoverCustomers = currentUser.AR_TurnoverCustomers;
                AR_Debtors = currentUser.AR_Debtors;
                AR_Creditors = currentUser.AR_Creditors;
                AR_InvoicesDue = currentUser.AR_InvoicesDue;
                AR_CashBankState = currentUser.AR_CashBankState;
                AR_GlobalAction = currentUser.AR_GlobalAction;
                AR_SalesCompanyProducts = currentUser.AR_SalesCompanyProducts;
                AR_MzdoveDoklady = currentUser.AR_MzdoveDoklady;
                AR_CompanyDocuments = currentUser.AR_CompanyDocuments;
                AR_GlobalSearch = currentUser.AR_GlobalSearch;

                OtherSettings = currentUser.OtherSettings;

                // Each value is read from the section "agenda_" plus the selected agenda ID, with
                // defaults equal to the property initializers; e.g. agenda ID 7 reads section
                // agenda_7.
                SimpleSettings Settings = new SimpleSettings(OtherSettings);

                MoneyTypyOP = Settings.ReadString(string.Format("agenda_{0}", BaseApplication.LoginInfo.LastAgendaID), "MoneyTypyOP", string.Empty);

                KosikVSTemplate = Settings.ReadString(string.Format("agenda_{0}", BaseApplication.LoginInfo.LastAgendaID), "KosikVSTemplate", string.Empty);
                KosikVSPocetMist = Settings.ReadInteger(string.Format("agenda_{0}", BaseApplication.LoginInfo.LastAgendaID), "KosikVSPocetMist", 5);
                KosikVSNulovatRokCitac = Settings.ReadBool(string.Format("agenda_{0}", BaseApplication.LoginInfo.LastAgendaID), "KosikVSNulovatRokCitac", true);

                // The settings object is closed after reading; its content lives on in
                // OtherSettings, which is reparsed on save.
                Settings.Close();
                Settings = null;
            }
            pageIsReady = true;

            // The script call is started without awaiting, so initialization does not wait on the
            // browser.
            _ = JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }

        /// <summary>
        /// Sends a User carrying only the ID as the request, and on a response replaces currentUser
        /// with the deserialized server copy.
        /// </summary>
        private async Task<bool> LoadCurrentUser()
        {
            currentUser = new MiniFrameS3.Components.Shared.User();
            currentUser.ID = ID;

            APIDataContraction contraction = new APIDataContraction();
            contraction.Action = ActionAPIType.GetUzivatel;
            contraction.SleepSeconds = 2;
            // The request body is the serialized stub user, so the server sees just the ID and
            // defaults.
            contraction.RequestJSONData = Newtonsoft.Json.JsonConvert.SerializeObject(currentUser);
            // Set before the call so an error message would send the admin back to the user list;
            // cleared again once a response arrives.
            BaseApplication.NavigateURLAfterErrorMessageText = "/userlist";
            await CallGetAPIData(contraction);
            // With no response currentUser stays the stub, so OnInitializedAsync then copies that
            // stub's default values.
            if (this.APIResponse != null)
            {
                BaseApplication.NavigateURLAfterErrorMessageText = string.Empty;
                currentUser = Newtonsoft.Json.JsonConvert.DeserializeObject<MiniFrameS3.Components.Shared.User>(this.APIResponse.Data);
                this.StateHasChanged();
            }
            // Returns true whatever the API outcome; callers learn of failure only through
            // APIResponse.
            return true;
        }

        /// <summary>
        /// Validates input, copies the properties onto currentUser, merges per-agenda settings,
        /// then adds or updates the user through the API; returns true only when a response
        /// arrives, which lets MainButtonClick leave the page.
        /// </summary>
        public async Task<bool> SaveCurrentUser()
        {
            bool Result = false;

            // Normalizes the code list: e.g. " ab ; ;cd" is upper-cased, split on ';', each part
            // trimmed, blanks dropped, giving "AB;CD".
            if (!string.IsNullOrEmpty(MoneyTypyOP))
            {
                MoneyTypyOP = MoneyTypyOP.ToUpper();
                string z = string.Empty;
                string y = string.Empty;
                foreach (string x in MoneyTypyOP.Split(';'))
                {
                    z = x.Trim();
                    // A trimmed code longer than 10 characters stops the save with a message and
                    // returns false before anything is sent.
                    if (z.Length > 10)
                    {
                        ShowAnyMessage(string.Format("Zkratka typu objednávky {0} má více jak 10 znaků, opravte zkratku na validní hodnotu.", z));
                        return Result;
                    }
                    if (!string.IsNullOrEmpty(z))
                    {
                        if (!string.IsNullOrEmpty(y))
                        {
                            y = y + ";";
                        }
                        y = y + z;
                    }
                }
                // Rebuilt list without empty entries; an input of only separators becomes an empty
                // string.
                MoneyTypyOP = y;
            }

            // Checked on every save, even when no agenda is selected; the default 5 passes, while
            // 1, 2 or 6 to 9 stop the save.
            if (KosikVSPocetMist < 3 || KosikVSPocetMist > 5)
            {
                ShowAnyMessage("Povolená hodnota pro kolonku \"Počet míst pro zarovnání čítače VS\" je 3 až 5.");
                return Result;
            }

            // Cleared so an API error on save keeps the admin on this card instead of redirecting.
            BaseApplication.NavigateURLAfterErrorMessageText = string.Empty;

            // A new card builds a fresh User; edit mode updates the loaded object so its ID and
            // any fields not on the card are kept.
            if (isNew)
            {
                currentUser = new MiniFrameS3.Components.Shared.User();
            }
            currentUser.LoginName = LoginName;
            currentUser.UserName = UserName;
            currentUser.IsAdmin = IsAdmin;
            currentUser.IsBlocked = IsBlocked;
            currentUser.VisibleAgendasIDs = VisibleAgendasIDs;

            currentUser.AR_SkladoveZasoby = AR_SkladoveZasoby;
            currentUser.AR_AdresarFirem = AR_AdresarFirem;
            currentUser.AR_FakturyVystavene = AR_FakturyVystavene;
            currentUser.AR_FakturyPrijate = AR_FakturyPrijate;
            currentUser.AR_Kosik = AR_Kosik;
            currentUser.AR_SalesReport = AR_SalesReport;
            currentUser.AR_Prodejky = AR_Prodejky;
            currentUser.AR_ObjednavkyPrijate = AR_ObjednavkyPrijate;
            currentUser.AR_ObjednavkyVystavene = AR_ObjednavkyVystavene;
            currentUser.AR_DodaciListyPrijate = AR_DodaciListyPrijate;
            currentUser.AR_DodaciListyVystavene = AR_DodaciListyVystavene;
            currentUser.AR_NabidkyPrijate = AR_NabidkyPrijate;
            currentUser.AR_NabidkyVystavene = AR_NabidkyVystavene;
            currentUser.AR_PoptavkyPrijate = AR_PoptavkyPrijate;
            currentUser.AR_PoptavkyVystavene = AR_PoptavkyVystavene;
            currentUser.AR_PorizovaciCeny = AR_PorizovaciCeny;
            currentUser.AR_CompanyProfit = AR_CompanyProfit;
            currentUser.AR_TurnoverCustomers = AR_TurnoverCustomers;
            currentUser.AR_Debtors = AR_Debtors;
            currentUser.AR_Creditors = AR_Creditors;
            currentUser.AR_InvoicesDue = AR_InvoicesDue;
            currentUser.AR_CashBankState = AR_CashBankState;
            currentUser.AR_GlobalAction = AR_GlobalAction;
            currentUser.AR_SalesCompanyProducts = AR_SalesCompanyProducts;
            currentUser.AR_MzdoveDoklady = AR_MzdoveDoklady;
            currentUser.AR_CompanyDocuments = AR_CompanyDocuments;
            currentUser.AR_GlobalSearch = AR_GlobalSearch;

            // Per-agenda values are merged only when an agenda is selected; otherwise
            // OtherSettings is sent back unchanged, or empty for a new user.
            if (!isSelectedAgendaEmpty)
            {
                // Parses the current settings text so writing these keys leaves other sections in
                // place.
                SimpleSettings Settings = new SimpleSettings(OtherSettings);

                Settings.WriteString(string.Format("agenda_{0}", BaseApplication.LoginInfo.LastAgendaID), "MoneyTypyOP", MoneyTypyOP);

                Settings.WriteString(string.Format("agenda_{0}", BaseApplication.LoginInfo.LastAgendaID), "KosikVSTemplate", KosikVSTemplate);
                Settings.WriteInteger(string.Format("agenda_{0}", BaseApplication.LoginInfo.LastAgendaID), "KosikVSPocetMist", KosikVSPocetMist);
                Settings.WriteBool(string.Format("agenda_{0}", BaseApplication.LoginInfo.LastAgendaID), "KosikVSNulovatRokCitac", KosikVSNulovatRokCitac);

                // Save must run before reading OutputString so the written values appear in the
                // new settings text.
                Settings.Save();
                OtherSettings = Settings.OutputString;

                Settings.Close();
                Settings = null;
            }

            currentUser.OtherSettings = OtherSettings;

            APIDataContraction contraction = new APIDataContraction();
            // The same request shape serves both cases; only the action differs between add and
            // update.
            contraction.Action = isNew ? ActionAPIType.AddNewUzivatel : ActionAPIType.SetUzivatel;
            contraction.SleepSeconds = 2;
            contraction.RequestJSONData = Newtonsoft.Json.JsonConvert.SerializeObject(currentUser);
            await CallGetAPIData(contraction);
            // A non-null response counts as success; for a new user a message tells the admin that
            // login instructions went to the entered e-mail.
            if (this.APIResponse != null)
            {
                if (isNew)
                {
                    ShowAnyMessage(string.Format("Nový uživatel byl založen. Na e-mail {0} byly zároveň odeslány instrukce pro spuštění a přihlášení do této aplikace.", LoginName));
                }
                Result = true;
            }
            return Result;
        }

        /// <summary>
        /// Two-step delete: the first call only arms the warning and returns false, so no
        /// navigation happens; a call with the warning shown sends the delete request for
        /// currentUser.
        /// </summary>
        public async Task<bool> DeleteCurrentUser()
        {
            bool Result = false;
            // The flag is not cleared afterwards, so once the warning shows, every later Delete
            // press sends the request right away.
            if (!showDeleteWarning)
            {
                showDeleteWarning = true;
                // Runs the page's scroll script, then re-renders so the warning panel appears.
                await JsRuntime.InvokeVoidAsync("OnScrollEvent");
                this.StateHasChanged();
                return Result;
            }
            APIDataContraction contraction = new APIDataContraction();
            contraction.Action = ActionAPIType.DeleteUzivatel;
            contraction.SleepSeconds = 2;
            contraction.RequestJSONData = Newtonsoft.Json.JsonConvert.SerializeObject(currentUser);
            await CallGetAPIData(contraction);
            if (this.APIResponse != null)
            {
                Result = true;
            }
            return Result;
        }

        /// <summary>
        /// Loads agendas from the Money S3 API, builds the picker list and shows SelectAgenda; on
        /// any failure the progress indicator is hidden and the picker stays closed.
        /// </summary>
        private async Task VisibleAgendasClick()
        {
            // The connection check runs before ShowProgress, so a refused connection leaves the
            // page without the progress overlay.
            if (await MakeReadyForS3APIConnect(true) == false)
            {
                HideProgress();
                return;
            }
            ShowProgress();

            // A null table is the failure signal; the worker's ErrorMessage is appended to the
            // shown error.
            DataTable dtResult = await BaseApplication.S3APIWorker.GetAgendasDataTable();
            if (dtResult == null)
            {
                ShowErrorMessage(string.Format("Při volání API Money S3 došlo k chybě. Zkontrolujte všechny přístupové údaje a také stav služby API na straně Money S3. {0}", BaseApplication.S3APIWorker.ErrorMessage));
                HideProgress();
                return;
            }
            //naplneni seznamu
            seznamAgendList = new List<Components.Shared.Agenda>();

            // Each row becomes one agenda with its guid and a display name combining the name and
            // folder.
            foreach (DataRow dr in dtResult.Rows)
            {
                Components.Shared.Agenda agenda = new Components.Shared.Agenda();
                agenda.Guid = dr["guid"].ToString();
                // The folder is lower-cased before "agenda." is removed, so e.g. name "Firma" with
                // folder "Agenda.XY" shows as "Firma (xy)".
                agenda.DisplayName = string.Format("{0} ({1})", dr["displayName"].ToString(), dr["folder"].ToString().ToLower().Replace("agenda.", string.Empty));
                seznamAgendList.Add(agenda);
            }

            HideProgress();
            showSeznamAgend = true;
            this.StateHasChanged();
        }

        /// <summary>
        /// Callback from SelectAgenda; the parameter shadows the property, hence the explicit this
        /// on assignment.
        /// </summary>
        private void SelectAgendaAction(string VisibleAgendasIDs)
        {
            // The value "*" leaves the current filter as it is; any other string, even an empty
            // one, replaces it. The picker closes in both cases.
            if (VisibleAgendasIDs != "*")
            {
                this.VisibleAgendasIDs = VisibleAgendasIDs;
            }
            showSeznamAgend = false;
            this.StateHasChanged();
        }

        /// <summary>
        /// Focus is requested only on the first render of a new card, and the returned task is not
        /// awaited.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);
            if (firstRender && isNew)
            {
                //nastavi focus ne ovládací prvek
                _ = userNameInput.FocusAsync();
            }
        }

        /// <summary>
        /// Handles the button bar: 1 saves, 2 deletes and 3 goes back, and each returns to the user
        /// list; other numbers do nothing.
        /// </summary>
        private async Task MainButtonClick(int ButtonNumber)
        {
            switch (ButtonNumber)
            {
                // The page leaves only when the save succeeds, so validation messages and API
                // errors keep the admin on the card.
                case 1:
                    {
                        //ulož
                        if (await SaveCurrentUser() == true)
                        {
                            navManager.NavigateTo("/userlist");
                        }
                        break;
                    }
                // The first press returns false from DeleteCurrentUser and keeps the page open to
                // show the warning.
                case 2:
                    {
                        //smazat
                        if (await DeleteCurrentUser() == true)
                        {
                            navManager.NavigateTo("/userlist");
                        }
                        break;
                    }
                // Leaves without saving; edits in the properties are discarded.
                case 3:
                    {
                        //go back
                        navManager.NavigateTo("/userlist");
                        break;
                    }
            }
        }
    }
}
