// Pomocné rutiny pro veškeré stránky aplikace

using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace MiniFrameS3.Components.Shared;

/// <summary>
/// Renders the shared sidebar on every page: logo, title, a subtitle that depends on the login
/// state, three main buttons, and overlays for progress and messages. All the state it shows comes
/// from static BaseApplication members. AppModuleType picks the button captions and styles through
/// GetMainButtonProperties, and the progress and message fields decide which overlays are drawn. A
/// click on a button sends its position (1, 2 or 3) to the parent through CallbackMainButtonClick,
/// so each page decides what the button does on its screen. Closing a message clears its static
/// text so the next render leaves the modal out; closing an error can also navigate to a stored
/// URL.
/// </summary>
public class BaseAppRoutines : ComponentBase
{
    #region == Parametry předané stránce ==

    /// <summary>
    /// When the parent passes a different string here, Blazor sets the parameters again and
    /// re-renders the sidebar, which then reads the current BaseApplication state.
    /// </summary>
    [Parameter]
    public string RefreshBaseAppRoutinesSign { get; set; }

    /// <summary>
    /// Gets 1 for the left button, 2 for the middle one and 3 for the right one; the number stays
    /// the same whatever caption the current screen gives the button.
    /// </summary>
    [Parameter]
    public EventCallback<int> CallbackMainButtonClick { get; set; }

    #endregion

    /// <summary>
    /// Used only by ErrorMessageClose, to move to a page after an error message is dismissed.
    /// </summary>
    [Inject]
    private NavigationManager navManager { get; set; }

    #region ******* VZHLED RAZOR KOMPONENTY ********

