/*
 * Renders the main menu page: a two-column grid of tiles, an optional dismissible account message
 * and the logged-in user name, all drawn from BaseApplication.LoginInfo. OnInitializedAsync runs
 * the base initialization and SetModule, may send the user to account settings, and then sets
 * pageIsReady so BuildRenderTree draws the body. Each tile's click handler checks the matching
 * rights flag and, for most document and list tiles, a license flag. On failure it shows an error
 * through the base page; otherwise it navigates to another route. Document tiles all go to
 * /documentlist and differ only by the moneymodule query number. The shared routines component
 * reports main-button numbers back to MainButtonClick.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MiniFrameS3.Components.Shared;
using static MiniFrameS3.Components.Shared.Common;
using System.Runtime.CompilerServices;

namespace MiniFrameS3.Components.Pages
{
    /// <summary>
    /// The page answers at /mainpanel. The tiles lead to other routes, and the logout button leads
    /// back to the root route.
    /// </summary>
    [Route("/mainpanel")]
    public class MainPanel : BaseAppPage
    {
        /// <summary>
        /// Every click handler navigates through this service with forceLoad false, so the Blazor
        /// router handles the move instead of a full page reload.
        /// </summary>
        [Inject] private NavigationManager navManager { get; set; }

        /// <summary>
        /// Both texts are read once, when the component instance is created. All rights-and-license
        /// checks below reuse them.
        /// </summary>
        private string accessDeniedText = Utils.GetAccessDeniedText();
        private string licenseDeniedText = Utils.GetLicenseDeniedText();

        #region Protected and publoc methods...

        /// <summary>
        /// BuildRenderTree
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // BaseAppRoutines is emitted before the pageIsReady check, so it is present while the page is
            // still initializing and also when SetModule refuses the page. Its main-button clicks
            // arrive in MainButtonClick as a number.
            builder.OpenComponent<BaseAppRoutines>(0);
            // The refresh sign comes from the base page and is passed through unchanged, so the
            // routines component can be told to redraw.
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            // pageIsReady stays false until OnInitializedAsync has finished. Until then only the routines
            // component renders, with no tiles and no message panel.
            if (!pageIsReady)
            {
                return;
            }

            // Login info is read again on every render, so tile visibility follows the current
            // rights flags and not a snapshot taken at initialization.
            var loginInfo = BaseApplication.LoginInfo;

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");

            // The panel needs both a non-empty text and the app-wide dismiss flag still unset. The
            // flag lives on BaseApplication, so once dismissed the panel stays hidden on later
            // visits too.
            if (!string.IsNullOrEmpty(loginInfo.AccountScreenMessageInfoText) && !BaseApplication.DoNotShowAccountScreenMessageInfoText)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "account-screen-message-info-panel");
                builder.OpenElement(7, "a");
                // The empty href makes the element look and behave like a link. The preventDefault
                // on the next line stops the browser from following it, which would reload the
                // current address, so only the callback runs.
                builder.AddAttribute(8, "href", "");
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DoNotShowAccountScreenMessageInfoTextClick));
                builder.AddEventPreventDefaultAttribute(10, "onclick", true);
                builder.AddContent(11, "zavřít zprávu");
                builder.CloseElement();
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "account-screen-message-info-text");
                // The MarkupString cast inserts the account message as raw HTML instead of escaped
                // text, so any tags in it are rendered.
                builder.AddContent(14, (MarkupString)loginInfo.AccountScreenMessageInfoText);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "grid-container");
            // The four columns are tile, 8px gap, tile, 8px gap, so each visual row holds two
            // tiles. Each tile plus its trailing empty div fills two cells.
            builder.AddAttribute(17, "style", "display: grid; grid-gap: 1px; grid-template-columns: 1fr 8px 1fr 8px; grid-template-rows: auto;");

            // Array order is display order. Visible decides whether the tile is drawn at all. The
            // first tile shows when any one of the nine report rights is set. Help, agenda select,
            // app settings and license info tiles are always shown.
            var tiles = new (bool Visible, Action Click, string ImageClass, string Text)[]
            {
                (loginInfo.AR_SalesReport || loginInfo.AR_CompanyProfit || loginInfo.AR_TurnoverCustomers || loginInfo.AR_Debtors
                    || loginInfo.AR_Creditors || loginInfo.AR_InvoicesDue || loginInfo.AR_CashBankState || loginInfo.AR_GlobalAction
                    || loginInfo.AR_GlobalSearch, OverviewReportsClick, "overviewreports-image", "Přehledové sestavy"),
                (loginInfo.AR_Prodejky, SaleSlipsClick, "document-image", "Prodejky"),
                (loginInfo.AR_FakturyVystavene, IssuedInvoicesClick, "document-image", "Faktury vystavené"),
                (loginInfo.AR_FakturyPrijate, ReceivedInvoicesClick, "document-image", "Faktury přijaté"),
                (loginInfo.AR_ObjednavkyPrijate, ReceivedOrdersClick, "document-image", "Objednávky přijaté"),
                (loginInfo.AR_ObjednavkyVystavene, IssuedOrdersClick, "document-image", "Objednávky vystavené"),
                (loginInfo.AR_DodaciListyVystavene, IssuedDeliveryNotesClick, "document-image", "Dodací listy vystavené"),
                (loginInfo.AR_DodaciListyPrijate, ReceivedDeliveryNotesClick, "document-image", "Dodací listy přijaté"),
                (loginInfo.AR_NabidkyVystavene, IssuedOffersClick, "document-image", "Nabídky vystavené"),
                (loginInfo.AR_NabidkyPrijate, ReceivedOffersClick, "document-image", "Nabídky přijaté"),
                (loginInfo.AR_PoptavkyPrijate, ReceivedInquiriesClick, "document-image", "Poptávky přijaté"),
                (loginInfo.AR_PoptavkyVystavene, IssuedInquiriesClick, "document-image", "Poptávky vystavené"),
                (loginInfo.AR_SkladoveZasoby, WarehouseQueryCardClick, "warehousestock-image", "Zásoby na skladě"),
                (loginInfo.AR_AdresarFirem, BusinessDirectoryListClick, "businessdirectory-image", "Adresář firem"),
                (loginInfo.AR_Kosik, ShoppingCartListClick, "shoppingcart-image", "Historie košíku"),
                (true, HelpClick, "help-image", "Nápověda"),
                (true, AgendaSelectClick, "agendaselect-image", "Výběr agendy Money"),
                (loginInfo.IsAdmin, UsersSettingsClick, "userssettings-image", "Seznam uživatelů"),
                (true, AccountSettingsClick, "accountsettings-image", "Nastavení aplikace"),
                (true, LicenseInfoClick, "licenseinfo-image", "Informace o licenci a podpoře")
            };

            // Only visible tiles are counted, so hidden tiles leave no holes and the row parity
            // depends on the visible tiles alone.
            int shownTiles = 0;
            foreach (var tile in tiles)
            {
                if (!tile.Visible)
                {
                    continue;
                }

                shownTiles++;
                // A full-width 8px spacer is emitted before the 1st, 3rd, 5th and later odd
                // visible tiles, so a new row starts there. Example: with 5 visible tiles, spacers
                // come before tiles 1, 3 and 5, giving rows of 2, 2 and 1.
                if (shownTiles % 2 != 0)
                {
                    builder.AddMarkupContent(18, "<div style=\"grid-column: 1 / span 4; height:8px;\"></div>");
                }

                // Sequence numbers 18 to 28 are constants inside the loop, so every iteration
                // reuses the same numbers, as usual for loops in a hand-written render tree.
                builder.OpenElement(19, "div");
                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "class", "settings-panel-button");
                // The tile's parameterless Action is wrapped as a mouse-event callback that
                // ignores the event arguments. Using this as receiver makes the page re-render
                // after the handler runs, so messages shown by the handler appear.
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, tile.Click));
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", tile.ImageClass);
                builder.CloseElement();
                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "settings-panel-button-text");
                builder.AddContent(27, tile.Text);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // This empty div takes the 8px gap column after each tile, keeping the pair of
                // tile and gap aligned with the column template.
                builder.AddMarkupContent(28, "<div></div>");
            }

            // Closes the grid container. The user line below sits outside the grid.
            builder.CloseElement();

            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "style", "text-align: center;");
            builder.AddContent(31, "Přihlášený uživatel: ");
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "style", "color: white;");
            // The login name goes in through AddContent, so unlike the account message it is
            // rendered as escaped text.
            builder.AddContent(34, BaseApplication.LoginName);
            builder.CloseElement();
            builder.CloseElement();

            // Closes the working container opened before the message panel.
            builder.CloseElement();
        }

        /// <summary>
        /// OnInitializedAsync
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // pageIsReady is cleared before the base initialization is awaited, so any render during that
            // await shows no tiles.
            pageIsReady = false;
            await base.OnInitializedAsync();

            // If the module is refused, pageIsReady stays false and the page body is never drawn.
            if (!SetModule(AppModuleTypeEnum.MainPanel))
            {
                return;
            }

            // The automatic redirect to account settings happens only outside the demo version,
            // when the login has no S3 API domain and the first-settings skip flag is not set.
            if (!BaseApplication.DEMOVersion && string.IsNullOrEmpty(BaseApplication.LoginInfo.S3APIDomain) && !BaseApplication.DoNotShowFirstAccountSettings)
            {
                // Navigation is requested, but execution continues, so pageIsReady is still set
                // below.
                AccountSettingsClick();
            }

            pageIsReady = true;
        }

        #endregion


        #region Privates...

        /// <summary>
        /// AccountSettingsClick
        /// </summary>
        private void AccountSettingsClick()
        {
            // No rights or license check. The tile is always visible.
            navManager.NavigateTo("/accountcard", false);
        }

        /// <summary>
        /// LicenseInfoClick
        /// </summary>
        private void LicenseInfoClick()
        {
            // No rights or license check. The tile is always visible.
            navManager.NavigateTo("/licenseinfocard", false);
        }

        /// <summary>
        /// UsersSettingsClick
        /// </summary>
        private void UsersSettingsClick()
        {
            // The demo check runs first, so in the demo version even an administrator gets the
            // informational message and not the user list.
            if (BaseApplication.DEMOVersion)
            {
                // The message contains HTML tags, so ShowAnyMessage is given markup rather than
                // plain text.
                ShowAnyMessage("Tato funkce <span style='color: darkorange;'><b>není v DEMO verzi dispozici</b></span>, " +
                    "protože se zobrazují data z fiktivní agendy." +
                    "<p>V licencované verzi můžete pomocí této funkce editovat seznam uživatelů aplikace MiniFrame S3 a jejich práva.</p>");
                return;
            }

            // The tile is visible only to administrators, but the handler still checks IsAdmin
            // itself, so reaching it by another path is refused as well.
            if (!BaseApplication.LoginInfo.IsAdmin)
            {
                ShowErrorMessage("Seznam uživatelů může editovat pouze administrátor.");
                return;
            }

            navManager.NavigateTo("/userlist", false);
        }

        /// <summary>
        /// BusinessDirectoryListClick
        /// </summary>
        private void BusinessDirectoryListClick()
        {
            // The order is rights first, then license. A user with the right but without the
            // license still sees the tile, because visibility uses only the AR flag, and gets the
            // license message on click.
            if (!BaseApplication.LoginInfo.AR_AdresarFirem)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicAdresarFirem)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo("/businessdirectorylist", false);
        }

        /// <summary>
        /// IssuedInvoicesClick
        /// </summary>
        private void IssuedInvoicesClick()
        {
            // The same rights-then-license order applies here. On success the invoice list opens
            // with the issued-invoice module number.
            if (!BaseApplication.LoginInfo.AR_FakturyVystavene)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicFakturyVystavene)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            // The query value is the enum's integer, so renumbering MoneyModuleTypeEnum changes the
            // URLs that the document list receives.
            navManager.NavigateTo("/documentlist?moneymodule=" + (int)MoneyModuleTypeEnum.FakturaVystavena, false);
        }

        /// <summary>
        /// ReceivedInvoicesClick
        /// </summary>
        private void ReceivedInvoicesClick()
        {
            // This is the received-invoice variant of the check pair, using the received-invoice
            // flags and module number.
            if (!BaseApplication.LoginInfo.AR_FakturyPrijate)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicFakturyPrijate)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo("/documentlist?moneymodule=" + (int)MoneyModuleTypeEnum.FakturaPrijata, false);
        }

        /// <summary>
        /// OverviewReportsClick
        /// </summary>
        private void OverviewReportsClick()
        {
            // No check here. The tile is visible only when at least one report right is set, but
            // this handler itself allows the navigation unconditionally.
            navManager.NavigateTo("/overviewreportspanel", false);
        }

        /// <summary>
        /// AgendaSelectClick
        /// </summary>
        private void AgendaSelectClick()
        {
            // In the demo version agenda switching is refused with an informational message.
            // Otherwise the agenda selection card opens with no rights check.
            if (BaseApplication.DEMOVersion)
            {
                ShowAnyMessage("Tato funkce <span style='color: darkorange;'><b>není v DEMO verzi dispozici</b></span>, " +
                    "protože se zobrazují data z fiktivní agendy." +
                    "<p>V licencované verzi se pomocí této funkce můžete přepnout do jiné agendy Money S3.</p>");
                return;
            }

            navManager.NavigateTo("/agendaselectcard", false);
        }

        /// <summary>
        /// WarehouseQueryCardClick
        /// </summary>
        private void WarehouseQueryCardClick()
        {
            // The warehouse stock list is gated by the stock rights flag and then by the stock
            // license flag.
            if (!BaseApplication.LoginInfo.AR_SkladoveZasoby)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicSkladoveZasoby)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo("/warehousestockslist", false);
        }

        /// <summary>
        /// ReceivedOrdersClick
        /// </summary>
        private void ReceivedOrdersClick()
        {
            // This is the received-order variant of the pattern. Its module number sends the
            // document list to received orders.
            if (!BaseApplication.LoginInfo.AR_ObjednavkyPrijate)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicObjednavkyPrijate)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo("/documentlist?moneymodule=" + (int)MoneyModuleTypeEnum.ObjednavkaPrijata, false);
        }

        /// <summary>
        /// ShoppingCartListClick
        /// </summary>
        private void ShoppingCartListClick()
        {
            // The cart history list uses the same two-step gate as the other lists, with the cart
            // flags.
            if (!BaseApplication.LoginInfo.AR_Kosik)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicKosik)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo("/shoppingcartlist", false);
        }

        /// <summary>
        /// HelpClick
        /// </summary>
        private void HelpClick()
        {
            // No check. Help is always reachable.
            navManager.NavigateTo("/helpcard", false);
        }

        /// <summary>
        /// IssuedOrdersClick
        /// </summary>
        private void IssuedOrdersClick()
        {
            // This is the issued-order variant, using the issued-order rights and license flags.
            if (!BaseApplication.LoginInfo.AR_ObjednavkyVystavene)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicObjednavkyVystavene)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo("/documentlist?moneymodule=" + (int)MoneyModuleTypeEnum.ObjednavkaVystavena, false);
        }

        /// <summary>
        /// IssuedDeliveryNotesClick
        /// </summary>
        private void IssuedDeliveryNotesClick()
        {
            // This is the issued-delivery-note variant of the rights-then-license gate.
            if (!BaseApplication.LoginInfo.AR_DodaciListyVystavene)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicDodaciListyVystavene)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo("/documentlist?moneymodule=" + (int)MoneyModuleTypeEnum.DodaciListVystaveny, false);
        }

        /// <summary>
        /// ReceivedDeliveryNotesClick
        /// </summary>
        private void ReceivedDeliveryNotesClick()
        {
            // This is the received-delivery-note variant of the rights-then-license gate.
            if (!BaseApplication.LoginInfo.AR_DodaciListyPrijate)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicDodaciListyPrijate)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo("/documentlist?moneymodule=" + (int)MoneyModuleTypeEnum.DodaciListPrijaty, false);
        }

        /// <summary>
        /// SaleSlipsClick
        /// </summary>
        private void SaleSlipsClick()
        {
            // Sale slips use the same gate and open the document list with the sale-slip module
            // number.
            if (!BaseApplication.LoginInfo.AR_Prodejky)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicProdejky)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo("/documentlist?moneymodule=" + (int)MoneyModuleTypeEnum.Prodejka, false);
        }

        /// <summary>
        /// IssuedOffersClick
        /// </summary>
        private void IssuedOffersClick()
        {
            // This is the issued-offer variant, using the issued-offer rights and license flags.
            if (!BaseApplication.LoginInfo.AR_NabidkyVystavene)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicNabidkyVystavene)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo("/documentlist?moneymodule=" + (int)MoneyModuleTypeEnum.NabidkaVystavena, false);
        }

        /// <summary>
        /// ReceivedOffersClick
        /// </summary>
        private void ReceivedOffersClick()
        {
            // This is the received-offer variant, using the received-offer rights and license
            // flags.
            if (!BaseApplication.LoginInfo.AR_NabidkyPrijate)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicNabidkyPrijate)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo("/documentlist?moneymodule=" + (int)MoneyModuleTypeEnum.NabidkaPrijata, false);
        }

        /// <summary>
        /// ReceivedInquiriesClick
        /// </summary>
        private void ReceivedInquiriesClick()
        {
            // This is the received-inquiry variant, using the received-inquiry rights and license
            // flags.
            if (!BaseApplication.LoginInfo.AR_PoptavkyPrijate)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicPoptavkyPrijate)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo("/documentlist?moneymodule=" + (int)MoneyModuleTypeEnum.PoptavkaPrijata, false);
        }

        /// <summary>
        /// IssuedInquiriesClick
        /// </summary>
        private void IssuedInquiriesClick()
        {
            // This is the issued-inquiry variant, using the issued-inquiry rights and license
            // flags.
            if (!BaseApplication.LoginInfo.AR_PoptavkyVystavene)
            {
                ShowErrorMessage(accessDeniedText);
                return;
            }

            if (!BaseApplication.LoginInfo.LicPoptavkyVystavene)
            {
                ShowErrorMessage(licenseDeniedText);
                return;
            }

            navManager.NavigateTo("/documentlist?moneymodule=" + (int)MoneyModuleTypeEnum.PoptavkaVystavena, false);
        }

        /// <summary>
        /// DoNotShowAccountScreenMessageInfoTextClick
        /// </summary>
        private void DoNotShowAccountScreenMessageInfoTextClick()
        {
            // The flag is set on BaseApplication, so the dismissal outlives this page instance.
            // StateHasChanged re-renders at once, and the panel condition in BuildRenderTree then
            // fails.
            BaseApplication.DoNotShowAccountScreenMessageInfoText = true;
            StateHasChanged();
        }

        /// <summary>
        /// MainButtonClick
        /// </summary>
        /// <param name="ButtonNumber"></param>
        private void MainButtonClick(int ButtonNumber)
        {
            // Only button number 3 is handled. Any other number reported by the routines component
            // does nothing on this page.
            if (ButtonNumber == 3)
            {
                // Logout is requested by sending the user to the root route with a logout=1 query.
                navManager.NavigateTo("/?logout=1", false);
            }
        }

        #endregion
    }
}
