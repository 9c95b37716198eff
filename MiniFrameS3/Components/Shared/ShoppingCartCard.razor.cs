/*
 * Renders and drives a modal card for one shopping cart, with the render tree built by hand in
 * BuildRenderTree. OnInitializedAsync loads the cart identified by KosikID into a
 * ShoppingCartWorker. If ShoppingCallBackData names a finished selection (a customer, a final
 * recipient, or an invoice or offer to copy), that selection is applied and saved before the card
 * appears. The four tabs and all dialogs read and write shoppingCartWorker.CurrentShoppingCart
 * directly. The cart's Stav decides both whether inputs are editable and which buttons appear. The
 * component reports back only through ResultAction, which carries null, "x", an operation name or
 * a check result.
 */
using static MiniFrameS3.Components.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Devices;
using Newtonsoft.Json.Linq;
using System.Data;

namespace MiniFrameS3.Components.Shared;

public class ShoppingCartCard : BaseAppPage
{
    #region Parameters

    /// <summary>
    /// Values sent through this callback in this class: null after closing, storing, a failed load
    /// or a first send; "x" after deleting, after edit-settings action 1, or after resending a cart
    /// that opened as Ulozeno; an operation name such as "selectshoppingcartodberatel" before a
    /// selection screen; and the CheckMoneyDoklad result.
    /// </summary>
    [Parameter]
    public EventCallback<string> ResultAction { get; set; }
    /// <summary>
    /// Settings text parsed by SimpleSettings in LoadFormValues. Its
    /// warehousestockslist/OperationName entry picks which selection result, if any, is applied on
    /// open. businessdirectorylist/SelectedFirmaID or DocumentList/SelectedDokladID carry the
    /// chosen record.
    /// </summary>
    [Parameter]
    public string ShoppingCallBackData { get; set; }
    /// <summary>
    /// Passed to ShoppingCartWorker.Load. If loading fails, the worker's error is shown and
    /// OnInitializedAsync sends null through ResultAction.
    /// </summary>
    [Parameter]
    public int KosikID { get; set; }

    #endregion

    #region Vars

    /// <summary>
    /// Stays false while OnInitializedAsync runs, so BuildRenderTree shows only the wait indicator
    /// and does not touch shoppingCartWorker before LoadFormValues has created it.
    /// </summary>
    bool pageIsInitialized;
    /// <summary>
    /// Created in LoadFormValues and holds the cart header (CurrentShoppingCart) and its Items.
    /// Every tab, dialog and handler reads and writes through it. The same instance is handed to
    /// ShoppingCartSender and to the two settings dialogs.
    /// </summary>
    ShoppingCartWorker shoppingCartWorker;
    /// <summary>
    /// The item clicked on the Polozky tab, passed to ShoppingCartItemCard while
    /// ShowShoppingCartItemCard is true.
    /// </summary>
    ShoppingCartItem currentShoppingCartItem;
    /// <summary>
    /// Records which list (Strediska, Zakazky or Cinnosti) SelectControllingValue was opened for,
    /// so SelectControllingValueAction writes the returned value to the matching header field.
    /// </summary>
    ControllingValueType currentControllingValueType;
    /// <summary>
    /// Each show flag renders one overlay in BuildDialogs or one info panel in BuildMainPanel. A
    /// handler sets it and calls StateHasChanged, and the matching result callback clears it again.
    /// </summary>
    bool showSelectControllingValue;
    bool showSelectMassChangeSazbaDPHValue;
    bool showQRPaymentWindow;
    bool showSelectSleva;
    /// <summary>
    /// This flag and showDeleteKosikWarning give a two-click confirmation. The first click only
    /// sets the flag to show the warning; a second click while it is set performs the action.
    /// </summary>
    bool showClearKosikWarning;
    /// <summary>
    /// Set when a directory customer is chosen while the cart already has items. The clickable info
    /// panel it shows runs RecalculatePricesClick.
    /// </summary>
    bool showRecalculatePricesQuestion;
    bool showDeleteKosikWarning;
    /// <summary>
    /// Computed in EditClick as the negation of IsAnyShoppingCartRozpracovano, then passed to
    /// ShoppingCartEditSettings as CanEdit.
    /// </summary>
    bool canEditShoppingCart;
    /// <summary>
    /// Non-empty text shows a dark red panel above the tab content. It is filled by failed worker
    /// calls, the empty-cart check and the outdated VAT rate warning, and nothing in this class
    /// resets it to empty.
    /// </summary>
    string errorPanelText = string.Empty;
    /// <summary>
    /// Read per agenda in LoadFormValues. An empty value hides the QR Platba button; otherwise it
    /// is passed to QRPaymentWindow as IBAN.
    /// </summary>
    string kosikIBAN = string.Empty;
    /// <summary>
    /// Cart state captured right after loading, before any handler changes Stav. SendToMoneyDoWork
    /// uses it to tell a resend of a cart that opened as Ulozeno from a first send.
    /// </summary>
    ShoppingCartStavType stavOnStartForm;

    #endregion

    #region Props

    /// <summary>
    /// Chosen in LoadFormValues and changed only by the tab handlers. BuildMainPanel renders
    /// exactly one tab body from it.
    /// </summary>
    ShoppingCartCardTabType currentTab;
    /// <summary>
    /// Tab identifiers. The order on screen comes from BuildCaption (Souhrn, Hlavicka, Adresa,
    /// Polozky), not from the declaration order.
    /// </summary>
    private enum ShoppingCartCardTabType
    {
        Adresa,
        Hlavicka,
        Polozky,
        Souhrn
    }

    /// <summary>
    /// Per-agenda switch read in LoadFormValues. It shows the three copy-from-document buttons on
    /// the Souhrn tab.
    /// </summary>
    bool useCopyFromInvoice;
    /// <summary>
    /// Per-agenda switch passed to QRPaymentWindow as ZaokrouhlitCastku.
    /// </summary>
    bool useKosikQRRounding;

    /// <summary>
    /// Public flags that open the item card, the sender settings dialog and the edit settings
    /// dialog in BuildDialogs. Each dialog's action callback sets its own flag back to false.
    /// </summary>
    public bool ShowShoppingCartItemCard { get; set; }
    public bool ShowSenderSettings { get; set; }
    public bool ShowEditSettings { get; set; }

    /// <summary>
    /// Any Stav other than 0 locks the card. Inputs get readonly, the directory and select handlers
    /// return early, and CloseClick skips saving.
    /// </summary>
    bool isShoppingCardReadOnly => shoppingCartWorker.CurrentShoppingCart.Stav != 0;

    /// <summary>
    /// A non-zero AdresaCislo means the customer is linked to a directory entry. The Adresa tab
    /// then greys the customer fields and labels the directory button Zrušit instead of Výběr.
    /// </summary>
    bool adresaSelected => shoppingCartWorker.CurrentShoppingCart.AdresaCislo != 0;
    /// <summary>
    /// Same rule for the final recipient, based on KonPrijCislo.
    /// </summary>
    bool konPrijSelected => shoppingCartWorker.CurrentShoppingCart.KonPrijCislo != 0;

    /// <summary>
    /// Display-only text for the Souhrn tab. For example, 1234.5 becomes "1,234.50" followed by the
    /// home currency symbol under an en-US culture; separators follow the current culture. The
    /// setter exists only so AddReadOnlyField can build a binder, and it discards whatever it
    /// receives.
    /// </summary>
    string celkemBDPHForBind
    {
        get => $"{shoppingCartWorker.CurrentShoppingCart.CelkemBDPH.ToString("N2")} {BaseApplication.LoginInfo.SymbolDomaciMeny}";
        set
        {
            //do nothing
        }
    }

    /// <summary>
    /// Same pattern as celkemBDPHForBind, but for the total including VAT. This is also the amount
    /// QRPaymentWindow receives as Castka.
    /// </summary>
    string celkemSDPHForBind
    {
        get => $"{shoppingCartWorker.CurrentShoppingCart.CelkemSDPH.ToString("N2")} {BaseApplication.LoginInfo.SymbolDomaciMeny}";
        set
        {
            //do nothing
        }
    }

    /// <summary>
    /// Formats the last change as day.month.year hour:minute followed by "hod.". The empty setter
    /// only satisfies the binder.
    /// </summary>
    string lastChangeDateTimeForBind
    {
        get => $"{shoppingCartWorker.CurrentShoppingCart.LastChangeDateTime.ToString("dd.MM.yyyy HH:mm")} hod.";
        set
        {
            //do nothing
        }
    }

    /// <summary>
    /// Casts the numeric Stav to ShoppingCartStavType and lets Utils.GetShoppingCartStavHumanName
    /// produce the label.
    /// </summary>
    string stavForBind
    {
        get => Utils.GetShoppingCartStavHumanName((ShoppingCartStavType)shoppingCartWorker.CurrentShoppingCart.Stav);
        set
        {
            //do nothing
        }
    }

    /// <summary>
    /// Shows the cart discount with two decimals and a percent sign; for example, 5 becomes
    /// "5.00%", with the decimal separator set by culture. The discount is changed only through the
    /// InputTextWindow opened by SlevaSelectClick.
    /// </summary>
    string slevaForBind
    {
        get => $"{shoppingCartWorker.CurrentShoppingCart.Sleva.ToString("N2")}%";
        set
        {
            //do nothing
        }
    }

    #endregion

    #region Methods

    #region Base methods

