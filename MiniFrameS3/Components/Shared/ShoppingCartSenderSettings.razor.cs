/*
 * Shows a modal dialog that asks for an order type and then saves the current shopping cart
 * through the supplied worker. On initialization it reads a semicolon-separated list of allowed
 * order types from the login's settings for the last agenda, then preselects the cart's own type
 * if that type is in the list, or otherwise the first entry. Nothing inside the modal is rendered
 * until that has finished. The two action buttons share MakeAction, which writes the chosen type
 * into the cart, saves, and reports 1 or 2 through ResultAction. The back button reports 0 without
 * saving.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace MiniFrameS3.Components.Shared;

public class ShoppingCartSenderSettings : ComponentBase
    {
    /// <summary>
    /// Selected order type, two-way bound to the select element. MakeAction copies it into the cart
    /// only after validation passes.
    /// </summary>
    public string MoneyTypOP { get; set; } = string.Empty;

    /// <summary>
    /// Raw semicolon-separated list of allowed order types. It feeds the options, GetFirstTypOP and
    /// ExistsMoneyTypOP.
    /// </summary>
    private string moneyTypyOP = string.Empty;

    /// <summary>
    /// Stays false until OnInitializedAsync has read the settings. Until then only the empty outer
    /// modal div renders.
    /// </summary>
    private bool pageIsInitialized;

    /// <summary>
    /// Receives 0 from the back button, 1 from OKClick and 2 from SaveClick; the last two are sent
    /// only after a successful save.
    /// </summary>
    [Parameter]
    public EventCallback<int> ResultAction { get; set; }

    /// <summary>
    /// When true, the send-later button is left out, the single send button spans three grid
    /// columns, and shorter help text is shown.
    /// </summary>
    [Parameter]
    public bool OnlySendToMoney { get; set; }

    /// <summary>
    /// Must be supplied, because both initialization and MakeAction dereference its
    /// CurrentShoppingCart.
    /// </summary>
    [Parameter]
    public ShoppingCartWorker CurrentWorker { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal");

        // Everything inside the modal depends on the settings being loaded, so it is skipped
        // before initialization.
        if (pageIsInitialized)
            {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "modal-content");
            builder.AddAttribute(4, "style", "max-width: 400px;");
            builder.AddMarkupContent(5, "<div class=\"modal-content-caption\">Odeslání košíku</div>\r\n            ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal-content-mainpanel");
            builder.AddAttribute(8, "style", "height: 450px;");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-text");

            // The error panel appears only after MakeAction has set a message.
            if (!string.IsNullOrEmpty(errorPanelText))
                {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "grid-container");
                builder.AddAttribute(13, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "card-info-panel");
                builder.AddAttribute(16, "style", "background-color: darkred;");
                builder.AddContent(17, errorPanelText);
                builder.CloseElement();
                builder.CloseElement();
                }

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "grid-container");
            builder.AddAttribute(20, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
            builder.AddMarkupContent(21, "<div style=\"height:8px;\"></div>\r\n\r\n                        ");

            builder.OpenElement(22, "div");
            builder.AddMarkupContent(23, "<div class=\"control-caption\"><label for=\"moneytypop\">Typ objednávky</label></div>\r\n                            ");
            builder.OpenElement(24, "div");
            builder.OpenElement(25, "select");
            builder.AddAttribute(26, "style", "max-width: 150px;");
            builder.AddAttribute(27, "id", "moneytypop");
            // Two-way binding: the value is written out with no culture, and the onchange binder
            // writes the chosen option back into MoneyTypOP.
            builder.AddAttribute(28, "value", BindConverter.FormatValue(MoneyTypOP, (CultureInfo)null));
            builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => MoneyTypOP = value, MoneyTypOP, (CultureInfo)null));
            builder.SetUpdatesAttributeName("value");

            // Builds one option per segment of the list. An empty list still splits into a single
            // empty segment, so one blank option appears. Reusing sequence numbers 30–32 inside
            // the loop is how Blazor expects repeated content to be emitted.
            foreach (string typOP in moneyTypyOP.Split(';'))
                {
                builder.OpenElement(30, "option");
                builder.AddAttribute(31, "value", typOP);
                builder.AddContent(32, typOP);
                builder.CloseElement();
                }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(33, "\r\n\r\n                        <div style=\"height:8px;\"></div>");

            if (OnlySendToMoney)
                {
                builder.AddMarkupContent(34, "<p style=\"margin-top: 8px;\">Chcete-li objednávku nyní odeslat do vaší centrály (vyžaduje připojení k internetu a zapnutý Money server), klepněte na <span style=\"color:white;\"><b>Odeslat</b></span>.</p>");
                }
            else
                {
                builder.AddMarkupContent(35, "<p style=\"margin-top: 8px;\">Tato akce provede odeslání, resp. uložení aktuálního košíku do modulu Historie košíku:</p>\r\n                            ");
                builder.AddMarkupContent(36, "<p><span style=\"color:white;\"><b>Odeslat</b></span> - přímo odešle objednávku do vaší centrály (vyžaduje připojení k internetu a zapnutý Money server). Objednávku již poté nebude možné žádným způsobem upravit nebo smazat.</p>\r\n                            ");
                builder.AddMarkupContent(37, "<p><span style=\"color:white;\"><b>Odeslat později</b></span> - objednávka se pouze uloží do historie košíku, nebude však zatím odeslána do vaší centrály. Takto uloženou objednávku musíte později odeslat manuálně (můžete ji však také znovu vrátit do stavu \"rozpracováno\" a doplnit).</p>\r\n                           ");
                builder.AddMarkupContent(38, "<p>Každá výše uvedená akce zároveň vynuluje Košík a systém tak bude připraven na další objednávku.</p>");
                }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(39, "\r\n            ");

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "modal-content-buttons");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "grid-container");
            builder.AddAttribute(44, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto 8px auto; grid-template-rows: auto;");

            // Both branches add a send button wired to OKClick; only the full layout also adds
            // SaveClick.
            if (OnlySendToMoney)
                {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "style", "grid-column: 1 / span 3");
                builder.OpenElement(47, "button");
                builder.AddAttribute(48, "class", "modal-btn-ok");
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OKClick));
                builder.AddContent(50, "Odeslat");
                builder.CloseElement();
                builder.CloseElement();
                }
            else
                {
                builder.OpenElement(51, "div");
                builder.OpenElement(52, "button");
                builder.AddAttribute(53, "class", "modal-btn-ok");
                builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OKClick));
                builder.AddContent(55, "Odeslat");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(56, "<div></div>");

                builder.OpenElement(57, "div");
                builder.OpenElement(58, "button");
                builder.AddAttribute(59, "class", "modal-btn-ok");
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveClick));
                builder.AddMarkupContent(61, "Odeslat později");
                builder.CloseElement();
                builder.CloseElement();
                }

            builder.AddMarkupContent(62, "<div></div>\r\n\r\n                    ");

            builder.OpenElement(63, "div");
            builder.OpenElement(64, "button");
            builder.AddAttribute(65, "class", "modal-btn-close");
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseClick));
            builder.AddMarkupContent(67, "Zpět");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            }

        builder.CloseElement();
        }

    protected override async Task OnInitializedAsync()
        {
        // Keeps the content hidden while the settings read below is in progress.
        pageIsInitialized = false;

        await base.OnInitializedAsync();

        // The list is read from the per-agenda section "agenda_" plus LastAgendaID under the key
        // MoneyTypyOP, defaulting to empty. The settings object is closed right after the read.
        SimpleSettings ss = new SimpleSettings(BaseApplication.LoginInfo.OtherSettings, false);
        moneyTypyOP = ss.ReadString("agenda_" + BaseApplication.LoginInfo.LastAgendaID, "MoneyTypyOP", String.Empty);
        ss.Close();
        ss = null;

        // Example: with the list "A;B;C", a cart type of "B" is kept; a cart type of "X" or an
        // empty one falls back to "A".
        if (ExistsMoneyTypOP(CurrentWorker.CurrentShoppingCart.MoneyTypOP))
            {
            //pokud by v hlavicce objednavky byla nastavena hodnota z jine uzivatelske roviny, tak bych ji zde pouzil. Pokud by nic nebylo nastavene, tak bych vzal prvni polozku
            MoneyTypOP = CurrentWorker.CurrentShoppingCart.MoneyTypOP;
            }
        else
            {
            MoneyTypOP = GetFirstTypOP();
            }

        pageIsInitialized = true;

        // Forces a render so the now-initialized content appears.
        StateHasChanged();
        }

    /// <summary>
    /// Returns the text before the first semicolon, or an empty string for an empty list. For "A;B"
    /// this gives "A", and for ";B" it gives "".
    /// </summary>
    private string GetFirstTypOP()
        {
        string result = string.Empty;

        if (string.IsNullOrEmpty(moneyTypyOP))
            return result;

        string[] S = moneyTypyOP.Split(';');

        foreach (string s in S)
            {
            result = s;
            break;
            }

        return result;
        }

    /// <summary>
    /// Exact, case-sensitive match against each list entry. A null or empty code always yields
    /// false, so the caller then falls back to the first entry.
    /// </summary>
    private bool ExistsMoneyTypOP(string Zkratka)
        {
        bool result = false;

        if (string.IsNullOrEmpty(Zkratka))
            return result;

        string[] S = moneyTypyOP.Split(';');

        foreach (string s in S)
            {
            if (s == Zkratka)
                {
                result = true;
                break;
                }
            }

        return result;
        }

    private async Task CloseClick()
        {
        await ResultAction.InvokeAsync(0);
        }

    private async Task OKClick()
        {
        await MakeAction(true);
        }

    private async Task SaveClick()
        {
        await MakeAction(false);
        }

    /// <summary>
    /// Shown by the render method. Nothing here clears it; it is only replaced by a later error
    /// message.
    /// </summary>
    private string errorPanelText = string.Empty;

    /// <summary>
    /// The checks run in a fixed order: demo mode, then a missing type, then the save. Each failure
    /// sets errorPanelText, re-renders and returns without calling ResultAction.
    /// </summary>
    private async Task MakeAction(bool Odeslat)
        {
        if (BaseApplication.DEMOVersion)
            {
            errorPanelText = "Tato funkce není v DEMO verzi dispozici.";
            StateHasChanged();
            return;
            }

        // The list was empty or produced an empty first entry. The message text differs for
        // administrators and other users.
        if (string.IsNullOrEmpty(MoneyTypOP))
            {
            if (BaseApplication.LoginInfo.IsAdmin)
                errorPanelText = "Není zadaný typ objednávky. Zavřete toto okno a v seznamu uživatelů této aplikace si u svého účtu povolte alespoň jeden typ objednávky.";
            else
                errorPanelText = "Není zadaný typ objednávky. Požádejte administrátora této aplikace, aby v seznamu uživatelů této aplikace u vašeho účtu povolil alespoň jeden typ objednávky.";

            StateHasChanged();
            return;
            }

        // Set before Save so that the stored cart carries the chosen type. If the save fails, the
        // in-memory cart keeps the new type anyway.
        CurrentWorker.CurrentShoppingCart.MoneyTypOP = MoneyTypOP;

        if (await CurrentWorker.Save() == false)
            {
            errorPanelText = CurrentWorker.ErrorMessage;
            StateHasChanged();
            return;
            }

        // Save runs the same way for both buttons; the flag only picks the reported code (true
        // gives 1, false gives 2).
        await ResultAction.InvokeAsync(Odeslat ? 1 : 2);
        }
    }