    /// <summary>
    /// The sequence numbers are fixed literals that Blazor uses to match elements between renders.
    /// Each must stay unique and tied to its place in the code, even inside branches (31 and 34
    /// both open ProgressWait).
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sidebar");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sidebar-app-content");
        // Static markup with no dynamic parts, so it is added as one markup block instead of
        // element calls.
        builder.AddMarkupContent(4, "<div class=\"sidebar-app-logo\"></div>\r\n        ");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "sidebar-app-title");
        builder.AddMarkupContent(7, "<div><b>MiniFrame S3</b></div>");

        // Podtitulek - název vybrané agendy
        string subtitle = "Okénko do vašich dat";
        // Without a login the default slogan stays. With a login, an empty agenda ID shows a
        // placeholder. Otherwise the agenda name is cut to 50 characters, so a 60-character name
        // shows its first 50 and a 30-character name shows in full.
        if (BaseApplication.IsLogin)
        {
            if (string.IsNullOrEmpty(BaseApplication.LoginInfo.LastAgendaID))
            {
                subtitle = "[Money agenda nebyla dosud vybrána]";
            }
            else if (BaseApplication.LoginInfo.LastAgendaName.Length > 50)
            {
                subtitle = BaseApplication.LoginInfo.LastAgendaName.Substring(0, 50);
            }
            else
            {
                subtitle = BaseApplication.LoginInfo.LastAgendaName;
            }
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "sidebar-app-subtitle");
        builder.AddContent(10, subtitle);
        // The first close ends the subtitle div and the second ends the title div opened at
        // sequence 5.
        builder.CloseElement();
        builder.CloseElement();
        // Adds the spacer with clear:both after the title, so the button row starts on a new line
        // below it.
        builder.AddMarkupContent(11, "\r\n\r\n        <div class=\"sidebar-app-miniapp\" style=\"clear:both;\"></div>\r\n\r\n        ");

        // Hlavní tlačítka
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "sidebar-app-mainmenu");
        // Computed once per render, so all three buttons get their captions and styles from the
        // same AppModuleType value.
        MainButtonProperties buttons = GetMainButtonProperties();

        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "class", "btn-mainbutton1");
        builder.AddAttribute(16, "style", buttons.Button1Style);
        // The callback is created with this component as the receiver, so after the handler
        // finishes, Blazor re-renders this sidebar.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MainButton1Click));
        builder.AddContent(18, buttons.Button1Caption);
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n            ");

        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "class", "btn-mainbutton2");
        builder.AddAttribute(22, "style", buttons.Button2Style);
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MainButton2Click));
        builder.AddContent(24, buttons.Button2Caption);
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n            ");

        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "class", "btn-mainbutton3");
        builder.AddAttribute(28, "style", buttons.Button3Style);
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MainButton3Click));
        builder.AddContent(30, buttons.Button3Caption);
        builder.CloseElement();

        // These three closes end the mainmenu, sidebar-app-content and sidebar divs, in that
        // order, so the overlays below are siblings of the sidebar and not inside it.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Probíhá stahování dat
        if (BaseApplication.DownloadDataIsProgress)
        {
            builder.OpenComponent<ProgressWait>(31);
            // An empty text with AllowCancel false gives a plain waiting overlay that the user
            // cannot dismiss.
            builder.AddComponentParameter(32, "LoadingWaitText", "");
            builder.AddComponentParameter(33, "AllowCancel", false);
            builder.CloseComponent();
        }

        // Probíhá stahování dat s textem a možností přerušení
        if (!string.IsNullOrEmpty(BaseApplication.DownloadDataIsProgressWithTextAndCancel))
        {
            // The same text field that decides whether this overlay is shown also becomes its
            // caption, and here cancelling is allowed.
            builder.OpenComponent<ProgressWait>(34);
            builder.AddComponentParameter(35, "LoadingWaitText", BaseApplication.DownloadDataIsProgressWithTextAndCancel);
            builder.AddComponentParameter(36, "AllowCancel", true);
            builder.CloseComponent();
        }

        // Informační zpráva
        if (!string.IsNullOrEmpty(BaseApplication.AnyMessageText))
        {
            // The modal stays on every render until ModalMsgClose empties AnyMessageText. If both
            // texts are set, the info and error modals are both drawn, and the error one comes
            // later in the tree.
            builder.OpenComponent<ModalMsg>(37);
            builder.AddComponentParameter(38, "ModalMsgCaption", "Info");
            builder.AddComponentParameter(39, "IsErrorMessage", false);
            builder.AddComponentParameter(40, "ModalMsgText", BaseApplication.AnyMessageText);
            builder.AddComponentParameter(41, "ModalMsgClose", EventCallback.Factory.Create<int>(this, ModalMsgClose));
            builder.CloseComponent();
        }

        // Chybová zpráva
        if (!string.IsNullOrEmpty(BaseApplication.ErrorMessageText))
        {
            builder.OpenComponent<ModalMsg>(42);
            builder.AddComponentParameter(43, "ModalMsgCaption", "Chyba");
            builder.AddComponentParameter(44, "IsErrorMessage", true);
            builder.AddComponentParameter(45, "ModalMsgText", BaseApplication.ErrorMessageText);
            // ErrorMessageClose takes no arguments, so the parameterless handler is wrapped as an
            // int callback and the value from the modal is dropped.
            builder.AddComponentParameter(46, "ModalMsgClose", EventCallback.Factory.Create<int>(this, ErrorMessageClose));
            builder.CloseComponent();
        }
    }

    #endregion

    #region ******* FUNKCE RAZOR KOMPONENTY ********

    // Vrátí vlastnosti tlačítek hlavního panelu
    private MainButtonProperties GetMainButtonProperties()
    {
        // These defaults apply to any screen whose branch does not override them. For example,
        // UserList sets only the left caption, the middle style and the right button, so it shows
        // "Nový uživatel" in the default green, "Menu" in the middle, and hides the right button.
        // MainPanel keeps the red "Odhlásit" on the right.
        MainButtonProperties result = new MainButtonProperties();

        result.Button1Caption = string.Empty;
        result.Button1Style = "background-color:#4CAF50; width:110px";
        result.Button2Caption = "Menu";
        result.Button2Style = "background-color:#0086b3; width:110px";
        result.Button3Caption = "Odhlásit";
        result.Button3Style = "background-color:#b22222; width:110px";

        // Vstupní obrazovka
        if (BaseApplication.AppModuleType == AppModuleTypeEnum.Login)
        {
            result.Button1Caption = string.Empty;
            // A button is hidden by giving it "display: none" and an empty caption; it is still
            // rendered and keeps its click handler.
            result.Button1Style = "display: none";
            result.Button2Caption = "Nová registrace";
            result.Button2Style = "background-color:#0086b3; width:125px";
            result.Button3Caption = string.Empty;
            result.Button3Style = "display: none";
        }

        // Zobrazí se existující nebo nová uživatelská karta
        else if ((BaseApplication.AppModuleType == AppModuleTypeEnum.EditUserCard) ||
            (BaseApplication.AppModuleType == AppModuleTypeEnum.NewUserCard) ||
            (BaseApplication.AppModuleType == AppModuleTypeEnum.EditAccountCard))
        {
            result.Button1Caption = "Uložit";

            // Only an existing user card gets the "Smazat" middle button. A new user card or an
            // account card hides it, since it has no saved record yet.
            if ((BaseApplication.AppModuleType == AppModuleTypeEnum.NewUserCard) ||
                (BaseApplication.AppModuleType == AppModuleTypeEnum.EditAccountCard))
            {
                // Editace nového účtu nebo nového uživatele
                result.Button2Caption = string.Empty;
                result.Button2Style = "display: none";
            }
            else
            {
                // Zobrazí se existující uživatelská karta
                result.Button2Caption = "Smazat";
                result.Button2Style = "background-color:#ff8c00; width:110px";
            }

            result.Button3Caption = "Zpět";
            result.Button3Style = "background-color:#0086b3;; width:110px";
        }

        // Zobrazí se hlavní panel
        else if (BaseApplication.AppModuleType == AppModuleTypeEnum.MainPanel)
        {
            result.Button1Caption = string.Empty;
            result.Button1Style = "display: none";
            result.Button2Caption = string.Empty;
            result.Button2Style = "display: none";
        }

        // Zobrazí se editace licenčních podmínek programu
        else if (BaseApplication.AppModuleType == AppModuleTypeEnum.EditLicenseInfoCard)
        {
            result.Button1Caption = string.Empty;
            result.Button1Style = "display: none";
            result.Button3Caption = string.Empty;
            result.Button3Style = "display: none";
        }

        // Zobrazí se directory finančních informací aplikace - seznam
        else if (BaseApplication.AppModuleType == AppModuleTypeEnum.ShoppingCartList)
        {
            // The middle button is not set here, so this list keeps the default "Menu" in the
            // middle.
            result.Button1Caption = "Funkce";
            result.Button1Style = "background-color:#5c8a8a; width:90px";
            result.Button3Caption = string.Empty;
            result.Button3Style = "display: none";
        }

        // Zobrazí se directory uživatelů a jejich práv - seznam
        else if (BaseApplication.AppModuleType == AppModuleTypeEnum.UserList)
        {
            result.Button1Caption = "Nový uživatel";
            result.Button2Style = "background-color:#0086b3; width:110px";
            result.Button3Caption = string.Empty;
            result.Button3Style = "display: none";
        }

        // Zobrazí se directory - seznam
        else if ((BaseApplication.AppModuleType == AppModuleTypeEnum.BusinessDirectoryList) ||
            (BaseApplication.AppModuleType == AppModuleTypeEnum.DocumentList) ||
            (BaseApplication.AppModuleType == AppModuleTypeEnum.WarehouseStocksList))
        {
            result.Button1Caption = "Funkce";
            result.Button1Style = "background-color:#5c8a8a; width:90px";
            result.Button2Caption = "Aktualizovat";
            result.Button2Style = "background-color:#8600b3; width:125px";
            result.Button3Caption = "Menu";
            result.Button3Style = "background-color:#0086b3; width:110px";
        }

        // Zobrazí se editace otevřené karty
        else if ((BaseApplication.AppModuleType == AppModuleTypeEnum.EditBusinessDirectoryCard) ||
            (BaseApplication.AppModuleType == AppModuleTypeEnum.EditDocumentCard))
        {
            result.Button1Caption = string.Empty;
            result.Button1Style = "display: none";
            result.Button2Caption = string.Empty;
            result.Button2Style = "display: none";
            result.Button3Caption = "Zavřít";
            result.Button3Style = "background-color:#0086b3; width:110px";
        }

        else if (BaseApplication.AppModuleType == AppModuleTypeEnum.EditWarehouseStocksCard)
        {
            result.Button1Caption = string.Empty;
            result.Button1Style = "display: none";
            result.Button2Caption = string.Empty;
            result.Button2Style = "display: none";
            result.Button3Caption = "Zavřít";
            result.Button3Style = "background-color:#0086b3; width:110px";
        }

        // Panel s exporty reportů
        else if (BaseApplication.AppModuleType == AppModuleTypeEnum.OverviewReportsPanel)
        {
            result.Button1Caption = string.Empty;
            result.Button1Style = "display: none";
            result.Button2Style = "background-color:#0086b3; width:110px";
            result.Button3Caption = string.Empty;
            result.Button3Style = "display: none";
        }

        // Export konkrétního reportu
        else if (BaseApplication.AppModuleType == AppModuleTypeEnum.OverviewReportCard)
        {
            result.Button1Caption = "Nový report";
            result.Button1Style = "background-color:#4CAF50; width:125px";
            result.Button2Caption = string.Empty;
            result.Button2Style = "display: none";
            result.Button3Caption = "Menu";
            result.Button3Style = "background-color:#0086b3; width:110px";
        }

        // Ostatní obrazovky
        else
        {
            result.Button1Caption = string.Empty;
            result.Button1Style = "display: none";
            result.Button3Caption = string.Empty;
            result.Button3Style = "display: none";
        }

        return result;
    }

    // Zavře modální dotaz
    private void ModalMsgClose(int value)
    {
        // The value from the modal is ignored. Emptying the text is enough, because the render
        // checks IsNullOrEmpty and leaves the modal out on the re-render that follows this
        // callback.
        BaseApplication.AnyMessageText = string.Empty;
    }

    // Chybová zpráva - modální dotaz
    private void ErrorMessageClose()
    {
        BaseApplication.ErrorMessageText = string.Empty;

        // The navigation target is set together with the error text elsewhere. It is followed only
        // when the user closes the error modal, not when the error is shown.
        if (string.IsNullOrEmpty(BaseApplication.NavigateURLAfterErrorMessageText) == false)
        {
            // Navigace po zobrazení chyby
            string URL = BaseApplication.NavigateURLAfterErrorMessageText;
            // The URL is copied and the field cleared before navigating, so it is used once and a
            // later error without a target does not navigate to an old URL.
            BaseApplication.NavigateURLAfterErrorMessageText = string.Empty;
            navManager.NavigateTo(URL);
        }
    }


    // Tlačítko vlevo
    private async Task MainButton1Click()
    {
        // Awaits the parent's handler, so the re-render that follows the click sees any
        // BaseApplication changes the parent made.
        await CallbackMainButtonClick.InvokeAsync(1);
    }

    // Prostřední tlačítko
    private async Task MainButton2Click()
    {
        await CallbackMainButtonClick.InvokeAsync(2);
    }

    // Tlačítko vpravo
    private async Task MainButton3Click()
    {
        await CallbackMainButtonClick.InvokeAsync(3);
    }

    #endregion
}