    /// <summary>
    /// Loads everything before the first real render. If LoadFormValues fails, ResultAction gets
    /// null, but pageIsInitialized is still set to true afterwards in both cases. The final
    /// StateHasChanged switches the view from the wait indicator to the card.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        pageIsInitialized = false;
        await base.OnInitializedAsync();
        if (await LoadFormValues() == false)
        {
            await ResultAction.InvokeAsync(null);
        }
        pageIsInitialized = true;
        StateHasChanged();
    }

    #endregion

    #region Render

    /// <summary>
    /// Until pageIsInitialized is true, only ProgressWait is emitted and the method returns. After
    /// that, a modal div with z-index 100 holds the caption, the main panel and the buttons. Each
    /// helper gets one sequence number here and opens a region with it, so its internal numbering
    /// can restart at 0 without clashing with numbers used elsewhere.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!pageIsInitialized)
        {
            builder.OpenComponent<ProgressWait>(0);
            builder.AddComponentParameter(1, "LoadingWaitText", "");
            builder.AddComponentParameter(2, "AllowCancel", false);
            builder.CloseComponent();
            return;
        }
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "modal");
        builder.AddAttribute(5, "style", "z-index: 100;");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-content");
        BuildCaption(builder, 8);
        BuildMainPanel(builder, 9);
        BuildButtons(builder, 10);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Title plus a four-column grid of tabs. The Polozky label includes the current item count;
    /// for example, three items give "Položky (3)".
    /// </summary>
    void BuildCaption(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-content-caption");
        // Caption text and an 8px spacer div, added as raw markup.
        builder.AddMarkupContent(2, "Košík\n<div style=\"height: 8px;\"></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "grid-container");
        builder.AddAttribute(5, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto auto auto auto; grid-template-rows: auto;");
        AddTab(builder, 6, "Souhrn", ShoppingCartCardTabType.Souhrn, SouhrnTabClick);
        AddTab(builder, 7, "Hlavička", ShoppingCartCardTabType.Hlavicka, HlavickaTabClick);
        AddTab(builder, 8, "Adresa", ShoppingCartCardTabType.Adresa, AdresaTabClick);
        AddTab(builder, 9, $"Položky ({shoppingCartWorker.Items.Count})", ShoppingCartCardTabType.Polozky, PolozkyTabClick);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The active tab is drawn white on a lighter grey, the others grey on dark grey. The sync
    /// handler is wrapped in an EventCallback, which re-renders this component after it runs.
    /// </summary>
    void AddTab(RenderTreeBuilder builder, int sequence, string text, ShoppingCartCardTabType tab, Action onClick)
    {
        bool isActive = currentTab == tab;
        string textColor = isActive ? "white" : "#a3a3a3";
        string backColor = isActive ? "#666666" : "#404040";
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(2, "style", $"cursor:pointer; background-color: {backColor}; padding: 5px; border-radius: 5px 5px 0px 0px; color: {textColor};");
        builder.AddContent(3, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Fixed 500px panel. It first shows the info panels (error, clear warning, delete warning,
    /// recalculation prompt), then any open dialogs, then the body of the current tab. The final
    /// else makes Polozky the fallback for any tab value not tested before it.
    /// </summary>
    void BuildMainPanel(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-content-mainpanel");
        builder.AddAttribute(2, "style", "height: 500px;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "modal-text");
        if (!string.IsNullOrEmpty(errorPanelText))
        {
            AddInfoPanel(builder, 5, "background-color: darkred;", errorPanelText, null);
        }
        if (showClearKosikWarning)
        {
            // The text tells the user to press Vyčistit again, which matches the second-click step
            // in ClearKosikClick.
            AddInfoPanel(builder, 6, "background-color: goldenrod;", "Opravdu chcete vyčistit celý košík (včetně adresy a položek)? Chcete-li pokračovat, znovu nyní klepněte na tlačítko [Vyčistit].", null);
        }
        if (showDeleteKosikWarning)
        {
            // Asks for a second press of Smazat, which DeleteClick treats as confirmation.
            AddInfoPanel(builder, 7, "background-color: goldenrod;", "Varování: jedná se o nevratnou operaci, opravdu chcete smazat tento uložený košík? Chcete-li pokračovat, znovu nyní klepněte na tlačítko [Smazat].", null);
        }
        if (showRecalculatePricesQuestion)
        {
            // The only clickable info panel. The pointer cursor marks it, and a click runs
            // RecalculatePricesClick.
            AddInfoPanel(builder, 8, "background-color: goldenrod; cursor: pointer;", "Došlo ke změně adresy. Pokud chcete přepočítat prodejní ceny všech položek, klepněte na tuto zprávu.", RecalculatePricesClick);
        }
        // Dialogs are emitted inside the main panel before the tab body. Their ZindexValue of 300
        // lifts them above the card's z-index of 100.
        BuildDialogs(builder, 9);
        if (currentTab == ShoppingCartCardTabType.Adresa)
        {
            BuildAdresaTab(builder, 10);
        }
        else if (currentTab == ShoppingCartCardTabType.Hlavicka)
        {
            BuildHlavickaTab(builder, 11);
        }
        else if (currentTab == ShoppingCartCardTabType.Souhrn)
        {
            BuildSouhrnTab(builder, 12);
        }
        else
        {
            BuildPolozkyTab(builder, 13);
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// One full-width coloured panel. onClick may be null, in which case no onclick attribute is
    /// emitted and the panel is plain text.
    /// </summary>
    void AddInfoPanel(RenderTreeBuilder builder, int sequence, string style, string text, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grid-container");
        builder.AddAttribute(2, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-info-panel");
        builder.AddAttribute(5, "style", style);
        if (onClick != null)
        {
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        }
        builder.AddContent(7, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits every overlay whose flag is set, each at its own fixed sequence number so the renderer
    /// can diff them independently. Several can show at once. The progress and error overlays are
    /// driven by shared BaseApplication fields rather than by this component's own flags.
    /// </summary>
    void BuildDialogs(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        // Plain wait indicator for background downloads. The next block shows a cancellable
        // indicator whenever DownloadDataIsProgressWithTextAndCancel has text, which is how
        // CheckInMoneyClick, SendToMoneyDoWork and RecalculatePricesClick report progress.
        if (BaseApplication.DownloadDataIsProgress)
        {
            builder.OpenComponent<ProgressWait>(0);
            builder.AddComponentParameter(1, "LoadingWaitText", "");
            builder.AddComponentParameter(2, "AllowCancel", false);
            builder.CloseComponent();
        }
        if (!string.IsNullOrEmpty(BaseApplication.DownloadDataIsProgressWithTextAndCancel))
        {
            builder.OpenComponent<ProgressWait>(3);
            builder.AddComponentParameter(4, "LoadingWaitText", BaseApplication.DownloadDataIsProgressWithTextAndCancel);
            builder.AddComponentParameter(5, "AllowCancel", true);
            builder.CloseComponent();
        }
        // The error box stays until ErrorMessageClose empties BaseApplication.ErrorMessageText.
        if (!string.IsNullOrEmpty(BaseApplication.ErrorMessageText))
        {
            builder.OpenComponent<ModalMsg>(6);
            builder.AddComponentParameter(7, "ModalMsgCaption", "Chyba");
            builder.AddComponentParameter(8, "IsErrorMessage", true);
            builder.AddComponentParameter(9, "ModalMsgText", BaseApplication.ErrorMessageText);
            builder.AddComponentParameter(10, "ModalMsgClose", EventCallback.Factory.Create<int>(this, ErrorMessageClose));
            builder.CloseComponent();
        }
        if (showSelectControllingValue)
        {
            builder.OpenComponent<SelectControllingValue>(11);
            // ValueType selects the list the dialog offers, and the chosen value arrives in
            // SelectControllingValueAction.
            builder.AddComponentParameter(12, "ValueType", currentControllingValueType);
            builder.AddComponentParameter(13, "ResultAction", EventCallback.Factory.Create<string>(this, SelectControllingValueAction));
            builder.AddComponentParameter(14, "ZindexValue", "300");
            builder.CloseComponent();
        }
        if (showSelectMassChangeSazbaDPHValue)
        {
            // The dialog's string result is split into rate and price type in
            // SelectMassChangeSazbaDPHValueAction.
            builder.OpenComponent<SelectMassChangeSazbaDPHValue>(15);
            builder.AddComponentParameter(16, "ResultAction", EventCallback.Factory.Create<string>(this, SelectMassChangeSazbaDPHValueAction));
            builder.AddComponentParameter(17, "ZindexValue", "300");
            builder.CloseComponent();
        }
        // The QR dialog receives the total with VAT, a fixed "CZK" currency, the variable symbol
        // and the customer name as the message. Opening it saves none of these.
        if (showQRPaymentWindow)
        {
            builder.OpenComponent<QRPaymentWindow>(18);
            builder.AddComponentParameter(19, "ResultAction", EventCallback.Factory.Create<string>(this, QRPaymentWindowAction));
            builder.AddComponentParameter(20, "IBAN", kosikIBAN);
            builder.AddComponentParameter(21, "Castka", shoppingCartWorker.CurrentShoppingCart.CelkemSDPH);
            builder.AddComponentParameter(22, "Mena", "CZK");
            builder.AddComponentParameter(23, "VariabilniSymbol", shoppingCartWorker.CurrentShoppingCart.VarSymbol);
            builder.AddComponentParameter(24, "ZpravaProPrijemce", shoppingCartWorker.CurrentShoppingCart.AdresaNazev);
            builder.AddComponentParameter(25, "ZindexValue", "300");
            builder.AddComponentParameter(26, "ZaokrouhlitCastku", useKosikQRRounding);
            builder.CloseComponent();
        }
        if (showSelectSleva)
        {
            // Decimal input window for the discount percentage, answered in SelectSlevaAction.
            builder.OpenComponent<InputTextWindow>(27);
            builder.AddComponentParameter(28, "Caption", "Zadejte slevu v %");
            builder.AddComponentParameter(29, "UseDecimalValue", true);
            builder.AddComponentParameter(30, "InputTextAction", EventCallback.Factory.Create<string>(this, SelectSlevaAction));
            builder.AddComponentParameter(31, "ZindexValue", "300");
            builder.CloseComponent();
        }
        // Item detail is opened with AddNew false, and it is read-only whenever the cart is
        // locked. CenoveHladiny is passed as a typed null so the parameter value has the expected
        // list type.
        if (ShowShoppingCartItemCard)
        {
            builder.OpenComponent<ShoppingCartItemCard>(32);
            builder.AddComponentParameter(33, "CurrentItem", currentShoppingCartItem);
            builder.AddComponentParameter(34, "AddNew", false);
            builder.AddComponentParameter(35, "ReadOnlyMode", isShoppingCardReadOnly);
            builder.AddComponentParameter(36, "CenoveHladiny", (List<CenovaHladinaList>)null);
            builder.AddComponentParameter(37, "ResultAction", EventCallback.Factory.Create<string>(this, ShoppingCartItemCardAction));
            builder.CloseComponent();
        }
        // OnlySendToMoney follows the locked state, and the dialog gets the same worker instance
        // this card edits.
        if (ShowSenderSettings)
        {
            builder.OpenComponent<ShoppingCartSenderSettings>(38);
            builder.AddComponentParameter(39, "ResultAction", EventCallback.Factory.Create<int>(this, ShoppingCartSenderSettingsAction));
            builder.AddComponentParameter(40, "OnlySendToMoney", isShoppingCardReadOnly);
            builder.AddComponentParameter(41, "CurrentWorker", shoppingCartWorker);
            builder.CloseComponent();
        }
        if (ShowEditSettings)
        {
            // CanEdit comes from EditClick, and the worker instance is shared with the dialog.
            builder.OpenComponent<ShoppingCartEditSettings>(42);
            builder.AddComponentParameter(43, "ResultAction", EventCallback.Factory.Create<int>(this, ShoppingCartEditSettingsAction));
            builder.AddComponentParameter(44, "CanEdit", canEditShoppingCart);
            builder.AddComponentParameter(45, "CurrentWorker", shoppingCartWorker);
            builder.CloseComponent();
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// Seven-column grid (75px, 8px, auto, 8px, auto, 8px, auto). Text fields span five or three
    /// columns, and the directory button sits in column 7. Values are written straight into
    /// CurrentShoppingCart through binders. A directory-linked field only gets a grey background;
    /// its readonly attribute depends on the cart state alone.
    /// </summary>
    void BuildAdresaTab(RenderTreeBuilder builder, int sequence)
    {
        // A full-width 8px row that forces the following fields onto a new grid row.
        const string spacer = "<div style=\"grid-column: 1 / span 7;height: 8px;\"></div>";
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grid-container");
        builder.AddAttribute(2, "style", "display: grid; grid-gap: 1px; grid-template-columns: 75px 8px auto 8px auto 8px auto; grid-template-rows: auto;");
        builder.AddMarkupContent(3, spacer);
        AddTextField(builder, 4, "grid-column: 1 / span 5;", "adresanazev", "Název odběratele", "255", shoppingCartWorker.CurrentShoppingCart.AdresaNazev, value => shoppingCartWorker.CurrentShoppingCart.AdresaNazev = value, adresaSelected);
        AddDirectoryButton(builder, 5, "selectadresa", adresaSelected ? "Zrušit" : "Výběr", SelectAdresaClick);
        builder.AddMarkupContent(6, spacer);
        AddTextField(builder, 7, "grid-column: 1 / span 3;", "adresaulice", "Ulice", "50", shoppingCartWorker.CurrentShoppingCart.AdresaUlice, value => shoppingCartWorker.CurrentShoppingCart.AdresaUlice = value, adresaSelected);
        AddTextField(builder, 8, "grid-column: 5 / span 3;", "adresamisto", "Místo", "40", shoppingCartWorker.CurrentShoppingCart.AdresaMisto, value => shoppingCartWorker.CurrentShoppingCart.AdresaMisto = value, adresaSelected);
        builder.AddMarkupContent(9, spacer);
        AddTextField(builder, 10, null, "adresapsc", "PSČ", "10", shoppingCartWorker.CurrentShoppingCart.AdresaPSC, value => shoppingCartWorker.CurrentShoppingCart.AdresaPSC = value, adresaSelected);
        AddTextField(builder, 11, "grid-column: 3 / span 5;", "adresastat", "Stát", "50", shoppingCartWorker.CurrentShoppingCart.AdresaStat, value => shoppingCartWorker.CurrentShoppingCart.AdresaStat = value, adresaSelected);
        builder.AddMarkupContent(12, spacer);
        AddTextField(builder, 13, "grid-column: 1 / span 3;", "adresaico", "IČO", "10", shoppingCartWorker.CurrentShoppingCart.AdresaICO, value => shoppingCartWorker.CurrentShoppingCart.AdresaICO = value, adresaSelected);
        AddTextField(builder, 14, "grid-column: 5 / span 3;", "adresadic", "DIČ", "20", shoppingCartWorker.CurrentShoppingCart.AdresaDIC, value => shoppingCartWorker.CurrentShoppingCart.AdresaDIC = value, adresaSelected);
        builder.AddMarkupContent(15, spacer);
        AddTextField(builder, 16, "grid-column: 1 / span 3;", "adresaemail", "E-mail", "255", shoppingCartWorker.CurrentShoppingCart.AdresaEmail, value => shoppingCartWorker.CurrentShoppingCart.AdresaEmail = value, adresaSelected);
        AddTextField(builder, 17, "grid-column: 5 / span 3;", "adresatelefon", "Telefon", "20", shoppingCartWorker.CurrentShoppingCart.AdresaTelefon, value => shoppingCartWorker.CurrentShoppingCart.AdresaTelefon = value, adresaSelected);
        // Checkboxes appear only for editable carts. With a linked customer, the box offers to
        // update that directory entry; without one, it offers to add the typed address as a new
        // entry.
        if (!isShoppingCardReadOnly)
        {
            builder.AddMarkupContent(18, spacer);
            if (adresaSelected)
            {
                AddCheckBox(builder, 19, "aktualizovatmoneyadresu", "aktualizovat tuto adresu v adresáři Money", shoppingCartWorker.CurrentShoppingCart.AktualizovatMoneyAdresu, value => shoppingCartWorker.CurrentShoppingCart.AktualizovatMoneyAdresu = value);
            }
            else
            {
                AddCheckBox(builder, 20, "pridatmoneyadresu", "přidat tuto novou adresu do adresáře Money", shoppingCartWorker.CurrentShoppingCart.PridatMoneyAdresu, value => shoppingCartWorker.CurrentShoppingCart.PridatMoneyAdresu = value);
            }
        }
        builder.AddMarkupContent(21, spacer);
        AddTextField(builder, 22, "grid-column: 1 / span 5;", "konprijnazev", "Název konečného příjemce", "255", shoppingCartWorker.CurrentShoppingCart.KonPrijNazev, value => shoppingCartWorker.CurrentShoppingCart.KonPrijNazev = value, konPrijSelected);
        // The final recipient can be picked from the directory only once the customer is linked.
        // Otherwise an empty div fills column 7 so the next spacer and fields keep their grid
        // positions.
        if (shoppingCartWorker.CurrentShoppingCart.AdresaCislo != 0)
        {
            AddDirectoryButton(builder, 23, "selectkonprij", konPrijSelected ? "Zrušit" : "Výběr", SelectKonPrijClick);
        }
        else
        {
            builder.AddMarkupContent(24, "<div></div>");
        }
        builder.AddMarkupContent(25, spacer);
        AddTextField(builder, 26, "grid-column: 1 / span 3;", "konprijulice", "Ulice", "50", shoppingCartWorker.CurrentShoppingCart.KonPrijUlice, value => shoppingCartWorker.CurrentShoppingCart.KonPrijUlice = value, konPrijSelected);
        AddTextField(builder, 27, "grid-column: 5 / span 3;", "konprijmisto", "Místo", "40", shoppingCartWorker.CurrentShoppingCart.KonPrijMisto, value => shoppingCartWorker.CurrentShoppingCart.KonPrijMisto = value, konPrijSelected);
        builder.AddMarkupContent(28, spacer);
        AddTextField(builder, 29, null, "konprijpsc", "PSČ", "10", shoppingCartWorker.CurrentShoppingCart.KonPrijPSC, value => shoppingCartWorker.CurrentShoppingCart.KonPrijPSC = value, konPrijSelected);
        AddTextField(builder, 30, "grid-column: 3 / span 5;", "konprijstat", "Stát", "50", shoppingCartWorker.CurrentShoppingCart.KonPrijStat, value => shoppingCartWorker.CurrentShoppingCart.KonPrijStat = value, konPrijSelected);
        builder.AddMarkupContent(31, spacer);
        AddTextField(builder, 32, "grid-column: 1 / span 3;", "konprijico", "IČO", "10", shoppingCartWorker.CurrentShoppingCart.KonPrijICO, value => shoppingCartWorker.CurrentShoppingCart.KonPrijICO = value, konPrijSelected);
        AddTextField(builder, 33, "grid-column: 5 / span 3;", "konprijdic", "DIČ", "20", shoppingCartWorker.CurrentShoppingCart.KonPrijDIC, value => shoppingCartWorker.CurrentShoppingCart.KonPrijDIC = value, konPrijSelected);
        // && binds tighter than ||. So the recipient's contact fields show when PridatMoneyKonPrij
        // is set, or when the recipient is linked to a firm other than the customer. For example,
        // AdresaCislo 5 and KonPrijCislo 5 with the flag false hides them.
        if (shoppingCartWorker.CurrentShoppingCart.PridatMoneyKonPrij || shoppingCartWorker.CurrentShoppingCart.KonPrijCislo != 0 && shoppingCartWorker.CurrentShoppingCart.KonPrijCislo != shoppingCartWorker.CurrentShoppingCart.AdresaCislo)
        {
            builder.AddMarkupContent(34, spacer);
            AddTextField(builder, 35, "grid-column: 1 / span 3;", "konprijemail", "E-mail", "255", shoppingCartWorker.CurrentShoppingCart.KonPrijEmail, value => shoppingCartWorker.CurrentShoppingCart.KonPrijEmail = value, konPrijSelected);
            AddTextField(builder, 36, "grid-column: 5 / span 3;", "konprijtelefon", "Telefon", "20", shoppingCartWorker.CurrentShoppingCart.KonPrijTelefon, value => shoppingCartWorker.CurrentShoppingCart.KonPrijTelefon = value, konPrijSelected);
        }
        // Offered only while the customer is linked and the recipient is not.
        if (adresaSelected && !konPrijSelected)
        {
            AddCheckBox(builder, 37, "pridatmoneykonprij", "přidat konečného příjemce do adresáře Money", shoppingCartWorker.CurrentShoppingCart.PridatMoneyKonPrij, value => shoppingCartWorker.CurrentShoppingCart.PridatMoneyKonPrij = value);
        }
        builder.AddMarkupContent(38, "<p style=\"height: 200px\"></p>");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Three-column header grid. Stredisko, Zakazka and Cinnost are read-only select boxes that
    /// open SelectControllingValue through their click handlers. The variable symbol (max 10
    /// characters) and a three-row note (max 255) are edited in place and become readonly when the
    /// cart is locked.
    /// </summary>
    void BuildHlavickaTab(RenderTreeBuilder builder, int sequence)
    {
        const string spacer = "<div style=\"grid-column: 1 / span 3;height: 8px;\"></div>";
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grid-container");
        builder.AddAttribute(2, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");
        builder.AddMarkupContent(3, spacer);
        // Each select box gets a ready EventCallback for its handler, and those handlers return
        // early on locked carts.
        AddSelectBoxField(builder, 4, null, "stredisko", "Středisko", false, shoppingCartWorker.CurrentShoppingCart.Stredisko, value => shoppingCartWorker.CurrentShoppingCart.Stredisko = value, EventCallback.Factory.Create<MouseEventArgs>(this, StrediskoSelectClick));
        AddSelectBoxField(builder, 5, "grid-column: 3 / span 1;", "zakazka", "Zakázka", false, shoppingCartWorker.CurrentShoppingCart.Zakazka, value => shoppingCartWorker.CurrentShoppingCart.Zakazka = value, EventCallback.Factory.Create<MouseEventArgs>(this, ZakazkaSelectClick));
        builder.AddMarkupContent(6, spacer);
        AddSelectBoxField(builder, 7, null, "cinnost", "Činnost", false, shoppingCartWorker.CurrentShoppingCart.Cinnost, value => shoppingCartWorker.CurrentShoppingCart.Cinnost = value, EventCallback.Factory.Create<MouseEventArgs>(this, CinnostSelectClick));

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "style", "grid-column: 3 / span 1;");
        builder.AddMarkupContent(10, CaptionMarkup("varsymbol", "Variabilní symbol", false));
        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "type", "text");
        builder.AddAttribute(13, "maxlength", "10");
        builder.AddAttribute(14, "autocomplete", "off");
        builder.AddAttribute(15, "id", "varsymbol");
        builder.AddAttribute(16, "readonly", isShoppingCardReadOnly);
        builder.AddAttribute(17, "value", BindConverter.FormatValue(shoppingCartWorker.CurrentShoppingCart.VarSymbol));
        // The binder writes the typed text into VarSymbol on change. SetUpdatesAttributeName tells
        // the renderer that this handler updates the value attribute, so the DOM stays in step
        // with the field.
        builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, value => shoppingCartWorker.CurrentShoppingCart.VarSymbol = value, shoppingCartWorker.CurrentShoppingCart.VarSymbol));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(19, spacer);

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "style", "grid-column: 1 / span 3;");
        builder.AddMarkupContent(22, CaptionMarkup("poznamka", "Poznámka", false));
        builder.OpenElement(23, "textarea");
        builder.AddAttribute(24, "type", "text");
        builder.AddAttribute(25, "maxlength", "255");
        builder.AddAttribute(26, "rows", "3");
        builder.AddAttribute(27, "autocomplete", "off");
        builder.AddAttribute(28, "id", "poznamka");
        builder.AddAttribute(29, "readonly", isShoppingCardReadOnly);
        builder.AddAttribute(30, "value", BindConverter.FormatValue(shoppingCartWorker.CurrentShoppingCart.Poznamka));
        // Same binding pattern as the variable symbol, applied to the header note.
        builder.AddAttribute(31, "onchange", EventCallback.Factory.CreateBinder(this, value => shoppingCartWorker.CurrentShoppingCart.Poznamka = value, shoppingCartWorker.CurrentShoppingCart.Poznamka));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Summary tab. Totals, discount, VAT rates, state and last change are shown read-only.
    /// Discount and VAT rates are select boxes whose clicks open dialogs. The action buttons below
    /// depend on the configured IBAN and the copy-from-document switch.
    /// </summary>
    void BuildSouhrnTab(RenderTreeBuilder builder, int sequence)
    {
        const string spacer = "<div style=\"grid-column: 1 / span 3;height: 8px;\"></div>";
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grid-container");
        builder.AddAttribute(2, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");
        builder.AddMarkupContent(3, spacer);
        // Totals use the display-only ForBind strings and are right-aligned.
        AddReadOnlyField(builder, 4, null, "celkembdph", "Celkem bez DPH", true, celkemBDPHForBind, value => celkemBDPHForBind = value);
        AddReadOnlyField(builder, 5, "grid-column: 3 / span 1;", "celkemsdph", "Celkem s DPH", true, celkemSDPHForBind, value => celkemSDPHForBind = value);
        builder.AddMarkupContent(6, spacer);
        AddSelectBoxField(builder, 7, null, "sleva", "Sleva", true, slevaForBind, value => slevaForBind = value, EventCallback.Factory.Create<MouseEventArgs>(this, SlevaSelectClick));
        // Shows the worker's SazbyDPHText. A click opens the mass VAT change dialog for editable
        // carts.
        AddSelectBoxField(builder, 8, "grid-column: 3 / span 1;", "sazbydphtext", "Použité sazby DPH", true, shoppingCartWorker.CurrentShoppingCart.SazbyDPHText, value => shoppingCartWorker.CurrentShoppingCart.SazbyDPHText = value, EventCallback.Factory.Create<MouseEventArgs>(this, SazbyDPHTextSelectClick));
        builder.AddMarkupContent(9, spacer);
        AddReadOnlyField(builder, 10, null, "stav", "Stav", false, stavForBind, value => stavForBind = value);
        AddReadOnlyField(builder, 11, "grid-column: 3 / span 1;", "lastchangedatetime", "Poslední změna", false, lastChangeDateTimeForBind, value => lastChangeDateTimeForBind = value);
        builder.AddMarkupContent(12, spacer);
        // Without a document number, an empty caption and div fill column 1, so Způsob platby
        // still lands in column 3 of the same row.
        if (string.IsNullOrEmpty(shoppingCartWorker.CurrentShoppingCart.MoneyDoklad))
        {
            builder.AddMarkupContent(13, "<div><div class=\"control-caption\"><label for=\"moneydoklad\"></label></div><div id=\"moneydoklad\"></div></div>");
        }
        else
        {
            AddReadOnlyField(builder, 14, null, "moneydoklad", "Číslo dokladu v Money", false, shoppingCartWorker.CurrentShoppingCart.MoneyDoklad, value => shoppingCartWorker.CurrentShoppingCart.MoneyDoklad = value);
        }
        BuildZpusobPlatbyField(builder, 15);
        builder.AddMarkupContent(16, spacer);
        // QR Platba appears only when an IBAN is configured for the agenda.
        if (!string.IsNullOrEmpty(kosikIBAN))
        {
            AddCardButton(builder, 17, "QR Platba", EventCallback.Factory.Create<MouseEventArgs>(this, QRPaymentWindowClick));
        }
        // The copy buttons depend only on the agenda switch, not on the cart state. Their handlers
        // refuse locked carts themselves.
        if (useCopyFromInvoice)
        {
            AddCardButton(builder, 18, "Převzít údaje z faktury (off-line)", EventCallback.Factory.Create<MouseEventArgs>(this, CopyFromInvoiceOffLineClick));
            AddCardButton(builder, 19, "Převzít údaje z faktury (on-line)", EventCallback.Factory.Create<MouseEventArgs>(this, CopyFromInvoiceOnLineClick));
            AddCardButton(builder, 20, "Převzít údaje z nabídky (on-line)", EventCallback.Factory.Create<MouseEventArgs>(this, CopyFromOfferOnLineClick));
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Locked carts show the payment method as a grey read-only input. Editable carts get a select
    /// offering only hotově and převodem, bound to ZpusobPlatby.
    /// </summary>
    void BuildZpusobPlatbyField(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "grid-column: 3 / span 1;");
        builder.AddMarkupContent(2, CaptionMarkup("zpusobplatby", "Způsob platby", false));
        builder.OpenElement(3, "div");
        if (isShoppingCardReadOnly)
        {
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "style", "background-color: lightgrey;");
            builder.AddAttribute(6, "type", "text");
            // AddAttribute with only a name emits the boolean readonly attribute without a value.
            builder.AddAttribute(7, "readonly");
            builder.AddAttribute(8, "id", "zpusobplatby");
            builder.AddAttribute(9, "value", BindConverter.FormatValue(shoppingCartWorker.CurrentShoppingCart.ZpusobPlatby));
            builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, value => shoppingCartWorker.CurrentShoppingCart.ZpusobPlatby = value, shoppingCartWorker.CurrentShoppingCart.ZpusobPlatby));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }
        else
        {
            // The select's value is bound through the same string binder a text input uses.
            builder.OpenElement(11, "select");
            builder.AddAttribute(12, "id", "zpusobplatby");
            builder.AddAttribute(13, "value", BindConverter.FormatValue(shoppingCartWorker.CurrentShoppingCart.ZpusobPlatby));
            builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, value => shoppingCartWorker.CurrentShoppingCart.ZpusobPlatby = value, shoppingCartWorker.CurrentShoppingCart.ZpusobPlatby));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(15, "option");
            builder.AddAttribute(16, "value", "hotově");
            builder.AddContent(17, "hotově");
            builder.CloseElement();
            builder.OpenElement(18, "option");
            builder.AddAttribute(19, "value", "převodem");
            builder.AddContent(20, "převodem");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits one clickable block per item, and a click calls ItemDetailClick. rowIndex alternates
    /// the row class: the first item moves 1 to 2 and gets list-grid-record2, the second moves 2 to
    /// 3, resets to 1 and gets list-grid-record, and so on. Sequence numbers repeat on each
    /// iteration inside the region, as render-tree loops normally do.
    /// </summary>
    void BuildPolozkyTab(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        int rowIndex = 1;
        foreach (ShoppingCartItem item in shoppingCartWorker.Items)
        {
            rowIndex++;
            if (rowIndex > 2)
            {
                rowIndex = 1;
            }
            string rowClass = rowIndex == 2 ? "list-grid-record2" : "list-grid-record";
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", rowClass);
            // The lambda captures item, which C# creates afresh for each foreach iteration, so
            // each row opens its own item.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ItemDetailClick(item)));
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "grid-container");
            builder.AddAttribute(5, "style", "display: grid; grid-gap: 1px; grid-template-columns: 45% 45% 10%; grid-template-rows: auto;");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "grid-column: 1 / span 3;");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "style", "color:white;");
            builder.AddContent(10, item.Popis);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "<div class=\"list-grid-record-small-caption\" style=\"grid-column: 1 / span 3;\">Katalog</div>");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "style", "grid-column: 1 / span 3;");
            builder.AddContent(14, item.Katalog);
            builder.CloseElement();
            builder.AddMarkupContent(15, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Cena za mj</div>");
            builder.AddMarkupContent(16, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Počet</div>");
            builder.AddMarkupContent(17, "<div class=\"list-grid-record-small-caption\">mj</div>");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "style", "text-align: right;");
            // Price and quantity always show two decimals; for example, 1.5 appears as 1.50
            // whatever the item's PocetDesMist is.
            builder.AddContent(20, item.CenaMJ.ToString("N2"));
            builder.CloseElement();
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "style", "text-align: right;");
            builder.AddContent(23, item.PocetMJ.ToString("N2"));
            builder.CloseElement();
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "style", "margin-left: 3px;");
            builder.AddContent(26, item.TextMJ);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // 8px gap after each item block.
            builder.AddMarkupContent(27, "<div style=\"height: 8px;\"></div>");
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// Button row in a five-column grid (auto, 8px, auto, 8px, auto) whose layout depends on Stav.
    /// A Stav outside the four handled values produces an empty row.
    /// </summary>
    void BuildButtons(RenderTreeBuilder builder, int sequence)
    {
        const string emptyCell = "<div></div>";
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-content-buttons");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "grid-container");
        builder.AddAttribute(4, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto 8px auto; grid-template-rows: auto;");
        switch ((ShoppingCartStavType)shoppingCartWorker.CurrentShoppingCart.Stav)
        {
            // Editable cart. Uzavřít saves and opens the sender dialog. Vyčistit goes through
            // DeleteClick, which clears rather than deletes when Stav is 0. Uložit saves and
            // closes.
            case ShoppingCartStavType.Rozpracovano:
                AddModalButton(builder, 5, null, "modal-btn-ok", "Uzavřít", SendToMoneyClick);
                builder.AddMarkupContent(6, emptyCell);
                AddModalButton(builder, 7, null, "modal-btn-delete", "Vyčistit", DeleteClick);
                builder.AddMarkupContent(8, emptyCell);
                AddModalButton(builder, 9, null, "modal-btn-close", "Uložit", CloseClick);
                break;

            // Sent cart. Ověřit spans the first three columns and checks the import status.
            case ShoppingCartStavType.Odeslano:
                AddModalButton(builder, 10, "grid-column: 1 / span 3;", "modal-btn-ok", "Ověřit", CheckInMoneyClick);
                builder.AddMarkupContent(11, emptyCell);
                AddModalButton(builder, 12, null, "modal-btn-close", "Zavřít", CloseClick);
                break;

            // Four empty cells push Zavřít into the fifth column, where it sits in the other
            // layouts.
            case ShoppingCartStavType.Overeno:
                builder.AddMarkupContent(13, emptyCell);
                builder.AddMarkupContent(14, emptyCell);
                builder.AddMarkupContent(15, emptyCell);
                builder.AddMarkupContent(16, emptyCell);
                AddModalButton(builder, 17, null, "modal-btn-close", "Zavřít", CloseClick);
                break;

            // Stored cart. The middle cell holds a nested three-column grid so Smazat and Upravit
            // share one column.
            case ShoppingCartStavType.Ulozeno:
                AddModalButton(builder, 18, null, "modal-btn-ok", "Odeslat", SendToMoneyClick);
                builder.AddMarkupContent(19, emptyCell);
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "grid-container");
                builder.AddAttribute(22, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");
                AddModalButton(builder, 23, null, "modal-btn-delete", "Smazat", DeleteClick);
                builder.AddMarkupContent(24, emptyCell);
                AddModalButton(builder, 25, null, "modal-btn-ok", "Upravit", EditClick);
                builder.CloseElement();
                builder.AddMarkupContent(26, emptyCell);
                AddModalButton(builder, 27, null, "modal-btn-close", "Zavřít", CloseClick);
                break;
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds caption HTML that is added with AddMarkupContent, so id and caption are inserted as
    /// raw markup. alignRight adds a text-align style; for example, ("sleva", "Sleva", true) gives
    /// a right-aligned div around a label for sleva.
    /// </summary>
    static string CaptionMarkup(string id, string caption, bool alignRight)
    {
        string alignStyle = alignRight ? " style=\"text-align: right\"" : string.Empty;
        return $"<div{alignStyle} class=\"control-caption\"><label for=\"{id}\">{caption}</label></div>";
    }

    /// <summary>
    /// Text input bound to one header string through setValue. maxLength becomes the HTML maxlength
    /// attribute, selected only greys the background, and readonly follows the locked state.
    /// </summary>
    void AddTextField(RenderTreeBuilder builder, int sequence, string columnStyle, string id, string caption, string maxLength, string value, Action<string> setValue, bool selected)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        if (columnStyle != null)
        {
            builder.AddAttribute(1, "style", columnStyle);
        }
        builder.AddMarkupContent(2, CaptionMarkup(id, caption, false));
        builder.OpenElement(3, "div");
        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "style", selected ? "background-color: lightgrey;" : string.Empty);
        builder.AddAttribute(6, "type", "text");
        builder.AddAttribute(7, "maxlength", maxLength);
        builder.AddAttribute(8, "autocomplete", "off");
        builder.AddAttribute(9, "id", id);
        builder.AddAttribute(10, "readonly", isShoppingCardReadOnly);
        builder.AddAttribute(11, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Read-only input styled as a select box. Typing is blocked, and the onClick callback opens
    /// the matching dialog. The binder is still attached, so setValue receives any change event the
    /// input raises.
    /// </summary>
    void AddSelectBoxField(RenderTreeBuilder builder, int sequence, string columnStyle, string id, string caption, bool alignRight, string value, Action<string> setValue, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        if (columnStyle != null)
        {
            builder.AddAttribute(1, "style", columnStyle);
        }
        builder.AddMarkupContent(2, CaptionMarkup(id, caption, alignRight));
        builder.OpenElement(3, "input");
        if (alignRight)
        {
            builder.AddAttribute(4, "style", "text-align: right");
        }
        builder.AddAttribute(5, "class", "select-box-input");
        builder.AddAttribute(6, "onclick", onClick);
        builder.AddAttribute(7, "type", "text");
        builder.AddAttribute(8, "readonly");
        builder.AddAttribute(9, "id", id);
        builder.AddAttribute(10, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Grey read-only display input. The binder needs a setValue delegate, which is why the ForBind
    /// properties carry empty setters.
    /// </summary>
    void AddReadOnlyField(RenderTreeBuilder builder, int sequence, string columnStyle, string id, string caption, bool alignRight, string value, Action<string> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        if (columnStyle != null)
        {
            builder.AddAttribute(1, "style", columnStyle);
        }
        builder.AddMarkupContent(2, CaptionMarkup(id, caption, alignRight));
        builder.OpenElement(3, "div");
        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "style", alignRight ? "text-align: right; background-color: lightgrey;" : "background-color: lightgrey;");
        builder.AddAttribute(6, "type", "text");
        builder.AddAttribute(7, "readonly");
        builder.AddAttribute(8, "id", id);
        builder.AddAttribute(9, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Full-width checkbox bound to a bool through the checked attribute. The label's for attribute
    /// makes its text toggle the box.
    /// </summary>
    void AddCheckBox(RenderTreeBuilder builder, int sequence, string id, string caption, bool value, Action<bool> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "grid-column: 1 / span 7;padding-top: 12px;");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "checkbox");
        builder.AddAttribute(4, "id", id);
        builder.AddAttribute(5, "style", "width:15px; height: 15px;");
        // FormatValue converts the bool for the checked attribute, and SetUpdatesAttributeName
        // names checked as the attribute this handler updates.
        builder.AddAttribute(6, "checked", BindConverter.FormatValue(value));
        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(8, $"<label for=\"{id}\" style=\"cursor: pointer;\">{caption}</label>");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Button in column 7 under an Adresář caption. It turns gray for locked carts, and the
    /// handlers it calls also return early in that state.
    /// </summary>
    void AddDirectoryButton(RenderTreeBuilder builder, int sequence, string id, string text, Func<Task> onClick)
    {
        string buttonColor = isShoppingCardReadOnly ? "gray" : "#0086b3";
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "grid-column: 7 / span 1;");
        builder.AddMarkupContent(2, $"<div class=\"control-caption\"><label style=\"margin-left: 8px;\" for=\"{id}\">Adresář</label></div>");
        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "id", id);
        builder.AddAttribute(5, "style", $"background-color: {buttonColor}; padding: 13px; width: auto; margin: 0px;");
        builder.AddAttribute(6, "class", "card-button");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(8, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Full-width action button on the Souhrn tab that takes a ready EventCallback.
    /// </summary>
    void AddCardButton(RenderTreeBuilder builder, int sequence, string text, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "grid-column: 1 / span 3;");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "style", "background-color: #0086b3;width: auto;padding: 8px;font-size: 13px;");
        builder.AddAttribute(4, "class", "card-button");
        builder.AddAttribute(5, "onclick", onClick);
        builder.AddContent(6, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Bottom-bar button. columnStyle lets a button span several columns, as Ověřit does.
    /// </summary>
    void AddModalButton(RenderTreeBuilder builder, int sequence, string columnStyle, string cssClass, string text, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        if (columnStyle != null)
        {
            builder.AddAttribute(1, "style", columnStyle);
        }
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", cssClass);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    #endregion

    #region Load and save methods

    /// <summary>
    /// Reads the per-agenda options, loads the cart, then applies any selection result found in
    /// ShoppingCallBackData. It returns false after reporting an error when loading, applying or
    /// saving fails, and OnInitializedAsync then sends null through ResultAction.
    /// </summary>
    async Task<bool> LoadFormValues()
    {
        bool Result = false;
        // All three options live in the section agenda_<LastAgendaID>; for example, agenda 7 uses
        // agenda_7. Each defaults to empty or false.
        SimpleSettings ss = new SimpleSettings(BaseApplication.LoginInfo.OtherAccountSettings,false);
        kosikIBAN = ss.ReadString($"agenda_{BaseApplication.LoginInfo.LastAgendaID}", "KosikIBAN", string.Empty);
        useCopyFromInvoice = ss.ReadBool($"agenda_{BaseApplication.LoginInfo.LastAgendaID}", "UseCopyFromInvoice", false);
        useKosikQRRounding = ss.ReadBool($"agenda_{BaseApplication.LoginInfo.LastAgendaID}", "UseKosikQRRounding", false);
        ss.Close();
        shoppingCartWorker = new ShoppingCartWorker();
        if (await shoppingCartWorker.Load(KosikID, true) == false)
        {
            ShowErrorMessage(shoppingCartWorker.ErrorMessage);
            return Result;
        }
        // Captured before any callback data changes the cart; see stavOnStartForm.
        stavOnStartForm = (ShoppingCartStavType)shoppingCartWorker.CurrentShoppingCart.Stav;
        // ss is reused for the callback data after the account settings object was closed above.
        ss = new SimpleSettings(ShoppingCallBackData,false);
        //Process result and continue
        string warehouseStockListOperationName = ss.ReadString("warehousestockslist", "OperationName", string.Empty);
        // These operation names match the strings the click handlers pass to ResultAction before
        // leaving for a selection screen.
        switch (warehouseStockListOperationName)
        {
            case "selectshoppingcartodberatel":
            case "selectshoppingcartkonprijemce":
                // After a successful apply, the cart is saved at once, so the selection persists
                // even if the card is later closed without Uložit. The Adresa tab is then shown.
                if (await SetNewOdberatelOrKonPrijemceFromShoppingCallBackData(warehouseStockListOperationName == "selectshoppingcartkonprijemce", ss) == false)
                {
                    StateHasChanged();
                    return Result;
                }
                if (await SaveFormValues() == false)
                {
                    return Result;
                }
                currentTab = ShoppingCartCardTabType.Adresa;
                break;

			// Invoice and offer variants differ here only in the module type passed on. Online
			// versus offline is decided again inside SetDokladValueFromShoppingCallBackData from
			// the same operation name.
			case "selectshoppingcartvfakturaoffline":
			case "selectshoppingcartvfakturaonline":
			case "selectshoppingcartvnabidkaoffline":
			case "selectshoppingcartvnabidkaonline":
				MoneyModuleTypeEnum copyDokladModuleType = MoneyModuleTypeEnum.FakturaVystavena;
				if (warehouseStockListOperationName == "selectshoppingcartvnabidkaoffline" || warehouseStockListOperationName == "selectshoppingcartvnabidkaonline")
				{
					copyDokladModuleType = MoneyModuleTypeEnum.NabidkaVystavena;
				}
				if (await SetDokladValueFromShoppingCallBackData(ss, copyDokladModuleType) == false)
				{
					StateHasChanged();
					return Result;
				}
				if (await SaveFormValues() == false)
                {
                    return Result;
                }
                currentTab = ShoppingCartCardTabType.Souhrn;
                break;

            // No selection to apply: open on Polozky when the cart has items, otherwise on Adresa.
            default:
                this.currentTab = shoppingCartWorker.Items.Count > 0 ? ShoppingCartCardTabType.Polozky : ShoppingCartCardTabType.Adresa;
                break;
        }
        ss.Close();
        Result = true;
        return Result;
    }

    /// <summary>
    /// Wraps shoppingCartWorker.Save. On failure it shows the worker's error and returns false, so
    /// callers use it as a gate before leaving the card or moving on.
    /// </summary>
    async Task<bool> SaveFormValues()
    {
        bool Result = false;
        if (await shoppingCartWorker.Save() == false)
        {
            ShowErrorMessage(shoppingCartWorker.ErrorMessage);
            return Result;
        }
        Result = true;
        return Result;
    }

    #endregion

    #region Form actions (buttons etc.)

    /// <summary>
    /// Declared async but awaits nothing. It stores the clicked item and opens the item card.
    /// </summary>
    async Task ItemDetailClick(ShoppingCartItem CurrentItem)
    {
        currentShoppingCartItem = CurrentItem;
        this.ShowShoppingCartItemCard = true;
        StateHasChanged();
    }

    /// <summary>
    /// Fills either the customer or the final recipient from the AdresarFirem row whose ID came
    /// back from the directory screen. A firm ID of 0 means nothing was chosen, and the method
    /// returns true with the cart unchanged. A missing row reports an error and returns false.
    /// </summary>
    async Task<bool> SetNewOdberatelOrKonPrijemceFromShoppingCallBackData(bool SetKonPrijemce,SimpleSettings CurrentSimpleSettings)
    {
        bool Result = false;
        int firmaID = CurrentSimpleSettings.ReadInteger("businessdirectorylist", "SelectedFirmaID", 0);
        if (firmaID != 0)
        {
            using var cmd = BaseApplication.AgendaConnection.CreateCommand();
            // The ID goes in as a command parameter rather than being formatted into the SQL text.
            cmd.CommandText = "SELECT * FROM AdresarFirem WHERE ID = @ID";
            cmd.Parameters.AddWithValue("@ID", firmaID);
            var reader = await cmd.ExecuteReaderAsync();
            // HasRows separates a missing firm from a found one. Each row read writes the same
            // fields, so with several rows the last one wins.
            if (reader.HasRows)
            {
                while (reader.Read())
                {
                    if (SetKonPrijemce == true)
                    {
                        shoppingCartWorker.CurrentShoppingCart.KonPrijGUID = reader.GetString("GUID");
                        shoppingCartWorker.CurrentShoppingCart.KonPrijCislo = reader.GetInt32("Cislo");
                        // When the recipient is the customer's own firm, the plain Nazev, Ulice,
                        // Misto and Stat columns are used and contact data is copied from the
                        // customer. For another firm, the Obch columns and that firm's own Email
                        // and Telefon are used.
                        if (shoppingCartWorker.CurrentShoppingCart.KonPrijCislo == shoppingCartWorker.CurrentShoppingCart.AdresaCislo)
                        {
                            shoppingCartWorker.CurrentShoppingCart.KonPrijNazev = reader.GetString("Nazev");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijUlice = reader.GetString("Ulice");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijMisto = reader.GetString("Misto");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijStat = reader.GetString("Stat");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijEmail = shoppingCartWorker.CurrentShoppingCart.AdresaEmail;
                            shoppingCartWorker.CurrentShoppingCart.KonPrijTelefon = shoppingCartWorker.CurrentShoppingCart.AdresaTelefon;
                        }
                        else
                        {
                            shoppingCartWorker.CurrentShoppingCart.KonPrijNazev = reader.GetString("ObchNazev");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijUlice = reader.GetString("ObchUlice");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijMisto = reader.GetString("ObchMisto");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijStat = reader.GetString("ObchStat");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijEmail = reader.GetString("Email");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijTelefon = reader.GetString("Telefon");
                        }
                        shoppingCartWorker.CurrentShoppingCart.KonPrijICO = reader.GetString("ICO");
                        shoppingCartWorker.CurrentShoppingCart.KonPrijDIC = reader.GetString("DIC");
                        // A recipient taken from the directory is never also flagged to be added
                        // to it.
                        shoppingCartWorker.CurrentShoppingCart.PridatMoneyKonPrij = false;
                    }
                    else
                    {
                        shoppingCartWorker.CurrentShoppingCart.AdresaGUID = reader.GetString("GUID");
                        shoppingCartWorker.CurrentShoppingCart.AdresaCislo = reader.GetInt32("Cislo");
                        // The customer always takes the Obch address columns.
                        shoppingCartWorker.CurrentShoppingCart.AdresaNazev = reader.GetString("ObchNazev");
                        shoppingCartWorker.CurrentShoppingCart.AdresaUlice = reader.GetString("ObchUlice");
                        shoppingCartWorker.CurrentShoppingCart.AdresaMisto = reader.GetString("ObchMisto");
                        shoppingCartWorker.CurrentShoppingCart.AdresaStat = reader.GetString("ObchStat");
                        shoppingCartWorker.CurrentShoppingCart.AdresaEmail = reader.GetString("Email");
                        shoppingCartWorker.CurrentShoppingCart.AdresaTelefon = reader.GetString("Telefon");
                        shoppingCartWorker.CurrentShoppingCart.AdresaICO = reader.GetString("ICO");
                        shoppingCartWorker.CurrentShoppingCart.AdresaDIC = reader.GetString("DIC");
                        shoppingCartWorker.CurrentShoppingCart.AdresaCeny = reader.GetString("Ceny");
                        // The discount is copied only when FlagSleva is set; for example,
                        // FlagSleva false with Sleva 10 gives 0.
                        shoppingCartWorker.CurrentShoppingCart.AdresaSleva = reader.GetBoolean("FlagSleva") == true ? reader.GetDecimal("Sleva") : 0.0M;
                        // With no separate recipient, or one equal to this firm, the recipient is
                        // reset to the customer's firm using the plain address columns. Changing
                        // the customer therefore also moves a recipient that matched it.
                        if (shoppingCartWorker.CurrentShoppingCart.KonPrijCislo == 0 || shoppingCartWorker.CurrentShoppingCart.KonPrijCislo == shoppingCartWorker.CurrentShoppingCart.AdresaCislo)
                        {
                            shoppingCartWorker.CurrentShoppingCart.KonPrijGUID = shoppingCartWorker.CurrentShoppingCart.AdresaGUID;
                            shoppingCartWorker.CurrentShoppingCart.KonPrijCislo = shoppingCartWorker.CurrentShoppingCart.AdresaCislo;
                            shoppingCartWorker.CurrentShoppingCart.KonPrijNazev = reader.GetString("Nazev");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijUlice = reader.GetString("Ulice");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijMisto = reader.GetString("Misto");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijStat = reader.GetString("Stat");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijICO = reader.GetString("ICO");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijDIC = reader.GetString("DIC");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijEmail = reader.GetString("Email");
                            shoppingCartWorker.CurrentShoppingCart.KonPrijTelefon = reader.GetString("Telefon");
                        }
                        // With items already in the cart, the info panel offering
                        // RecalculatePricesClick is shown; an empty cart has nothing to reprice.
                        if (shoppingCartWorker.Items.Count > 0)
                        {
                            showRecalculatePricesQuestion = true;
                        }
                    }
                    // Updates the change time for every row read.
                    shoppingCartWorker.CurrentShoppingCart.LastChangeDateTime = System.DateTime.Now;
                }
            }
            else
            {
                ShowErrorMessage($"Adresa ID {firmaID} nebyla nalezena.");
                return Result;
            }
        }
        Result = true;
        return Result;
    }

    /// <summary>
    /// Reads the chosen document ID from DocumentList/SelectedDokladID, where 0 means nothing was
    /// chosen and returns true. The two online operation names fetch the full document through the
    /// API; every other name copies from the local table.
    /// </summary>
    async Task<bool> SetDokladValueFromShoppingCallBackData(SimpleSettings CurrentSimpleSettings, MoneyModuleTypeEnum MoneyModuleType)
    {
        bool Result = false;
        int objectID = CurrentSimpleSettings.ReadInteger("DocumentList", "SelectedDokladID", 0);
        if (objectID != 0)
        {
            string warehouseStockListOperationName = CurrentSimpleSettings.ReadString("warehousestockslist", "OperationName", string.Empty);
            if (warehouseStockListOperationName == "selectshoppingcartvfakturaonline" || warehouseStockListOperationName == "selectshoppingcartvnabidkaonline")
            {
                if (await MakeCopyFromDokladOnLine(objectID, MoneyModuleType) == false) { return Result; }
            }
            else
            {
                if (await MakeCopyFromDokladOffLine(objectID, MoneyModuleType) == false) { return Result; }
            }
        }
        Result = true;
        return Result;
    }

    /// <summary>
    /// Replaces the cart contents with the header of a locally stored invoice or offer plus one
    /// placeholder item. Address parts the table does not provide (PSC, Stat, IČO, DIČ, contacts)
    /// are emptied, and the directory links and add/update flags are reset.
    /// </summary>
    async Task<bool> MakeCopyFromDokladOffLine(int DokladID, MoneyModuleTypeEnum MoneyModuleType)
    {
        bool Result = false;
        string sqlTabName = string.Empty;
        string copyDokladHumanText = "Zkopírováno z ";
        switch (MoneyModuleType)
        {
            case MoneyModuleTypeEnum.FakturaVystavena:
                sqlTabName = "VystaveneFaktury";
                copyDokladHumanText += "faktury";
				break;

			case MoneyModuleTypeEnum.NabidkaVystavena:
				sqlTabName = "VystaveneNabidky";
				copyDokladHumanText += "nabídky";
				break;
		}
		// Only the table name is formatted into the SQL; it comes from the switch above, and the
		// ID is passed as a parameter.
		using var cmd = BaseApplication.AgendaConnection.CreateCommand();
        cmd.CommandText = $"SELECT * FROM {sqlTabName} WHERE ID = @ID";
        cmd.Parameters.AddWithValue("@ID", DokladID);
        var reader = await cmd.ExecuteReaderAsync();
        // Every row read clears the cart and adds a placeholder item, so with several rows the
        // last row wins.
        if (reader.HasRows)
        {
            while (reader.Read())
            {
                //Copy adresa
                await shoppingCartWorker.Clear();
                // Clear runs first so the copy starts from an empty cart. The customer and
                // recipient numbers are set to 0, which leaves both unlinked from the directory.
                shoppingCartWorker.CurrentShoppingCart.PridatMoneyAdresu = false;
                shoppingCartWorker.CurrentShoppingCart.AktualizovatMoneyAdresu = false;
                shoppingCartWorker.CurrentShoppingCart.AdresaCislo = 0;
                shoppingCartWorker.CurrentShoppingCart.AdresaGUID = new Guid().ToString();
                shoppingCartWorker.CurrentShoppingCart.AdresaNazev = reader.GetString("OdbDod_Nazev");
                shoppingCartWorker.CurrentShoppingCart.AdresaUlice = reader.GetString("OdbDod_Ulice");
                shoppingCartWorker.CurrentShoppingCart.AdresaPSC = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.AdresaMisto = reader.GetString("OdbDod_Misto");
                shoppingCartWorker.CurrentShoppingCart.AdresaStat = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijCislo = 0;
                shoppingCartWorker.CurrentShoppingCart.KonPrijGUID = new Guid().ToString();
                shoppingCartWorker.CurrentShoppingCart.KonPrijNazev = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijUlice = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijPSC = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijMisto = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijStat = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.AdresaEmail = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.AdresaTelefon = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.AdresaICO = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.AdresaDIC = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijICO = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijDIC = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijEmail = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijTelefon = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.PridatMoneyKonPrij = false;
                shoppingCartWorker.CurrentShoppingCart.AdresaSleva = 0.0M;
                shoppingCartWorker.CurrentShoppingCart.AdresaCeny = string.Empty;
                // The lower-case search form of the name, derived after AdresaNazev has been set.
                shoppingCartWorker.CurrentShoppingCart.AdresaNazev_Lower = BaseApplication.GetNormalizeStringForFind(shoppingCartWorker.CurrentShoppingCart.AdresaNazev);
                // The note records the source; for an invoice it reads "Zkopírováno z faktury"
                // followed by the document number from CisloDokladu.
                shoppingCartWorker.CurrentShoppingCart.Poznamka = $"{copyDokladHumanText} {reader.GetString("CisloDokladu")}";

                System.Guid emptyKozelGUID = new System.Guid();
                // The placeholder item's description, stock card number and warehouse number come
                // from per-agenda settings. Quantity is 1, and price and VAT rate are 0.
                SimpleSettings ss = new SimpleSettings(BaseApplication.LoginInfo.OtherAccountSettings,false);
                ShoppingCartItem nextNewItem = new ShoppingCartItem
                {
                    Popis = ss.ReadString($"agenda_{BaseApplication.LoginInfo.LastAgendaID}", "CopyFromInvoiceOffLineItemPopis", string.Empty),
                    Katalog = string.Empty,
                    PLU = string.Empty,
                    Zkratka = string.Empty,
                    CarovyKod = string.Empty,
                    Poznamka = string.Empty,
                    CisloKmKarty = ss.ReadInteger($"agenda_{BaseApplication.LoginInfo.LastAgendaID}", "CopyFromInvoiceOffLineItemCisloKmKarty", 0),
                    CisloSkladu = ss.ReadInteger($"agenda_{BaseApplication.LoginInfo.LastAgendaID}", "CopyFromInvoiceOffLineItemCisloSkladu", 0),
                    GUIDSkladu = emptyKozelGUID.ToString(),
                    GUIDKmKarty = emptyKozelGUID.ToString(),
                    PocetMJ = 1M,
                    TextMJ = string.Empty,
                    CenaMJ = 0.0M,
                    SazbaDPH = 0.0M,
                    TypCeny = 0,
                    Sleva = 0.0M,
                    Stredisko = string.Empty,
                    Zakazka = string.Empty,
                    Cinnost = string.Empty,
                    HladinaZkratka = string.Empty,
                    ZakladSlevy = 0.0M,
                    PocetDesMist = 4
                };
                ss.Close();ss =null;
                await shoppingCartWorker.AddNewOrUpdateItem(nextNewItem, true);
            }
        }
        else
        {
            ShowErrorMessage($"Doklad ID {DokladID} nebyl nalezen.");
            return Result;
        }
        Result = true;
        return Result;
    }
    
    /// <summary>
    /// Finds the document in the local table to get its Year and Cislo, fetches the full document
    /// through the S3APIWorker GraphQL call, then rebuilds the cart from the JSON: partner and
    /// delivery addresses, the note, and the stock items. Non-stock lines are skipped with a
    /// warning added to the note. VAT rates that are no longer configured are replaced by the first
    /// configured rate.
    /// </summary>
    async Task<bool> MakeCopyFromDokladOnLine(int DokladID, MoneyModuleTypeEnum MoneyModuleType)
    {
        bool Result = false;
        string sqlTabName = string.Empty;
        string copyDokladHumanText = "Zkopírováno z ";
        bool isObjednavkovyDoklad = false;
        switch (MoneyModuleType)
        {
            case MoneyModuleTypeEnum.FakturaVystavena:
                sqlTabName = "VystaveneFaktury";
                copyDokladHumanText += "faktury";
				break;

			case MoneyModuleTypeEnum.NabidkaVystavena:
				sqlTabName = "VystaveneNabidky";
				copyDokladHumanText += "nabídky";
                // Offers read items through the short article.id and warehouse.id paths, like
                // isZalohovaFaktura invoices.
                isObjednavkovyDoklad = true;
				break;
		}
        //Getting current sazby DPH for replacing imported sazby DPH that are no longer valid.
		List<decimal> aktualniSazbyDPH = new List<decimal>();
		// The list holds 0 followed by the configured rates in order; for example, SazbyDPH
		// "21;12" gives [0, 21, 12]. Index 1 is therefore the first configured rate.
		// Convert.ToDecimal parses with the current culture.
		aktualniSazbyDPH.Add(0.0M);
		string[] sazbyDPHArray = BaseApplication.LoginInfo.SazbyDPH.Split(';');
		foreach (string sazba in sazbyDPHArray) { aktualniSazbyDPH.Add(Convert.ToDecimal(sazba)); }
        bool isNeaktualniSazbaDPH = false;
		//Getting parent document
		using var cmd = BaseApplication.AgendaConnection.CreateCommand();
        // The local row supplies only Year, Cislo and CisloDokladu; the item data comes from the
        // API.
        cmd.CommandText = $"SELECT * FROM {sqlTabName} WHERE ID = @ID";
        cmd.Parameters.AddWithValue("@ID", DokladID);
        var reader = await cmd.ExecuteReaderAsync();
        if (reader.HasRows)
        {
            //Getting current items from parent invoice/offer
            while (reader.Read())
            {
                string graphQLQuery = string.Empty;
                string graphQLObjectName = string.Empty;
                // Builds the query text and the name of the JSON object holding the result from
                // the document's year and number, both returned through out parameters.
                Common.Utils.GetGraphQLQueryForDoklad(reader.GetInt32("Year"), reader.GetInt32("Cislo"), MoneyModuleType, out graphQLQuery, out graphQLObjectName, true);
                string data = await BaseApplication.S3APIWorker.CallAPI(graphQLQuery, BaseApplication.LoginInfo.LastAgendaID);
                // An empty response means the call failed, and the worker's ErrorMessage explains
                // why.
                if (string.IsNullOrEmpty(data))
                {
                    ShowErrorMessage($"Při načítání dokladu došlo k chybě. {BaseApplication.S3APIWorker.ErrorMessage}");
                    StateHasChanged();
                    return Result;
                }
                JToken documentDetail;
                try
                {
                    JObject jResults = JObject.Parse(data);
                    // Takes the first element of data.<objectName>.items. A missing path gives
                    // null, which is handled below as not found.
                    documentDetail = jResults.SelectToken($"data.{graphQLObjectName}.items[0]");
                }
                catch (Exception ex)
                {
                    ShowErrorMessage($"Při parsování dat došlo k chybě. {ex.Message}");
                    StateHasChanged();
                    return Result;
                }
                if (documentDetail == null)
                {
                    ShowErrorMessage($"Doklad ID {DokladID} nebyl nalezen.");
                    StateHasChanged();
                    return Result;
                }
                // Only invoices can become isZalohovaFaktura; offers keep false and use
                // isObjednavkovyDoklad for the short paths.
                bool isZalohovaFaktura = false;
                switch (MoneyModuleType)
                {
                    case MoneyModuleTypeEnum.FakturaVystavena:
                        // Any invoiceType other than NORMAL is treated as isZalohovaFaktura, so
                        // its lines are read from proformaItems.
                        isZalohovaFaktura = BaseApplication.GetJTokenStringValue(documentDetail, "invoiceType") == "NORMAL" ? false : true;
                        break;
                }
                //Copy adresa
                await shoppingCartWorker.Clear();
                // The cart has just been cleared. The customer comes from partnerAddress and the
                // recipient from deliveryAddress, both unlinked from the directory, with postal
                // code and state emptied.
                shoppingCartWorker.CurrentShoppingCart.PridatMoneyAdresu = false;
                shoppingCartWorker.CurrentShoppingCart.AktualizovatMoneyAdresu = false;
                shoppingCartWorker.CurrentShoppingCart.AdresaCislo = 0;
                shoppingCartWorker.CurrentShoppingCart.AdresaGUID = new Guid().ToString();
                shoppingCartWorker.CurrentShoppingCart.AdresaNazev = BaseApplication.GetJTokenStringValue(documentDetail, "partnerAddress.businessAddress.name");
                shoppingCartWorker.CurrentShoppingCart.AdresaUlice = BaseApplication.GetJTokenStringValue(documentDetail, "partnerAddress.businessAddress.street");
                shoppingCartWorker.CurrentShoppingCart.AdresaPSC = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.AdresaMisto = BaseApplication.GetJTokenStringValue(documentDetail, "partnerAddress.businessAddress.municipality");
                shoppingCartWorker.CurrentShoppingCart.AdresaStat = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijCislo = 0;
                shoppingCartWorker.CurrentShoppingCart.KonPrijGUID = new Guid().ToString();
                shoppingCartWorker.CurrentShoppingCart.KonPrijNazev = BaseApplication.GetJTokenStringValue(documentDetail, "deliveryAddress.address.name");
                shoppingCartWorker.CurrentShoppingCart.KonPrijUlice = BaseApplication.GetJTokenStringValue(documentDetail, "deliveryAddress.address.street");
                shoppingCartWorker.CurrentShoppingCart.KonPrijPSC = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijMisto = BaseApplication.GetJTokenStringValue(documentDetail, "deliveryAddress.address.municipality");
                shoppingCartWorker.CurrentShoppingCart.KonPrijStat = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.AdresaEmail = BaseApplication.GetJTokenStringValue(documentDetail, "partnerAddress.company.email");
                shoppingCartWorker.CurrentShoppingCart.AdresaTelefon = BaseApplication.GetJTokenStringValue(documentDetail, "partnerAddress.company.phoneNumber");
                shoppingCartWorker.CurrentShoppingCart.AdresaICO = BaseApplication.GetJTokenStringValue(documentDetail, "partnerAddress.identificationNumber");
                shoppingCartWorker.CurrentShoppingCart.AdresaDIC = BaseApplication.GetJTokenStringValue(documentDetail, "partnerAddress.vatIdentificationNumber");
                shoppingCartWorker.CurrentShoppingCart.KonPrijICO = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijDIC = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijEmail = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.KonPrijTelefon = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.PridatMoneyKonPrij = false;
                shoppingCartWorker.CurrentShoppingCart.AdresaSleva = 0.0M;
                shoppingCartWorker.CurrentShoppingCart.AdresaCeny = string.Empty;
                shoppingCartWorker.CurrentShoppingCart.AdresaNazev_Lower = BaseApplication.GetNormalizeStringForFind(shoppingCartWorker.CurrentShoppingCart.AdresaNazev);
                shoppingCartWorker.CurrentShoppingCart.Poznamka = $"{copyDokladHumanText} {reader.GetString("CisloDokladu")}";
                //Copy items
                string graphQLItemsName = isZalohovaFaktura ? "proformaItems" : "items";
                // Lines come from proformaItems for isZalohovaFaktura invoices and from items
                // otherwise.
                var items = documentDetail.SelectTokens($"{graphQLItemsName}[*]");
                bool existsNeskladovaPolozka = false;
                foreach (JToken itemFromData in items)
                {
                    string idNameQuery = "stockItem.article.id";
                    // Either flag switches to the short article.id path; with neither, invoice
                    // lines use stockItem.article.id.
                    if (isZalohovaFaktura | isObjednavkovyDoklad) { idNameQuery = "article.id"; }
                    // A zero article id marks a line without a stock card. Such lines are not
                    // copied, and existsNeskladovaPolozka is set.
                    int cisloKmKarty = BaseApplication.GetJTokenIntegerValue(itemFromData, idNameQuery);
                    if (cisloKmKarty != 0)
                    {
                        ShoppingCartItem nextNewItem = new ShoppingCartItem
                        {
                            Popis = BaseApplication.GetJTokenStringValue(itemFromData, "description"),
                            Katalog = string.Empty,
                            PLU = string.Empty,
                            Zkratka= string.Empty,
                            CarovyKod= string.Empty,
                            Poznamka= string.Empty,
                            CisloKmKarty= cisloKmKarty,
                        };
                        idNameQuery = "stockItem.warehouse.id";
                        if (isZalohovaFaktura | isObjednavkovyDoklad) { idNameQuery = "warehouse.id"; }
                        nextNewItem.CisloSkladu = BaseApplication.GetJTokenIntegerValue(itemFromData, idNameQuery);
                        nextNewItem.GUIDSkladu = new Guid().ToString();
                        nextNewItem.GUIDKmKarty = new Guid().ToString();
                        // Quantity, unit and home-currency unit price come straight from the JSON
                        // line.
                        nextNewItem.PocetMJ = BaseApplication.GetJTokenDecimalValue(itemFromData, "amount");
                        nextNewItem.TextMJ = BaseApplication.GetJTokenStringValue(itemFromData, "amountUnit");
                        nextNewItem.CenaMJ = BaseApplication.GetJTokenDecimalValue(itemFromData, "unitPriceHc");
                        nextNewItem.SazbaDPH = BaseApplication.GetJTokenDecimalValue(itemFromData, "vatRate");
                        // For example, with [0, 21, 12], an imported vatRate of 15 becomes 21, and
                        // isNeaktualniSazbaDPH makes the warning panel appear after the copy. A
                        // rate of 0 is always accepted.
                        if (!aktualniSazbyDPH.Contains(nextNewItem.SazbaDPH)) { nextNewItem.SazbaDPH = aktualniSazbyDPH[1]; isNeaktualniSazbaDPH = true; }
                        // The priceType text is mapped through GetPriceTypeFromGraphQLValue and
                        // stored as an int.
                        nextNewItem.TypCeny = (int)BaseApplication.GetPriceTypeFromGraphQLValue(BaseApplication.GetJTokenStringValue(itemFromData, "priceType"));
                        nextNewItem.Sleva = BaseApplication.GetJTokenDecimalValue(itemFromData, "discountPercentage");
                        nextNewItem.Stredisko = string.Empty;
                        nextNewItem.Zakazka = string.Empty;
                        nextNewItem.Cinnost = string.Empty;
                        nextNewItem.HladinaZkratka = string.Empty;
                        // The discount base is set equal to the imported unit price.
                        nextNewItem.ZakladSlevy = nextNewItem.CenaMJ;
                        nextNewItem.PocetDesMist = 4;
                        // Each copied line is added through the worker, one at a time.
                        await shoppingCartWorker.AddNewOrUpdateItem(nextNewItem, true);
                    }
                    else
                    {
                        existsNeskladovaPolozka = true;
                    }
                }
                if (existsNeskladovaPolozka)
                {
                    // Appended once, however many lines were skipped.
                    shoppingCartWorker.CurrentShoppingCart.Poznamka += " Varování: neskladové položky nebyly zkopírovány!";
                }
                shoppingCartWorker.CurrentShoppingCart.LastChangeDateTime = DateTime.Now;
                // Totals are recomputed after all items are added. A failure returns false without
                // a message of its own here.
                if (await shoppingCartWorker.MakeSummation() == false) { return Result; }
            }
        }
        else
        {
            ShowErrorMessage($"Doklad ID {DokladID} nebyl nalezen.");
            return Result;
        }
        // Put in errorPanelText rather than a modal, so the warning stays visible above the tabs
        // after the copy.
        if (isNeaktualniSazbaDPH) { errorPanelText = "Upozornění: na některých položkách byla zjištěna dnes již neexistující % sazba DPH, na tyto položky byla nastavena aktuální základní sazba. Zkontrolujte všechny položky a sazbu případně upravte!"; }
        Result = true;
        return Result;
    }

    /// <summary>
    /// The tab handlers only switch currentTab; nothing is saved when changing tabs.
    /// </summary>
    void AdresaTabClick()
    {
        this.currentTab = ShoppingCartCardTabType.Adresa;
        StateHasChanged();
    }

    void HlavickaTabClick()
    {
        this.currentTab = ShoppingCartCardTabType.Hlavicka;
        StateHasChanged();
    }

    void PolozkyTabClick()
    {
        this.currentTab = ShoppingCartCardTabType.Polozky;
        StateHasChanged();
    }

    void SouhrnTabClick()
    {
        this.currentTab = ShoppingCartCardTabType.Souhrn;
        StateHasChanged();
    }

    /// <summary>
    /// Saves only an editable cart. A failed save keeps the card open with the error shown;
    /// otherwise null goes to ResultAction.
    /// </summary>
    async Task CloseClick()
    {
        if (!isShoppingCardReadOnly)
        {
            if (await SaveFormValues() == false)
            {
                return;
            }
        }
        await ResultAction.InvokeAsync(null);
    }

    /// <summary>
    /// Asks ShoppingCartSender whether the sent cart has been imported. A null result means the
    /// check failed and the sender's error is shown. An empty string means not imported yet, and an
    /// information message says so. The progress overlay and KeepScreenOn are reset in every case,
    /// and the result, even null or empty, is passed to ResultAction.
    /// </summary>
    async Task CheckInMoneyClick()
    {
        if (await MakeReadyForS3APIConnect(false) == false) { StateHasChanged(); return; }
        BaseApplication.CancelFlag = false;
        // Text in DownloadDataIsProgressWithTextAndCancel makes BuildDialogs show the cancellable
        // wait overlay until it is emptied below.
        BaseApplication.DownloadDataIsProgressWithTextAndCancel = "Probíhá ověření stavu...";
        StateHasChanged();
        // Keeps the device screen on through the MAUI DeviceDisplay API during the network call;
        // it is released afterwards.
        DeviceDisplay.Current.KeepScreenOn = true;
        ShoppingCartSender sender = new ShoppingCartSender(shoppingCartWorker);
        string moneyCheckDokladResult = await sender.CheckMoneyDoklad();
        if (moneyCheckDokladResult == null)
        {
            ShowErrorMessage(sender.ErrorMessage);
        }
        else if (string.IsNullOrEmpty(moneyCheckDokladResult))
        {
            ShowAnyMessage("Objednávka zatím nebyla naimportována do Money S3, zkuste stav ověřit později. Pokud se již jedná o delší dobu od odeslání košíku, zkontrolujte v Money datový import z API.");
        }
        BaseApplication.DownloadDataIsProgressWithTextAndCancel = string.Empty;
        DeviceDisplay.Current.KeepScreenOn = false;
        StateHasChanged();
        await ResultAction.InvokeAsync(moneyCheckDokladResult);
    }

    /// <summary>
    /// A stored cart may be edited only when IsAnyShoppingCartRozpracovano reports no cart in that
    /// state. The decision goes to the edit dialog as CanEdit.
    /// </summary>
    async Task EditClick()
    {
        bool isAnyShoppingCartRozpracovano = await shoppingCartWorker.IsAnyShoppingCartRozpracovano();
        this.canEditShoppingCart = !isAnyShoppingCartRozpracovano;
        this.ShowEditSettings = true;
        StateHasChanged();
    }

    /// <summary>
    /// Stav 0 routes to ClearKosikClick. Otherwise the first click shows the delete warning and
    /// returns. The second click deletes the stored cart: on failure the worker's error appears in
    /// the panel, and on success "x" goes to ResultAction.
    /// </summary>
    async Task DeleteClick()
    {
        if (shoppingCartWorker.CurrentShoppingCart.Stav == 0) //when is state Rozpracovano -> clear - otherwise delete
        {
            await ClearKosikClick();
            return;
        }
        if (!showDeleteKosikWarning) { showDeleteKosikWarning = true; StateHasChanged(); return; }
        showDeleteKosikWarning = false;
        if (await shoppingCartWorker.Delete() == false) { errorPanelText = shoppingCartWorker.ErrorMessage; StateHasChanged(); return; }
        await ResultAction.InvokeAsync("x");
    }

    /// <summary>
    /// Saves first, refuses an empty cart with a panel message, then opens
    /// ShoppingCartSenderSettings. The user's choice arrives in ShoppingCartSenderSettingsAction.
    /// </summary>
    async Task SendToMoneyClick()
    {
        if (await SaveFormValues() == false) { return; }
        if (shoppingCartWorker.Items.Count == 0) { errorPanelText = "Košík je prázdný, vložte nejprve alespoň jednu položku (vložit položku do košíku můžete v detailu zásoby)."; StateHasChanged(); return; }
        ShowSenderSettings = true;
        StateHasChanged();
    }

    /// <summary>
    /// Sets Stav to 3 and saves locally without sending. On save failure the error panel shows and
    /// the card stays open; otherwise an information message appears and null goes to ResultAction.
    /// </summary>
    async Task SendToMoneyLaterDoWork()
    {
        shoppingCartWorker.CurrentShoppingCart.Stav = 3;
        if (await shoppingCartWorker.Save() == false) { errorPanelText = shoppingCartWorker.ErrorMessage; StateHasChanged(); return; }
        ShowAnyMessage("<p>Objednávka byla uložena do lokálního úložiště tohoto zařízení, nebyla však odeslána do Money S3 a proto zatím nemohla být vytvořena skladová rezervace.</p> <p><span style='color: darkorange'><b>Doporučujeme tuto objednávku odeslat co nejdříve</b></span> (až budete opět on-line, vraťte se do hlavního menu a klepněte na ikonu <span style='color: white'>Historie košíku</span>).</p>");
        await ResultAction.InvokeAsync(null);
    }

    /// <summary>
    /// Sends the cart through ShoppingCartSender with the cancellable overlay shown and the screen
    /// kept on. On failure it shows the sender's error, extended with AppendTextIfError when given,
    /// and returns false so the caller can fall back. On success the parent gets "x" when the card
    /// opened on a stored cart, and null otherwise.
    /// </summary>
    async Task<bool> SendToMoneyDoWork(string AppendTextIfError)
    {
        bool Result = false;
        // If the API connection cannot be prepared, nothing is sent and false is returned. For a
        // Stav 0 cart this still triggers the store-for-later fallback.
        if (await MakeReadyForS3APIConnect(false) == false) { StateHasChanged(); return Result; }
        BaseApplication.CancelFlag = false;
        BaseApplication.DownloadDataIsProgressWithTextAndCancel = "Probíhá odeslání objednávky...";
        StateHasChanged();
        DeviceDisplay.Current.KeepScreenOn = true;
        ShoppingCartSender sender = new ShoppingCartSender(shoppingCartWorker);
        if (await sender.SendToMoney() ==false)
        {
            BaseApplication.DownloadDataIsProgressWithTextAndCancel = string.Empty;
            ShowErrorMessage(sender.ErrorMessage);
            if (!string.IsNullOrEmpty(AppendTextIfError))
            {
                // Reads BaseApplication.ErrorMessageText after the first ShowErrorMessage call and
                // appends the extra text in a white span.
                ShowErrorMessage($"{BaseApplication.ErrorMessageText} <span style='color: white'>{AppendTextIfError}</span>");
            }
            DeviceDisplay.Current.KeepScreenOn = false;
            StateHasChanged();
            return Result;
        }
        // The result starts as an empty string and nothing changes it, so the message below
        // appears on every successful send unless the card opened on a stored cart.
        string moneyCheckDokladResult = string.Empty;
        if (stavOnStartForm != ShoppingCartStavType.Ulozeno && moneyCheckDokladResult != null && string.IsNullOrEmpty(moneyCheckDokladResult))
        {
            ShowAnyMessage("Objednávka byla odeslána, nebyl však zatím ověřen její úspěšný import do Money S3. Ověření můžete provést kdykoliv později, pokud v hlavním menu klepnete na ikonu <span style='color: white'>Historie košíku.</span>");
        }
        BaseApplication.DownloadDataIsProgressWithTextAndCancel = string.Empty;
        DeviceDisplay.Current.KeepScreenOn = false;
        StateHasChanged();
        if (stavOnStartForm == ShoppingCartStavType.Ulozeno)
        {
            await ResultAction.InvokeAsync("x");
        }
        else
        {
            await ResultAction.InvokeAsync(null);
        }
        Result = true;
        return Result;
    }

    /// <summary>
    /// Works as a toggle. With a linked customer, it unlinks the customer and recipient (numbers to
    /// 0, add-recipient flag cleared) and saves, leaving the typed fields in place but no longer
    /// greyed. Without one, it saves and sends "selectshoppingcartodberatel", the operation name
    /// LoadFormValues handles when it comes back in ShoppingCallBackData.
    /// </summary>
    async Task SelectAdresaClick()
    {
        if (isShoppingCardReadOnly)
        {
            return;
        }
        if (adresaSelected)
        {
            shoppingCartWorker.CurrentShoppingCart.AdresaCislo = 0;
            shoppingCartWorker.CurrentShoppingCart.AdresaGUID = new Guid().ToString();
            shoppingCartWorker.CurrentShoppingCart.KonPrijCislo = 0;
            shoppingCartWorker.CurrentShoppingCart.KonPrijGUID = new Guid().ToString();
            shoppingCartWorker.CurrentShoppingCart.PridatMoneyKonPrij = false;
            // The save result is not checked here; SaveFormValues itself shows any error.
            await SaveFormValues();
            return;
        }
        if (await SaveFormValues() == false)
        {
            return;
        }
        await ResultAction.InvokeAsync("selectshoppingcartodberatel");
    }

    /// <summary>
    /// The same toggle for the final recipient. Unlinking clears only its number and GUID;
    /// selecting sends "selectshoppingcartkonprijemce".
    /// </summary>
    async Task SelectKonPrijClick()
    {
        if (isShoppingCardReadOnly)
        {
            return;
        }
        if (konPrijSelected)
        {
            shoppingCartWorker.CurrentShoppingCart.KonPrijCislo = 0;
            shoppingCartWorker.CurrentShoppingCart.KonPrijGUID = new Guid().ToString();
            await SaveFormValues();
            return;
        }
        if (await SaveFormValues() == false)
        {
            return;
        }
        await ResultAction.InvokeAsync("selectshoppingcartkonprijemce");
    }

    /// <summary>
    /// Closes the edit dialog. Action 1 sends "x" to the parent; other values just close it.
    /// </summary>
    async Task ShoppingCartEditSettingsAction(int ActionID)
    {
        this.ShowEditSettings = false;
        StateHasChanged();
        if (ActionID == 1)
        {
            await ResultAction.InvokeAsync("x");
        }
    }

    /// <summary>
    /// Closes the sender dialog, then acts on its choice: 1 sends now, 2 stores for later, anything
    /// else cancels.
    /// </summary>
    async Task ShoppingCartSenderSettingsAction(int ActionID)
    {
        this.ShowSenderSettings = false;
        StateHasChanged();
        switch (ActionID)
        {
            case 1://Odeslat nyní
                // For a cart still in Stav 0, a failed send falls back to storing it for later,
                // and the appended text tells the user so. A resend of an already stored cart only
                // reports the error.
                if (shoppingCartWorker.CurrentShoppingCart.Stav == 0)
                {
                    bool sendResult = await SendToMoneyDoWork("Z důvodu chyby byla objednávka automaticky uložena k pozdějšímu odeslání do historie košíku.");
                    if (sendResult == false)
                    {
                        await SendToMoneyLaterDoWork();
                    }
                }
                else
                {
                    await SendToMoneyDoWork(string.Empty);
                }
                break;
            case 2://Odeslat později
                await SendToMoneyLaterDoWork();
                break;
            default://Storno - nic neřešit
                break;
        }
    }

    /// <summary>
    /// An item card result of "1" triggers a recomputation of totals through MakeSummation; any
    /// other result just closes the card.
    /// </summary>
    async Task ShoppingCartItemCardAction(string Result)
    {
        if (Result == "1")
        {
            await shoppingCartWorker.MakeSummation();
        }
        this.ShowShoppingCartItemCard = false;
        StateHasChanged();
    }

    /// <summary>
    /// The controlling-value handlers do nothing on locked carts. Otherwise they record which list
    /// to show and open SelectControllingValue.
    /// </summary>
    void StrediskoSelectClick()
    {
        if (isShoppingCardReadOnly)
        {
            return;
        }
        this.currentControllingValueType = ControllingValueType.Strediska;
        showSelectControllingValue = true;
        StateHasChanged();
    }

    void ZakazkaSelectClick()
    {
        if (isShoppingCardReadOnly)
        {
            return;
        }
        this.currentControllingValueType = ControllingValueType.Zakazky;
        showSelectControllingValue = true;
        StateHasChanged();
    }

    void CinnostSelectClick()
    {
        if (isShoppingCardReadOnly)
        {
            return;
        }
        this.currentControllingValueType = ControllingValueType.Cinnosti;
        showSelectControllingValue = true;
        StateHasChanged();
    }

    /// <summary>
    /// Opens the mass VAT change dialog for editable carts only.
    /// </summary>
    void SazbyDPHTextSelectClick()
    {
        if (isShoppingCardReadOnly)
        {
            return;
        }
        showSelectMassChangeSazbaDPHValue = true;
        StateHasChanged();
    }

    /// <summary>
    /// Opens the QR dialog in any state. For editable carts it also sets the payment method to
    /// převodem in memory, without saving.
    /// </summary>
    void QRPaymentWindowClick()
    {
        showQRPaymentWindow = true;
        if (!isShoppingCardReadOnly)
        {
            shoppingCartWorker.CurrentShoppingCart.ZpusobPlatby = "převodem";
        }
        StateHasChanged();
    }

    /// <summary>
    /// Each copy button checks that the cart is editable, saves it, then sends the operation name
    /// LoadFormValues later recognises. The two online variants first require
    /// MakeReadyForS3APIConnect to succeed.
    /// </summary>
    async Task CopyFromInvoiceOffLineClick()
    {
        if (isShoppingCardReadOnly)
        {
            return;
        }
        if (await SaveFormValues() == false)
        {
            return;
        }
        await ResultAction.InvokeAsync("selectshoppingcartvfakturaoffline");
    }

    async Task CopyFromInvoiceOnLineClick()
    {
        if (isShoppingCardReadOnly)
        {
            return;
        }
        if (await MakeReadyForS3APIConnect(false) == false)
        {
            return;
        }
        if (await SaveFormValues() == false)
        {
            return;
        }
        await ResultAction.InvokeAsync("selectshoppingcartvfakturaonline");
    }

    async Task CopyFromOfferOnLineClick()
    {
        if (isShoppingCardReadOnly)
        {
            return;
        }
        if (await MakeReadyForS3APIConnect(false) == false)
        {
            return;
        }
        if (await SaveFormValues() == false)
        {
            return;
        }
        await ResultAction.InvokeAsync("selectshoppingcartvnabidkaonline");
    }

    /// <summary>
    /// A null result means the selection was cancelled. Otherwise the chosen value goes to the
    /// field recorded in currentControllingValueType, the change time is updated and the cart is
    /// saved.
    /// </summary>
    async Task SelectControllingValueAction(string Result)
    {
        if (Result != null)
        {
            switch (currentControllingValueType)
            {
                case ControllingValueType.Strediska:
                    this.shoppingCartWorker.CurrentShoppingCart.Stredisko = Result;
                    break;

                case ControllingValueType.Zakazky:
                    this.shoppingCartWorker.CurrentShoppingCart.Zakazka = Result;
                    break;

                case ControllingValueType.Cinnosti:
                    this.shoppingCartWorker.CurrentShoppingCart.Cinnost = Result;
                    break;
            }
            this.shoppingCartWorker.CurrentShoppingCart.LastChangeDateTime = System.DateTime.Now;
            await SaveFormValues();
        }
        showSelectControllingValue = false;
        StateHasChanged();
    }

    /// <summary>
    /// The result arrives as "&lt;rate&gt;;&lt;price type&gt;"; for example, "21;1" gives rate 21
    /// and the price type cast from 1. The worker updates the items, and the cart is saved.
    /// Convert.ToDecimal follows the current culture.
    /// </summary>
    async Task SelectMassChangeSazbaDPHValueAction(string Result)
    {
        if (Result != null)
        {
            decimal sazbaDPH = Convert.ToDecimal(Result.Split(';')[0]);
            MoneyTypCeny typCeny = (MoneyTypCeny)Convert.ToInt32(Result.Split(';')[1]);
            await this.shoppingCartWorker.SetNewSazbaDPH(sazbaDPH, typCeny);
            await SaveFormValues();
        }
        showSelectMassChangeSazbaDPHValue = false;
        StateHasChanged();
    }

    /// <summary>
    /// Only closes the QR dialog; its result is not used.
    /// </summary>
    async Task QRPaymentWindowAction(string Result)
    {
        showQRPaymentWindow = false;
        StateHasChanged();
    }

    async Task SlevaSelectClick()
    {
        if (isShoppingCardReadOnly)
        {
            return;
        }
        showSelectSleva = true;
        StateHasChanged();
    }

    /// <summary>
    /// Converts the typed discount with CheckAndConvertDecimalValue, and tmpSleva is used only when
    /// the conversion succeeds. Invalid input simply closes the dialog with no change. If
    /// SetNewSleva fails, the error panel shows and the dialog stays open.
    /// </summary>
    async Task SelectSlevaAction(string Result)
    {
        if (Result != null)
        {
            decimal tmpSleva = 0.0M;
            string numberErrorMessage = string.Empty;
            if (BaseApplication.CheckAndConvertDecimalValue(string.Empty, Result, out tmpSleva, out numberErrorMessage, false, false, 0.0M))
            {
                if (await shoppingCartWorker.SetNewSleva(tmpSleva) == false)
                {
                    errorPanelText = shoppingCartWorker.ErrorMessage;
                    StateHasChanged();
                    return;
                }
            }
        }
        showSelectSleva = false;
        StateHasChanged();
    }

    /// <summary>
    /// The first click shows the clear warning. The second clears the cart and reloads Items so the
    /// list and the tab count reflect the emptied cart.
    /// </summary>
    async Task ClearKosikClick()
    {
        if (isShoppingCardReadOnly)
        {
            return;
        }
        if (!showClearKosikWarning) { showClearKosikWarning = true; StateHasChanged(); return; }
        await shoppingCartWorker.Clear();
        await shoppingCartWorker.LoadItems();
        showClearKosikWarning = false;
        StateHasChanged();
    }

    /// <summary>
    /// Shows the progress overlay before the connection check so the wait is visible at once, then
    /// asks the worker to reprice all items. Every exit clears the overlay. Only success hides the
    /// recalculation prompt, so after an error the user can click it again.
    /// </summary>
    async Task RecalculatePricesClick()
    {
        BaseApplication.DownloadDataIsProgressWithTextAndCancel = "pracuji, prosím čekejte..."; StateHasChanged();
        BaseApplication.CancelFlag = false;
        if (await MakeReadyForS3APIConnect(false) == false) { BaseApplication.DownloadDataIsProgressWithTextAndCancel = string.Empty; StateHasChanged(); return; }
        if (await shoppingCartWorker.RecalculatePrices() == false) { BaseApplication.DownloadDataIsProgressWithTextAndCancel = string.Empty; errorPanelText = shoppingCartWorker.ErrorMessage; StateHasChanged(); return; }
        BaseApplication.DownloadDataIsProgressWithTextAndCancel = string.Empty;
        showRecalculatePricesQuestion = false; StateHasChanged();
    }

    /// <summary>
    /// Empties the shared error text so ModalMsg is no longer rendered.
    /// </summary>
    void ErrorMessageClose()
    {
        BaseApplication.ErrorMessageText = string.Empty;
        StateHasChanged();
    }

    #endregion

    #endregion
}
