/*
 * Shows and saves the account settings page at /accountcard. OnInitializedAsync copies the current
 * values from BaseApplication and its LoginInfo into the bound properties. When the last agenda's
 * cart template uses a counter, it also reads that counter from the agenda's SQLite database.
 * BuildRenderTree draws the form, with sections chosen by admin role, demo mode and the flags
 * changeS3APIValue and showVSHodnotaCitace. Input binders write edits back into the properties.
 * MainButtonClick, which the BaseAppRoutines component calls back into, runs SaveCurrentAccount:
 * it checks the values, then either stores them locally only (non-admin or demo) or sends a
 * SetFiremniUdaje request and copies the result into BaseApplication.
 */
using MiniFrameS3.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Data;
using Newtonsoft.Json;
using Microsoft.Data.Sqlite;

namespace MiniFrameS3.Components.Pages
{
    [Route("/accountcard")]
    public class AccountCard : BaseAppPage
    {

         #region Atributes

        /// <summary>
        /// Used to call the browser function "OnScrollEvent" after loading and whenever a save
        /// stops with an error message.
        /// </summary>
        [Inject]
        private IJSRuntime JsRuntime { get; set; } = default!;

         /// <summary>
         /// Form-bound values: each is copied from BaseApplication in OnInitializedAsync, changed
         /// by the onchange binders in BuildRenderTree, and read back in SaveCurrentAccount.
         /// </summary>
         public string NazevFirmy { get; set; } = string.Empty;

         public string ICO { get; set; } = string.Empty;

         public string SymbolDomaciMeny { get; set; } = string.Empty;

         public string S3APIDomain { get; set; } = string.Empty;

         /// <summary>
         /// Client ID and Secret always start empty on load, so they hold only what the user types
         /// during this visit.
         /// </summary>
         public string S3APIClientID { get; set; } = string.Empty;

         public string S3APIClientSecret { get; set; } = string.Empty;

         /// <summary>
         /// Typed in by non-admins. For an admin, it is replaced by a freshly generated value
         /// whenever the API keys are saved.
         /// </summary>
         public string AccessID { get; set; } = string.Empty;

         /// <summary>
         /// Hours until data is refreshed automatically: -1 means never, 0 means on every list
         /// display, then 1–24, 48, 72, 168, 336 or 720, matching the select options.
         /// </summary>
         public int AutoUpdateInterval { get; set; }

         public bool IgnoreAutoUpdateOnMobileData { get; set; }

         /// <summary>
         /// Not shown in the form; loaded in OnInitializedAsync and passed through unchanged into
         /// the Account sent on save.
         /// </summary>
         public string OtherAccountSettings { get; set; } = string.Empty;

         /// <summary>
         /// Last used cart VS counter. It is loaded, shown and saved only when showVSHodnotaCitace
         /// is true, and must be 0–99999 to save.
         /// </summary>
         public int VSHodnotaCitace { get; set; }

         /// <summary>
         /// Bound to a select whose only option has value 0.
         /// </summary>
         public int MoneyVersionID { get; set; }

        /// <summary>
        /// Any non-empty text renders a red panel above the form. SaveCurrentAccount clears it at
        /// the start of every save.
        /// </summary>
        private string errorPanelText = string.Empty;
        /// <summary>
        /// When true, the API key inputs are shown and the admin save requires and sends new keys.
        /// It is set by the change-keys button or during rendering when no domain is stored, and
        /// nothing here sets it back to false.
        /// </summary>
        private bool changeS3APIValue = false;

        /// <summary>
        /// Nullable, but MainButtonClick dereferences it with ! on both of its navigation paths.
        /// </summary>
        [Inject]
        private NavigationManager? navManager { get; set; }

        /// <summary>
        /// Set in OnInitializedAsync when the last agenda's cart VS template contains "%C%". It
        /// gates the counter field, its range check and its database write.
        /// </summary>
        private bool showVSHodnotaCitace;
        #endregion

        #region Layout

        /// <summary>
        /// Hand-written render tree: each sequence number marks a fixed place in this method, not
        /// an element instance. The option loop therefore reuses 186–188 on every pass, and new
        /// elements need new, increasing numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Rendered before the pageIsReady check so the main buttons work and call MainButtonClick even
            // while the form itself is hidden.
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            // Main buttons report their number here; MainButtonClick acts on 1 (save and close)
            // and 3 (cancel).
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            // pageIsReady is false until OnInitializedAsync finishes, so only BaseAppRoutines renders
            // while loading or when SetModule refuses the page.
            if (!pageIsReady)
            {
                return;
            }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");

