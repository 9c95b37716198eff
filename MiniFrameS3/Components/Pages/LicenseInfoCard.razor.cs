/*
 * Shows the user's license details, a downloaded price list and an optional form for ordering a
 * different tariff. OnInitializedAsync fills the fields from BaseApplication.LoginInfo and three
 * GET requests, and sets pageIsReady only at its end. Until then BuildRenderTree renders nothing
 * but BaseAppRoutines. OrderTarifClick sets showOrderTarif, which replaces the order button with a
 * bound form. SendOrderClick validates that form, sends it as query parameters and closes it when
 * the server answers "0". MainButtonClick receives BaseAppRoutines' main-button callback and
 * navigates to /mainpanel for button 2.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MiniFrameS3.Components.Shared;

namespace MiniFrameS3.Components.Pages
{
    [Route("/licenseinfocard")]
    public class LicenseInfoCard : BaseAppPage
    {
        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        [Inject]
        private NavigationManager navManager { get; set; }

        /// <summary>
        /// Shown in the orange span after the expiry caption. OnInitializedAsync sets it to a fixed
        /// text in the DEMO version and to the formatted LicExpiration otherwise.
        /// </summary>
        public string LicExpirationText { get; set; } = string.Empty;

        /// <summary>
        /// Holds the downloaded price-list HTML, or the fallback message when the download throws.
        /// It is rendered as raw markup, not escaped text.
        /// </summary>
        public string PriceListText { get; set; } = string.Empty;

        public string NazevFirmy { get; set; } = string.Empty;

        public string ICO { get; set; } = string.Empty;

        public string Email { get; set; } = string.Empty;        

        public string NazevTarifu { get; set; } = string.Empty;        

        public string Poznamka { get; set; } = string.Empty;

        /// <summary>
        /// Rendered as raw markup above the send button. It stays empty when its download fails,
        /// which leaves an empty paragraph.
        /// </summary>
        public string InfoTextObjednavky { get; set; } = string.Empty;

        /// <summary>
        /// Semicolon-separated list of tariff names from the third download. For example, "A;B;C"
        /// renders three select options and makes "C" the default NazevTarifu. When it is empty,
        /// the order button is not rendered, so the form cannot be opened.
        /// </summary>
        public string PriceListTarif { get; set; } = string.Empty;

        /// <summary>
        /// Set by SendOrderClick from a failed validation, a non-"0" server reply or an exception.
        /// It is rendered in red, and only inside the order form.
        /// </summary>
        private string sendOrderErrorMessage = string.Empty;

        /// <summary>
        /// Switches the page between the order button (false) and the order form (true).
        /// OrderTarifClick sets it, and a successful SendOrderClick clears it.
        /// </summary>
        private bool showOrderTarif = false;

        /// <summary>
        /// Sequence numbers are constants tied to each call site, so the renderer can match frames
        /// between renders. The option loop reuses 82–84 for every iteration.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // BaseAppRoutines is always rendered first, even while pageIsReady is false, so its
            // main-button callback works before the page has loaded.
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            // Until OnInitializedAsync sets pageIsReady to true at its very end, only BaseAppRoutines
            // above is rendered. A re-render during the awaited fetches therefore never shows the
            // page with half-loaded fields.
            if (!pageIsReady) return;

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "grid-container");
            builder.AddAttribute(7, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
            builder.AddMarkupContent(8, "<div style=\"height:8px;\"></div>");
            builder.AddMarkupContent(9, "<div><div class=\"control-caption-headline\">Licenční informace</div></div><div style=\"height:8px;\"></div>");

            builder.OpenElement(10, "div");
            builder.OpenElement(11, "div");
            builder.AddMarkupContent(12, "Váš tarif: ");
            builder.AddContent(13, BaseApplication.LoginInfo.LicTypeName);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.OpenElement(16, "div");
            builder.AddMarkupContent(17, "Platný do: ");
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "style", "color: darkorange;");
            builder.AddContent(20, LicExpirationText);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(21, "<div style=\"height:8px;\"></div>");

            // The restriction line is emitted only when LoginInfo carries a non-empty text;
            // otherwise nothing takes its place.
            if (!string.IsNullOrEmpty(BaseApplication.LoginInfo.LicRestrictionText))
            {
                builder.OpenElement(22, "div");
                builder.OpenElement(23, "div");
                builder.AddContent(24, BaseApplication.LoginInfo.LicRestrictionText);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(25, "<div><div>Technická podpora: podpora@miniframe.example</div></div><div style=\"height:8px;\"></div><div style=\"height:8px;\"></div>");
            builder.AddMarkupContent(26, "<div><div class=\"control-caption-headline\">Ceník</div></div>");
            builder.OpenElement(27, "div");
            // The MarkupString cast inserts the downloaded HTML as elements rather than showing
            // its tags as text.
            builder.AddContent(28, (MarkupString)PriceListText);
            builder.CloseElement();
            builder.AddMarkupContent(29, "<div style=\"height:8px;\"></div><div style=\"height:8px;\"></div>");

            if (!showOrderTarif)
            {
                // An empty tariff list means the third download failed or returned nothing. In
                // that case no way into the order form is offered.
                if (!string.IsNullOrEmpty(PriceListTarif))
                {
                    builder.OpenElement(30, "div");
                    builder.OpenElement(31, "button");
                    builder.AddAttribute(32, "style", "background-color: #4CAF50;max-width: 200px;");
                    builder.AddAttribute(33, "class", "card-button");
                    builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OrderTarifClick));
                    builder.AddMarkupContent(35, "Chci objednat jiný tarif");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(36, "<div><div class=\"control-caption-headline\">Objednávka</div></div>");
                builder.AddMarkupContent(37, "<div style=\"height:8px;\"></div>");

                builder.OpenElement(38, "div");
                builder.AddMarkupContent(39, "<div class=\"control-caption\"><label for=\"nazevfirmy\">Název firmy</label></div>");
                builder.OpenElement(40, "div");
                builder.OpenElement(41, "input");
                builder.AddAttribute(42, "style", "max-width: 650px;");
                builder.AddAttribute(43, "type", "text");
                builder.AddAttribute(44, "maxlength", "255");
                builder.AddAttribute(45, "autocomplete", "off");
                builder.AddAttribute(46, "id", "nazevfirmy");
                // The next three calls form a two-way binding. The value is formatted from the
                // property, the onchange binder writes the typed text back, and
                // SetUpdatesAttributeName tells the diff that the browser changes "value" itself.
                // The other inputs and the select repeat this pattern.
                builder.AddAttribute(47, "value", BindConverter.FormatValue(NazevFirmy));
                builder.AddAttribute(48, "onchange", EventCallback.Factory.CreateBinder(this, value => NazevFirmy = value, NazevFirmy));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(49, "<div style=\"height:8px;\"></div>");

                builder.OpenElement(50, "div");
                builder.AddMarkupContent(51, "<div class=\"control-caption\"><label for=\"ico\">IČO</label></div>");
                builder.OpenElement(52, "div");
                builder.OpenElement(53, "input");
                builder.AddAttribute(54, "style", "max-width: 150px;");
                builder.AddAttribute(55, "type", "text");
                // The ICO field allows at most 10 characters, while the other text fields allow up
                // to 255.
                builder.AddAttribute(56, "maxlength", "10");
                builder.AddAttribute(57, "autocomplete", "off");
                builder.AddAttribute(58, "id", "ico");
                builder.AddAttribute(59, "value", BindConverter.FormatValue(ICO));
                builder.AddAttribute(60, "onchange", EventCallback.Factory.CreateBinder(this, value => ICO = value, ICO));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(61, "<div style=\"height:8px;\"></div>");

                builder.OpenElement(62, "div");
                builder.AddMarkupContent(63, "<div class=\"control-caption\"><label for=\"email\">Kontaktní e-mail</label></div>");
                builder.OpenElement(64, "div");
                builder.OpenElement(65, "input");
                builder.AddAttribute(66, "style", "max-width: 650px;");
                builder.AddAttribute(67, "type", "text");
                builder.AddAttribute(68, "maxlength", "255");
                builder.AddAttribute(69, "autocomplete", "off");
                builder.AddAttribute(70, "id", "email");
                builder.AddAttribute(71, "value", BindConverter.FormatValue(Email));
                builder.AddAttribute(72, "onchange", EventCallback.Factory.CreateBinder(this, value => Email = value, Email));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(73, "<div style=\"height:8px;\"></div>");

                builder.OpenElement(74, "div");
                builder.AddMarkupContent(75, "<div class=\"control-caption\"><label for=\"nazevtarifu\">Požadovaný tarif</label></div>");
                builder.OpenElement(76, "div");
                builder.OpenElement(77, "select");
                builder.AddAttribute(78, "style", "max-width: 150px;");
                builder.AddAttribute(79, "id", "nazevtarifu");
                // The initial selection is NazevTarifu, which OnInitializedAsync sets to the last
                // tariff in the list.
                builder.AddAttribute(80, "value", BindConverter.FormatValue(NazevTarifu));
                builder.AddAttribute(81, "onchange", EventCallback.Factory.CreateBinder(this, value => NazevTarifu = value, NazevTarifu));
                builder.SetUpdatesAttributeName("value");
                // Split keeps empty entries. "A;B;" therefore yields an empty third option, and
                // that empty string is also what OnInitializedAsync picks as the default, which
                // SendOrderClick then rejects.
                foreach (var tarif in PriceListTarif.Split(';'))
                {
                    builder.OpenElement(82, "option");
                    builder.AddAttribute(83, "value", tarif);
                    builder.AddContent(84, tarif);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(85, "<div style=\"height:8px;\"></div>");

                builder.OpenElement(86, "div");
                builder.AddMarkupContent(87, "<div class=\"control-caption\"><label for=\"poznamka\">Poznámka (nepovinné)</label></div>");
                builder.OpenElement(88, "div");
                builder.OpenElement(89, "input");
                builder.AddAttribute(90, "style", "max-width: 650px;");
                builder.AddAttribute(91, "type", "text");
                builder.AddAttribute(92, "maxlength", "255");
                builder.AddAttribute(93, "autocomplete", "off");
                builder.AddAttribute(94, "id", "poznamka");
                builder.AddAttribute(95, "value", BindConverter.FormatValue(Poznamka));
                builder.AddAttribute(96, "onchange", EventCallback.Factory.CreateBinder(this, value => Poznamka = value, Poznamka));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(97, "<div style=\"height:8px;\"></div>");

                builder.OpenElement(98, "p");
                // Rendered as raw markup, like the price list.
                builder.AddContent(99, (MarkupString)InfoTextObjednavky);
                builder.CloseElement();

                if (!string.IsNullOrEmpty(sendOrderErrorMessage))
                {
                    builder.OpenElement(100, "p");
                    builder.AddAttribute(101, "style", "color:red;");
                    builder.AddContent(102, sendOrderErrorMessage);
                    builder.CloseElement();
                }

                builder.AddMarkupContent(103, "<div style=\"height:8px;\"></div>");
                builder.OpenElement(104, "div");
                builder.OpenElement(105, "button");
                builder.AddAttribute(106, "style", "background-color: #4CAF50;max-width: 200px;");
                builder.AddAttribute(107, "class", "card-button");
                builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendOrderClick));
                builder.AddMarkupContent(109, "Odeslat objednávku");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(110, "<div style=\"height:8px;\"></div><div style=\"height:8px;\"></div>");
            builder.AddMarkupContent(111, "<div><div class=\"control-caption-headline\">Copyright</div></div><div style=\"height:8px;\"></div>");
            builder.AddMarkupContent(112, "<div><div>MiniFrame S3 Copyright © Vzorový Vývojář, s.r.o.</div></div><div style=\"height:8px;\"></div>");
            builder.AddMarkupContent(113, "<div><div>Money S3 je zapsaná mezinárodní slovní a grafická ochranná známka společnosti Seyfor, a.s.</div></div>");
            // Closes the grid container opened at sequence 5 and then the working container opened
            // at sequence 3.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The steps run in a fixed order: base initialisation, module check, the license expiry
        /// text, three independent downloads, form prefill, and finally pageIsReady. Each download
        /// has its own try/catch, so one failure does not stop the others.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Cleared before the base initialisation awaits, so any render it triggers stops at
            // the pageIsReady check in BuildRenderTree.
            pageIsReady = false;
            await base.OnInitializedAsync();
            // When SetModule returns false, pageIsReady stays false and the page body never renders.
            if (!SetModule(AppModuleTypeEnum.EditLicenseInfoCard)) return;

            if (BaseApplication.DEMOVersion)
                LicExpirationText = "neomezeně";
            else
                LicExpirationText = BaseApplication.LoginInfo.LicExpiration.ToString("d.M.yyyy");

            try
            {
                HttpClient webCeniky = new HttpClient();
                // The fixed URL is passed through BaseApplication.GetServiceURL before the
                // request. The same is done for every request on this page.
                PriceListText = await webCeniky.GetStringAsync(BaseApplication.GetServiceURL("https://miniframe.example/api/getdocument?doctype=pricelist_html"));
            }catch 
            {
                // This text fills the price-list section, so the user sees a message instead of an
                // empty block.
                PriceListText = "Ceník se nepodařilo stáhnout. Ověřte připojení k internetu a zkuste to znovu.";
            }

            try
            {
                HttpClient webInfoText = new HttpClient();
                InfoTextObjednavky = await webInfoText.GetStringAsync(BaseApplication.GetServiceURL("https://miniframe.example/api/getdocument?doctype=orderinfo_html"));
            }
            catch { }

            try
            {
                HttpClient webCenikyTarif = new HttpClient();
                PriceListTarif = await webCenikyTarif.GetStringAsync(BaseApplication.GetServiceURL("https://miniframe.example/api/getdocument?doctype=pricelist_tarif_dat"));
                // Split always returns at least one element, even for an empty string, so
                // x[x.Length - 1] cannot index out of range. With "A;B;C" the default tariff
                // becomes "C".
                var x = PriceListTarif.Split(';');
                NazevTarifu = x[x.Length - 1];
            }
            catch {  }
            
            // In the DEMO version, company name and ICO start empty and must be typed. Email is
            // prefilled from LoginName in both modes.
            NazevFirmy = BaseApplication.DEMOVersion ? string.Empty : BaseApplication.LoginInfo.NazevFirmy;
            ICO = BaseApplication.DEMOVersion ? string.Empty : BaseApplication.LoginInfo.ICO;
            Email = BaseApplication.LoginName;

            // Set only after every await above, so the first full render already has all
            // downloaded texts and prefilled fields.
            pageIsReady = true;

            // The discarded task means initialisation finishes without waiting for the JavaScript
            // function OnScrollEvent.
            _ = JsRuntime.InvokeVoidAsync("OnScrollEvent");                        
        }

        private void OrderTarifClick()
        {
            // Switching this flag replaces the order button with the form on the next render. The
            // fields keep the values prefilled during initialisation.
            showOrderTarif = true;
            StateHasChanged();
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failing one sets its message and returns, so
        /// only one error is shown at a time. The e-mail check only requires an '@' and a '.'
        /// somewhere: "a.b@c" passes, while "ab@c" fails.
        /// </summary>
        private async Task SendOrderClick()
        {
            if (string.IsNullOrEmpty(NazevFirmy)) 
            {
                sendOrderErrorMessage = "Je nutné vyplnit kolonku Název firmy.";
                StateHasChanged();
                return;
            }
            if (string.IsNullOrEmpty(ICO))
            {
                sendOrderErrorMessage = "Je nutné vyplnit kolonku IČO.";
                StateHasChanged();
                return;
            }
            if (string.IsNullOrEmpty(Email))
            {
                sendOrderErrorMessage = "Je nutné vyplnit kolonku Kontaktní e-mail.";
                StateHasChanged();
                return;
            }
            if (!Email.Contains("@") || !Email.Contains("."))
            {
                sendOrderErrorMessage = "Kontaktní e-mail nemá platný formát.";
                StateHasChanged();
                return;
            }
            if (string.IsNullOrEmpty(NazevTarifu))
            {
                sendOrderErrorMessage = "Je nutné vyplnit kolonku Název požadovaného tarifu.";
                StateHasChanged();
                return;
            }

            bool success = false;
            // Clearing the message here removes any earlier validation error before the request
            // starts.
            sendOrderErrorMessage = string.Empty;
            // ShowProgress is paired with the HideProgress call after the try/catch, which runs on
            // both the success path and the exception path.
            ShowProgress();

            string result = string.Empty;
            try
            {
                HttpClient web = new HttpClient();
                // Each value is URL-encoded before being put into the query string. For example,
                // "A & B" becomes "A+%26+B", so spaces and ampersands cannot break the parameter
                // list.
                result = await web.GetStringAsync(BaseApplication.GetServiceURL(string.Format("https://miniframe.example/api/sendorder?nazevfirmy={0}&ico={1}&email={2}&nazevtarifu={3}&poznamka={4}",
                    System.Web.HttpUtility.UrlEncode(NazevFirmy), System.Web.HttpUtility.UrlEncode(ICO), System.Web.HttpUtility.UrlEncode(Email), 
                    System.Web.HttpUtility.UrlEncode(NazevTarifu), System.Web.HttpUtility.UrlEncode(Poznamka))));

                // The server signals success with the exact body "0". Any other body is shown to
                // the user verbatim as the error message.
                if (result == "0") success = true;
                else sendOrderErrorMessage = result;
            }
            catch 
            {
                sendOrderErrorMessage = "Nastala chyba při odesílání objednávky. Zkontrolujte připojení k internetu a zkuste to znovu.";
            }

            HideProgress();

            if (success)
            {
                // After a success, the form closes but the entered values stay in the properties,
                // so reopening it shows them again.
                ShowAnyMessage("Objednávka byla úspěšně odeslána. Co nejdříve vás budeme kontaktovat na zadaném e-mailu.");
                showOrderTarif = false;
            }

            // Re-renders in every outcome, so the error message or the closed form becomes
            // visible.
            StateHasChanged();
        }

        /// <summary>
        /// Receives BaseAppRoutines' main-button callback. Only button 2 has an effect here; any
        /// other number is ignored.
        /// </summary>
        private void MainButtonClick(int ButtonNumber)
        {
            if (ButtonNumber == 2) navManager.NavigateTo("/mainpanel");
        }
    }
}