            // Shows the message left by the last failed save, above everything else on the form.
            if (!string.IsNullOrEmpty(errorPanelText))
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "grid-container");
                builder.AddAttribute(7, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "card-info-panel");
                builder.AddAttribute(10, "style", "background-color: darkred;");
                builder.AddContent(11, errorPanelText);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Rendering itself sets changeS3APIValue when no S3 domain is stored outside demo
            // mode. First-time users therefore see the key inputs without pressing the button, and
            // an admin save then demands all three values.
            if (string.IsNullOrEmpty(BaseApplication.LoginInfo.S3APIDomain) && !BaseApplication.DEMOVersion)
            {
                changeS3APIValue = true;
                // Admins are asked for the domain, Client ID and Secret; other users are asked
                // only for the Access ID.
                string welcomeText = string.Format("Vítejte v aplikaci. Z nastavení zbývá už jen pár věcí, které se týkají komunikace s Money S3. {0}",
                    BaseApplication.LoginInfo.IsAdmin ? "Doplňte do kolonek níže doménu, Client ID/Secret a klepněte na tlačítko Uložit." : "Doplňte do kolonky níže Přístupové ID a klepněte na tlačítko Uložit.");
                builder.OpenElement(12, "p");
                builder.AddAttribute(13, "style", "background-color: peru; color: white; border-radius: 5px; padding: 8px;");
                builder.AddContent(14, welcomeText);
                builder.CloseElement();
            }

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "grid-container");
            builder.AddAttribute(17, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");

            // The company and Money S3 sections are rendered for admins only. Non-admins see just
            // the configuration and auto-update sections, which matches the local-only save path
            // they take.
            if (BaseApplication.LoginInfo.IsAdmin)
            {
                #region Company

                builder.AddMarkupContent(18, "<div style=\"height:8px;\"></div>");
                builder.AddMarkupContent(19, "<div><div class=\"control-caption-headline\">Údaje o firmě</div></div>");
                builder.AddMarkupContent(20, "<div style=\"height:8px;\"></div>");

                builder.OpenElement(21, "div");
                builder.AddMarkupContent(22, "<div class=\"control-caption\"><label for=\"nazevfirmy\">Název firmy</label></div>\r\n                    ");
                builder.OpenElement(23, "div");
                builder.OpenElement(24, "input");
                builder.AddAttribute(25, "style", "max-width: 650px;");
                builder.AddAttribute(26, "type", "text");
                builder.AddAttribute(27, "maxlength", "255");
                builder.AddAttribute(28, "autocomplete", "off");
                builder.AddAttribute(29, "id", "nazevfirmy");
                // Expanded form of @bind: FormatValue renders the current value, CreateBinder
                // writes the typed value back on change, and SetUpdatesAttributeName tells the
                // renderer the browser may change "value" itself.
                builder.AddAttribute(30, "value", BindConverter.FormatValue(NazevFirmy));
                builder.AddAttribute(31, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => NazevFirmy = value, NazevFirmy));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(32, "<div style=\"height:8px;\"></div>");

                builder.OpenElement(33, "div");
                builder.AddMarkupContent(34, "<div class=\"control-caption\"><label for=\"ico\">IČO</label></div>\r\n                    ");
                builder.OpenElement(35, "div");
                builder.OpenElement(36, "input");
                builder.AddAttribute(37, "style", "max-width: 150px;");
                builder.AddAttribute(38, "type", "text");
                // The 10-character limit is the only check on IČO; SaveCurrentAccount does not
                // validate it.
                builder.AddAttribute(39, "maxlength", "10");
                builder.AddAttribute(40, "autocomplete", "off");
                builder.AddAttribute(41, "id", "ico");
                builder.AddAttribute(42, "value", BindConverter.FormatValue(ICO));
                builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ICO = value, ICO));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(44, "<div style=\"height:8px;\"></div>");

                builder.OpenElement(45, "div");
                builder.AddMarkupContent(46, "<div class=\"control-caption\"><label for=\"symboldomacimeny\">Domácí měna</label></div>\r\n                    ");
                builder.OpenElement(47, "div");
                // Currency choice is limited to the two option values "Kč" and "EUR".
                builder.OpenElement(48, "select");
                builder.AddAttribute(49, "style", "max-width: 150px;");
                builder.AddAttribute(50, "id", "symboldomacimeny");
                builder.AddAttribute(51, "value", BindConverter.FormatValue(SymbolDomaciMeny));
                builder.AddAttribute(52, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => SymbolDomaciMeny = value, SymbolDomaciMeny));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(53, "option");
                builder.AddAttribute(54, "value", "Kč");
                builder.AddContent(55, "Kč");
                builder.CloseElement();
                builder.AddMarkupContent(56, "\r\n                            ");
                builder.OpenElement(57, "option");
                builder.AddAttribute(58, "value", "EUR");
                builder.AddContent(59, "EUR");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(60, "<div style=\"height:8px;\"></div>");
                builder.AddMarkupContent(61, "<div style=\"height:8px;\"></div>");

                #endregion

                #region Money S3 communication

                // In demo mode the Money S3 section is skipped entirely, so no keys can be
                // entered.
                if (!BaseApplication.DEMOVersion)
                {
                    builder.AddMarkupContent(62, "<div><div class=\"control-caption-headline\">Nastavení komunikace s Money S3</div></div>");
                    builder.AddMarkupContent(63, "<div style=\"height:8px;\"></div>");

                    // Until key editing is switched on, a single button replaces the three inputs.
                    if (!changeS3APIValue)
                    {
                        string buttonCaption = "Zadat API klíče";
                        // "Zadat" (enter) becomes "Změnit" (change) once a domain is already
                        // stored.
                        if (!string.IsNullOrEmpty(BaseApplication.LoginInfo.S3APIDomain))
                        {
                            buttonCaption = "Změnit API klíče";
                        }

                        builder.OpenElement(64, "div");
                        builder.OpenElement(65, "button");
                        builder.AddAttribute(66, "style", "background-color: #0086b3;max-width: 200px;");
                        builder.AddAttribute(67, "class", "card-button");
                        // ChangeS3APIValueClick sets the flag and re-renders, which swaps this
                        // button for the inputs below.
                        builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeS3APIValueClick));
                        builder.AddContent(69, buttonCaption);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        // Asterisks hint that keys already exist on the server. The inputs
                        // themselves stay empty because the stored ID and secret are never loaded
                        // back.
                        string secretPlaceholder = string.IsNullOrEmpty(BaseApplication.LoginInfo.S3APIDomain) ? "" : "********";

                        builder.AddMarkupContent(70, "<div style=\"height:8px;\"></div>");

                        builder.OpenElement(71, "div");
                        builder.OpenElement(72, "div");
                        builder.AddAttribute(73, "class", "control-caption");
                        builder.AddMarkupContent(74, "<label for=\"s3apidomain\">Vaše doména pro S3 API</label> ");
                        builder.OpenElement(75, "button");
                        builder.AddAttribute(76, "class", "btn-link");
                        // Opens a message with step-by-step instructions for finding the domain in
                        // Money S3.
                        builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HelpS3APIDomainClick));
                        builder.AddContent(78, "Jak zjistím?");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(79, "\r\n                            ");
                        builder.OpenElement(80, "div");
                        builder.OpenElement(81, "input");
                        builder.AddAttribute(82, "style", "max-width: 650px;");
                        builder.AddAttribute(83, "type", "text");
                        builder.AddAttribute(84, "maxlength", "255");
                        builder.AddAttribute(85, "autocomplete", "off");
                        builder.AddAttribute(86, "id", "s3apidomain");
                        builder.AddAttribute(87, "value", BindConverter.FormatValue(S3APIDomain));
                        builder.AddAttribute(88, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => S3APIDomain = value, S3APIDomain));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.AddMarkupContent(89, "<div style=\"height:8px;\"></div>");

                        builder.OpenElement(90, "div");
                        builder.OpenElement(91, "div");
                        builder.AddAttribute(92, "class", "control-caption");
                        builder.AddMarkupContent(93, "<label for=\"s3apiclientid\">Client ID</label> ");
                        builder.OpenElement(94, "button");
                        builder.AddAttribute(95, "class", "btn-link");
                        builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HelpS3APIClientIDSecretClick));
                        builder.AddContent(97, "Jak zjistím?");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(98, "\r\n                            ");
                        builder.OpenElement(99, "div");
                        builder.OpenElement(100, "input");
                        builder.AddAttribute(101, "style", "max-width: 650px;");
                        builder.AddAttribute(102, "type", "text");
                        builder.AddAttribute(103, "maxlength", "255");
                        builder.AddAttribute(104, "autocomplete", "off");
                        builder.AddAttribute(105, "id", "s3apiclientid");
                        builder.AddAttribute(106, "placeholder", secretPlaceholder);
                        builder.AddAttribute(107, "value", BindConverter.FormatValue(S3APIClientID));
                        builder.AddAttribute(108, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => S3APIClientID = value, S3APIClientID));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.AddMarkupContent(109, "<div style=\"height:8px;\"></div>");

                        builder.OpenElement(110, "div");
                        builder.OpenElement(111, "div");
                        builder.AddAttribute(112, "class", "control-caption");
                        builder.AddMarkupContent(113, "<label for=\"s3apiclientsecret\">Client Secret</label> ");
                        builder.OpenElement(114, "button");
                        builder.AddAttribute(115, "class", "btn-link");
                        // Client ID and Client Secret share one help handler, since both are found
                        // in the same Money S3 dialog.
                        builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HelpS3APIClientIDSecretClick));
                        builder.AddContent(117, "Jak zjistím?");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(118, "\r\n                            ");
                        builder.OpenElement(119, "div");
                        builder.OpenElement(120, "input");
                        builder.AddAttribute(121, "style", "max-width: 650px;");
                        builder.AddAttribute(122, "type", "text");
                        builder.AddAttribute(123, "maxlength", "255");
                        builder.AddAttribute(124, "autocomplete", "off");
                        builder.AddAttribute(125, "id", "s3apiclientsecret");
                        builder.AddAttribute(126, "placeholder", secretPlaceholder);
                        builder.AddAttribute(127, "value", BindConverter.FormatValue(S3APIClientSecret));
                        builder.AddAttribute(128, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => S3APIClientSecret = value, S3APIClientSecret));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.AddMarkupContent(129, "<div style=\"height:8px;\"></div>");
                    }

                    builder.AddMarkupContent(130, "<div style=\"height:8px;\"></div>");

                    builder.OpenElement(131, "div");
                    builder.AddMarkupContent(132, "<div class=\"control-caption\"><label for=\"moneyversionid\">Verze Money S3</label></div>\r\n                      ");
                    builder.OpenElement(133, "div");
                    builder.OpenElement(134, "select");
                    builder.AddAttribute(135, "style", "max-width: 150px;");
                    builder.AddAttribute(136, "id", "moneyversionid");
                    // Int binder; the select offers only value "0", so any other loaded value has
                    // no matching option.
                    builder.AddAttribute(137, "value", BindConverter.FormatValue(MoneyVersionID));
                    builder.AddAttribute(138, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => MoneyVersionID = value, MoneyVersionID));
                    builder.SetUpdatesAttributeName("value");
                    builder.OpenElement(139, "option");
                    builder.AddAttribute(140, "value", "0");
                    builder.AddContent(141, "26.000 a vyšší");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(142, "<div style=\"height:8px;\"></div>");
                }

                #endregion
            }

            #region Configuration

            // Configuration, including the Access ID, is hidden in demo mode. Demo saves still run
            // the local path, keeping whatever AccessID was loaded.
            if (!BaseApplication.DEMOVersion)
            {
                builder.AddMarkupContent(143, "<div style=\"height:8px;\"></div>");
                builder.AddMarkupContent(144, "<div><div class=\"control-caption-headline\">Konfigurace</div></div>");
                builder.AddMarkupContent(145, "<div style=\"height:8px;\"></div>");

                builder.OpenElement(146, "div");
                builder.AddMarkupContent(147, "<div class=\"control-caption\"><label for=\"accessid\">Přístupové ID *</label></div>\r\n                    ");
                builder.OpenElement(148, "div");
                builder.OpenElement(149, "input");
                builder.AddAttribute(150, "style", "max-width: 150px;");
                builder.AddAttribute(151, "type", "text");
                builder.AddAttribute(152, "maxlength", "255");
                builder.AddAttribute(153, "autocomplete", "off");
                builder.AddAttribute(154, "id", "accessid");
                builder.AddAttribute(155, "value", BindConverter.FormatValue(AccessID));
                builder.AddAttribute(156, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => AccessID = value, AccessID));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(157, "<div style=\"height:8px;\"></div>");

                // The footnote tells admins the ID is generated when keys are saved, and tells
                // others to get it from the admin.
                if (BaseApplication.LoginInfo.IsAdmin)
                {
                    builder.AddMarkupContent(158, "<div>* přístupové ID se vygeneruje automaticky, pokud v sekci výše zadáte/změníte API klíče pro komunikaci s Money S3 a klepnete na tlačítko Uložit. Vygenerované Přístupové ID pak musíte sdělit i případným dalším uživatelům, které v této aplikaci založíte (ostatním uživatelům tedy nikdy nesdělujte API klíče, ale pouze Přístupové ID).</div>");
                }
                else
                {
                    builder.AddMarkupContent(159, "<div>* přístupové ID vám sdělí uživatel, který je v této aplikaci nastavený jako administrátor a který tuto hodnotu na svém zařízení vygeneroval.</div>");
                }

                builder.AddMarkupContent(160, "<div style=\"height:8px;\"></div>");

                // Shown only when the agenda's cart VS template uses the counter placeholder; see
                // OnInitializedAsync.
                if (showVSHodnotaCitace)
                {
                    builder.AddMarkupContent(161, "<div style=\"height:8px;\"></div>");

                    builder.OpenElement(162, "div");
                    builder.AddMarkupContent(163, "<div class=\"control-caption\"><label for=\"vshodnotacitace\">Poslední hodnota čítače pro VS **</label></div>\r\n                        ");
                    builder.OpenElement(164, "div");
                    builder.OpenElement(165, "input");
                    builder.AddAttribute(166, "style", "max-width: 100px;");
                    builder.AddAttribute(167, "type", "text");
                    // Numeric keyboard hint with up to 6 characters. Values such as 100000 or -1
                    // can still be typed, and SaveCurrentAccount rejects them.
                    builder.AddAttribute(168, "inputmode", "numeric");
                    builder.AddAttribute(169, "maxlength", "6");
                    builder.AddAttribute(170, "autocomplete", "off");
                    builder.AddAttribute(171, "id", "vshodnotacitace");
                    builder.AddAttribute(172, "value", BindConverter.FormatValue(VSHodnotaCitace));
                    builder.AddAttribute(173, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => VSHodnotaCitace = value, VSHodnotaCitace));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(174, "<div style=\"height:8px;\"></div>");
                    builder.AddMarkupContent(175, "<div>** čítač se používá pro automatické generování variabilního symbolu (VS) ve funkci Košík (každé vytvoření nového košíku zvýší tuto poslední hodnotu o jedničku). Pokud potřebujete nastavit poslední použitou hodnotu čítače, upravte tuto hodnotu.</div>");
                }
            }

            #endregion

            #region Auto update

            builder.AddMarkupContent(176, "<div style=\"height:8px;\"></div>\r\n\r\n\r\n            ");
            builder.AddMarkupContent(177, "<div><div class=\"control-caption-headline\">Automatická aktualizace</div></div>\r\n\r\n            <div style=\"height:8px;\"></div>\r\n\r\n\r\n                  ");

            builder.OpenElement(178, "div");
            builder.AddMarkupContent(179, "<div class=\"control-caption\"><label for=\"autoupdateinterval\">Automaticky aktualizovat data</label></div>\r\n                      ");
            builder.OpenElement(180, "div");
            builder.OpenElement(181, "select");
            builder.AddAttribute(182, "style", "max-width: 350px;");
            builder.AddAttribute(183, "id", "autoupdateinterval");
            builder.AddAttribute(184, "value", BindConverter.FormatValue(AutoUpdateInterval));
            builder.AddAttribute(185, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => AutoUpdateInterval = value, AutoUpdateInterval));
            builder.SetUpdatesAttributeName("value");

            // Produces 26 options. -1 and 0 get special captions, 1 uses the singular form, and
            // 2–24 use the plural format; for example, hours = 5 gives "po 5 hodinách".
            for (int hours = -1; hours <= 24; hours++)
            {
                string caption;
                switch (hours)
                {
                    case -1:
                        caption = "nikdy (pouze manuálně)";
                        break;
                    case 0:
                        caption = "vždy při zobrazení seznamu";
                        break;
                    case 1:
                        caption = "po 1 hodině";
                        break;
                    default:
                        caption = string.Format("po {0} hodinách", hours.ToString());
                        break;
                }

                builder.OpenElement(186, "option");
                // Integer option value; its text form matches what FormatValue(AutoUpdateInterval)
                // renders, so the loaded interval is preselected.
                builder.AddAttribute(187, "value", hours);
                builder.AddContent(188, caption);
                builder.CloseElement();
            }

            // Longer intervals in hours: 48 = 2 days, 72 = 3 days, 168 = 1 week, 336 = 2 weeks,
            // 720 = 30 days (shown as a month).
            builder.OpenElement(189, "option");
            builder.AddAttribute(190, "value", "48");
            builder.AddContent(191, "po 2 dnech");
            builder.CloseElement();
            builder.AddMarkupContent(192, "\r\n                              ");
            builder.OpenElement(193, "option");
            builder.AddAttribute(194, "value", "72");
            builder.AddContent(195, "po 3 dnech");
            builder.CloseElement();
            builder.AddMarkupContent(196, "\r\n                              ");
            builder.OpenElement(197, "option");
            builder.AddAttribute(198, "value", "168");
            builder.AddContent(199, "po 1 týdnu");
            builder.CloseElement();
            builder.AddMarkupContent(200, "\r\n                              ");
            builder.OpenElement(201, "option");
            builder.AddAttribute(202, "value", "336");
            builder.AddContent(203, "po 2 týdnech");
            builder.CloseElement();
            builder.AddMarkupContent(204, "\r\n                              ");
            builder.OpenElement(205, "option");
            builder.AddAttribute(206, "value", "720");
            builder.AddContent(207, "po měsíci");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(208, "\r\n\r\n\r\n            ");
            builder.AddMarkupContent(209, "<div style=\"margin-top: 8px;\">Pokud od poslední aktualizace uplyne zadaný čas, při otevření daného modulu (např. seznamu vystavených faktur) se automaticky spustí nová aktualizace dat.</div>\r\n\r\n            <div style=\"height:8px;\"></div>\r\n\r\n            ");

            builder.OpenElement(210, "div");
            builder.AddAttribute(211, "style", "padding-top: 12px;");
            builder.OpenElement(212, "input");
            builder.AddAttribute(213, "type", "checkbox");
            builder.AddAttribute(214, "id", "ignoreautoupdateonmobiledata");
            builder.AddAttribute(215, "style", "width:15px; height: 15px;");
            // Checkbox binding uses "checked" rather than "value", so the binder receives a bool.
            builder.AddAttribute(216, "checked", BindConverter.FormatValue(IgnoreAutoUpdateOnMobileData));
            builder.AddAttribute(217, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => IgnoreAutoUpdateOnMobileData = value, IgnoreAutoUpdateOnMobileData));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(218, "\r\n              ");
            builder.AddMarkupContent(219, "<label for=\"ignoreautoupdateonmobiledata\" style=\"cursor: pointer;\">neaktualizovat při mobilním připojení</label>");
            builder.CloseElement();

            #endregion

            // Closes the grid container opened at sequence 15.
            builder.CloseElement();
            // Blank space at the bottom so the last controls can scroll clear of the screen edge.
            builder.AddMarkupContent(220, "\r\n\r\n\r\n        <p style=\"height: 200px\"></p>");
            // Closes the working-container div opened at sequence 3.
            builder.CloseElement();
        }

        #endregion

        #region Methods





        /// <summary>
        /// pageIsReady is cleared first so nothing but the base routines renders until every value below is
        /// loaded. It is set only at the very end.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {
            pageIsReady = false;
            // Base initialization runs before SetModule is checked.
            await base.OnInitializedAsync();

            // If the module can't be entered, pageIsReady stays false and the page shows only the base
            // routines.
            if (!SetModule(AppModuleTypeEnum.EditAccountCard))
            {
                return;
            }

           
            #region File settings

            // Company data comes from LoginInfo, the server-side account values.
            NazevFirmy = BaseApplication.LoginInfo.NazevFirmy;
            ICO = BaseApplication.LoginInfo.ICO;
            SymbolDomaciMeny = BaseApplication.LoginInfo.SymbolDomaciMeny;

            // Only the domain is loaded, so an admin who switches to key editing must enter the
            // Client ID and Secret again.
            S3APIDomain = BaseApplication.LoginInfo.S3APIDomain;
            S3APIClientID = string.Empty; // nenacitame secret, je v sifrovane podobe, zobrazovalo by se "ekvivalentni" heslu, neprehledne
            S3APIClientSecret = string.Empty;


            // Access ID, interval and the mobile-data flag come from BaseApplication rather than
            // LoginInfo. On save they are stored through SaveLocalAccountProperties, not sent in
            // the Account.
            AccessID = BaseApplication.AccessID;
            AutoUpdateInterval = BaseApplication.AutoUpdateInterval;
            IgnoreAutoUpdateOnMobileData = BaseApplication.IgnoreAutoUpdateOnMobileData;

            MoneyVersionID = BaseApplication.LoginInfo.MoneyVersionID;
            OtherAccountSettings = BaseApplication.LoginInfo.OtherAccountSettings;

            #endregion



            // The counter applies only outside demo mode and only when an agenda was last
            // selected, since its template is read per agenda.
            if (!BaseApplication.DEMOVersion && !string.IsNullOrEmpty(BaseApplication.LoginInfo.LastAgendaID))
            {

                SimpleSettings OtherSettings = new SimpleSettings(BaseApplication.LoginInfo.OtherSettings, false);
                // The section name is built from the agenda id; for example, LastAgendaID "5"
                // reads KosikVSTemplate from section "agenda_5". A missing entry gives an empty
                // string, so the counter stays hidden.
                string KosikVSTemplate = OtherSettings.ReadString(string.Format("agenda_{0}", BaseApplication.LoginInfo.LastAgendaID), "KosikVSTemplate", string.Empty);
                showVSHodnotaCitace = KosikVSTemplate.Contains("%C%");
                // The settings reader is closed as soon as the template has been read.
                OtherSettings.Close();
                OtherSettings = null;



                if (showVSHodnotaCitace)
                {
                    using SqliteCommand cmd = BaseApplication.AgendaConnection!.CreateCommand();
                    cmd.CommandText = "SELECT VSHodnotaCitace, VSRokCitace FROM KosikSettings";
                    SqliteDataReader rdr = await cmd.ExecuteReaderAsync();

                    if (rdr.HasRows)
                    {
                        // Each row overwrites the value, so the last row wins. If the table has no
                        // rows, VSHodnotaCitace keeps its default of 0.
                        while (rdr.Read())
                        {
                            VSHodnotaCitace = rdr.GetInt32("VSHodnotaCitace");
                        }
                    }
                }
            }


            // Set only after every value is loaded, so the form never renders with defaults. The
            // scroll call is discarded, so loading does not wait for the browser.
            pageIsReady = true;
            _ = JsRuntime.InvokeVoidAsync("OnScrollEvent");

        }


        /// <summary>
        /// Switches the Money S3 section from the change button to the three key inputs and
        /// re-renders at once.
        /// </summary>
        private void ChangeS3APIValueClick()
        {
            changeS3APIValue = true;
            StateHasChanged();
        }

        /// <summary>
        /// Returns true only when every step succeeds. Admins outside demo mode go through the
        /// server; everyone else saves locally. Any false result leaves the user on the page.
        /// </summary>
        public async Task<bool> SaveCurrentAccount()
        {
            bool Result = false;

            // Clears the previous message so a successful save does not leave an old error
            // showing.
            errorPanelText = string.Empty;

            if (showVSHodnotaCitace)
            {
                // Range check on the counter, e.g. 123456 fits the 6-character input but is
                // rejected here.
                if (VSHodnotaCitace < 0 || VSHodnotaCitace > 99999)
                {
                    errorPanelText = "Poslední hodnota čítače pro VS může obsahovat pouze hodnotu 0 až 99999.";
                    // Scrolls first, then re-renders so the new red panel appears at the top.
                    await JsRuntime.InvokeVoidAsync("OnScrollEvent");
                    StateHasChanged();
                    return Result;
                }
            }

            // Non-admins and demo users never call the server; their values go only into
            // BaseApplication and local storage.
            if (!BaseApplication.LoginInfo.IsAdmin || BaseApplication.DEMOVersion)
            {
                // Normalized before storing, e.g. " ab12cd34 " becomes "AB12CD34". The normalized
                // value is written back to the bound field too.
                AccessID = AccessID.ToUpper().Trim();
                BaseApplication.AccessID = AccessID;
                BaseApplication.AutoUpdateInterval = AutoUpdateInterval;
                BaseApplication.IgnoreAutoUpdateOnMobileData = IgnoreAutoUpdateOnMobileData;

                // Stops with false if the local save reports failure; the counter and the worker
                // are then left untouched.
                if (!await SaveLocalAccountProperties())
                {
                    return Result;
                }

                if (showVSHodnotaCitace)
                {
                    if (!await SaveVSHodnotaCitace())
                    {
                        return Result;
                    }
                }

                // Rebuilt so the worker picks up the AccessID just stored.
                BaseApplication.S3APIWorker = BuildGraphQLS3APIWorker();

                // In demo mode the currency goes straight into LoginInfo, since no server request
                // carries it.
                if (BaseApplication.DEMOVersion)
                {
                    BaseApplication.LoginInfo.SymbolDomaciMeny = SymbolDomaciMeny;
                }

                Result = true;
                return Result;

            }

            // Admin path: when keys are being edited, all three are required before anything is
            // sent.
            if (changeS3APIValue)
            {
                if (string.IsNullOrEmpty(S3APIDomain) || string.IsNullOrEmpty(S3APIClientID) || string.IsNullOrEmpty(S3APIClientSecret))
                {
                    errorPanelText = "Zadejte všechny připojovací údaje k S3 API.";
                    await JsRuntime.InvokeVoidAsync("OnScrollEvent");
                    StateHasChanged();
                    return Result;
                }
            }


            // Key fields start empty and are filled only when changeS3APIValue is true. Without a
            // key change, the request carries empty key strings.
            Account account = new Account
            {
                NazevFirmy = this.NazevFirmy,
                ICO = this.ICO,
                SymbolDomaciMeny = this.SymbolDomaciMeny,
                MoneyVersionID = this.MoneyVersionID,
                OtherAccountSettings = OtherAccountSettings,
                S3APIDomain = string.Empty,
                S3APIClientID = string.Empty,
                S3APIClientSecret = string.Empty
            };

            if (changeS3APIValue)
            {
                account.S3APIDomain = S3APIDomain;
                account.S3APIClientID = S3APIClientID;

                // A new Access ID is generated with every key change: the first 8 characters of a
                // GUID string are hex digits, e.g. "3f2a9c1e-..." gives "3F2A9C1E". The secret is
                // then encoded with this ID, so the two belong together.
                AccessID = Guid.NewGuid().ToString().Substring(0, 8).ToUpper();
                account.S3APIClientSecret = BaseApplication.APIHelper.EncodeClientSecretValue(S3APIClientSecret, AccessID);

            }
            else
            {
                // Without a key change the existing ID is only uppercased; this path does not trim
                // it.
                AccessID = AccessID.ToUpper();
            }


            // Request object: action SetFiremniUdaje, a 2-second SleepSeconds value, and the
            // Account serialized to JSON with Newtonsoft.
            APIDataContraction apiContraction = new APIDataContraction();
            apiContraction.Action = ActionAPIType.SetFiremniUdaje;
            apiContraction.SleepSeconds = 2;
            apiContraction.RequestJSONData = JsonConvert.SerializeObject(account);

            // Success is judged only by APIResponse being non-null after the call. Otherwise
            // nothing local changes and false is returned.
            await CallGetAPIData(apiContraction);
            if (APIResponse != null)
            {
                // LoginInfo is updated before the local saves, so if SaveLocalAccountProperties
                // then fails, LoginInfo already holds the new values.
                BaseApplication.LoginInfo.NazevFirmy = account.NazevFirmy;
                BaseApplication.LoginInfo.ICO = account.ICO;
                BaseApplication.LoginInfo.SymbolDomaciMeny = account.SymbolDomaciMeny;
                BaseApplication.LoginInfo.MoneyVersionID = account.MoneyVersionID;
                BaseApplication.LoginInfo.OtherAccountSettings = account.OtherAccountSettings;

                BaseApplication.AccessID = AccessID;
                BaseApplication.AutoUpdateInterval = AutoUpdateInterval;
                BaseApplication.IgnoreAutoUpdateOnMobileData = IgnoreAutoUpdateOnMobileData;

                if (!await SaveLocalAccountProperties())
                {
                    return Result;
                }

                if (showVSHodnotaCitace)
                {
                    if (!await SaveVSHodnotaCitace())
                    {
                        return Result;
                    }
                }

                // Keys reach LoginInfo only after the server accepted them, with the secret in its
                // encoded form. The message then shows the new Access ID, which other users of the
                // account need.
                if (changeS3APIValue)
                {
                    BaseApplication.LoginInfo.S3APIDomain = account.S3APIDomain;
                    BaseApplication.LoginInfo.S3APIClientID = account.S3APIClientID;
                    BaseApplication.LoginInfo.S3APIClientSecret = account.S3APIClientSecret;
                    ShowAnyMessage(string.Format("<p><b style='color: darkorange;'>Důležité:</b> bylo vám přiděleno nové Přístupové ID.</p> <p><b>Přístupové ID: </b> <b style='color: white;'>{0}</b></p><p>Je potřeba pro komunikaci této aplikace s Money S3 a bude stejné i pro případné další uživatele, které v této aplikaci založíte a kterým musíte toto Přístupové ID sdělit.</p><p>Přístupové ID můžete kdykoliv zpětně zjistit v Nastavení této aplikace.</p>", BaseApplication.AccessID));
                }

                // The worker is rebuilt last, after AccessID and any new keys are in place.
                BaseApplication.S3APIWorker = BuildGraphQLS3APIWorker();
                Result = true;
            }

            return Result;
        }

        /// <summary>
        /// Writes the counter to every KosikSettings row, since the UPDATE has no WHERE clause. It
        /// returns true whenever the command completes; a thrown exception propagates to the
        /// caller.
        /// </summary>
        private async Task<bool> SaveVSHodnotaCitace()
        {
            using SqliteCommand cmd = BaseApplication.AgendaConnection!.CreateCommand();

            cmd.CommandText = "UPDATE KosikSettings SET VSHodnotaCitace = @VSHodnotaCitace";
            cmd.Parameters.AddWithValue("@VSHodnotaCitace", VSHodnotaCitace);
            await cmd.ExecuteNonQueryAsync();

            return true;
        }

        private void HelpS3APIDomainClick()
        {
            // Instructions for locating the domain in Money S3, including that the api.moneys3.eu
            // suffix must be left out.
            ShowAnyMessage("<p><b style='color: white;'>Zjištění vaší domény S3API:</b></p> <p><ul><li>spusťte Money S3</li><li>aktivujte horní záložku <span style='color: white'>Nástroje</span></li><li>klepněte na tlačítko <span style='color: white'>S3API</span></li><li>vyberte <span style='color: white'>Konfigurace API</span></li><li>hodnota je v kolonce Vaše doména</li></ul></p> <p>Pozn.: doménu zadejte bez koncovky api.moneys3.eu</p>");
        }

        private void HelpS3APIClientIDSecretClick()
        {
            // Instructions for finding or generating API keys, and the requirement that a Money S3
            // user without spaces be assigned to the key.
            ShowAnyMessage("<p><b style='color: white;'>Zjištění hodnot Client ID a Client Secret:</b></p> <p><ul><li>spusťte Money S3</li><li>aktivujte horní záložku <span style='color: white'>Nástroje</span></li><li>klepněte na tlačítko <span style='color: white'>S3API</span></li><li>vyberte <span style='color: white'>Klíče API</span></li></ul></p> <p>Pokud bude seznam prázdný, tlačítkem <span style='color: white'>Přidat a generovat</span> si vygenerujte nové klíče.</p> <p><b style='color: darkorange;'>Důležité:</b> na kartě klíče API v Money S3 musí být zadaný uživatel Money. Pokud je kolonka <span style='color: white'>Uživatel</span> prázdná, pomocí tlačítka „tři tečky“ vyberte uživatele Money S3, který nesmí obsahovat mezery. Případně si můžete v Money založit zcela nového uživatele, kterého pojmenujete např. API a nastavíte mu plná práva pro doklady, adresy a skladové zásoby.</p>");
        }

        /// <summary>
        /// Button 1 navigates to /mainpanel only if the save succeeded; after a failure the page
        /// stays with its error panel. Button 3 sets DoNotShowFirstAccountSettings and leaves
        /// without saving. Other numbers do nothing.
        /// </summary>
        private async Task MainButtonClick(int ButtonNumber)
        {
            switch (ButtonNumber)
            {            
                case 1: //uložit a zavřít
                    if (await SaveCurrentAccount())
                    {
                        // Arguments false, false: no full page reload and no history entry
                        // replacement.
                        navManager!.NavigateTo("/mainpanel", false, false);
                    }

                    break;

                case 3: // zrušit
                    BaseApplication.DoNotShowFirstAccountSettings = true;
                    navManager!.NavigateTo("/mainpanel", false, false);
                    break;

            }

        }
        #endregion

    }
}
