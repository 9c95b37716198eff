/*
 * A registration page for a new company account, built by hand with RenderTreeBuilder instead of
 * Razor markup. On load it downloads the terms and conditions HTML. The form fields write straight
 * into four public string properties. When Registrovat is clicked, those properties are
 * URL-encoded into a query string and sent to the registration endpoint. A reply of exactly "0"
 * moves the user to the success page, and any other reply text is shown as the error. The
 * isProgress flag replaces the whole form with a waiting message while either request runs.
 */
namespace MiniFrameS3.Components.Pages;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MiniFrameS3.Components.Shared;

[Route("/registernewaccount")]
public class RegisterNewAccount : ComponentBase
{
  #region Properties

  /// <summary>
  /// Used only to call the page's OnScrollEvent script after a failed registration.
  /// </summary>
  [Inject] private IJSRuntime JsRuntime { get; set; } = default!;
  [Inject] private NavigationManager navManager { get; set; } = default!;

  public string NazevFirmy { get; set; } = string.Empty;
  public string ICO { get; set; } = string.Empty;
  public string LoginName { get; set; } = string.Empty;
  public string UserName { get; set; } = string.Empty;

  /// <summary>
  /// Always rendered in the red paragraph above the panel, so an empty string just leaves that
  /// paragraph blank.
  /// </summary>
  private string errorMessage = string.Empty;
  private string termsAndConditionsText = string.Empty;
  /// <summary>
  /// While true, BuildRenderTree returns after the waiting message, so no inputs or buttons exist
  /// to be clicked twice.
  /// </summary>
  private bool isProgress = false;
  private bool showTermsAndConditions = false;

  private const string PanelSpace = "<div class=\"login-panel-space\"></div>";

  #endregion
  #region Layout

  /// <summary>
  /// Each call site keeps a fixed, hard-coded sequence number because the renderer diffs by these
  /// numbers. Numbers must not be computed or reused, and 46–50 appear only while the terms block
  /// is shown.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    if (isProgress)
    {
      builder.AddMarkupContent(0, "<p style=\"text-align:center;\">Probíhá ověření, počkejte prosím...</p>");
      return;
    }

    builder.OpenElement(1, "p");
    builder.AddAttribute(2, "style", "color:red; text-align:center;");
    builder.AddContent(3, errorMessage);
    builder.CloseElement();

    builder.OpenElement(4, "div");
    builder.AddAttribute(5, "class", "login-panel");
    builder.AddAttribute(6, "style", "padding-top: 0px;padding-bottom: 0px;");
    builder.AddMarkupContent(7, PanelSpace);
    builder.AddMarkupContent(8, "<div><div class=\"control-caption-headline\">Registrace nové firmy</div></div>");
    builder.AddMarkupContent(9,
      "<p><span style=\"color: darkorange;\"><b>Upozornění:</b></span> aplikace vyžaduje nainstalovanou službu S3API na počítači, kde provozujete Money S3. " +
      "Pokud službu S3API aktivní zatím nemáte, registraci prosím neprovádějte (více informací o službě S3API získáte na stránkách výrobce, " +
      "případně nás kontaktujte pomocí e-mailu support@vendor.example).\r\n" +
      "Aplikaci si můžete vyzkoušet i bez služby S3API - klepněte na [Storno] a aktivujte přepínač <i>chci si aplikaci jen vyzkoušet.</i></p>" +
      PanelSpace);

    // Each field gets its own outer sequence (10, 12, 14, 16) and opens a region inside
    // AddTextInput, so the inner numbers 0–11 can repeat per field without clashing.
    AddTextInput(builder, 10, "nazevfirmy", "Název firmy", "255", NazevFirmy, value => NazevFirmy = value);
    builder.AddMarkupContent(11, PanelSpace);
    AddTextInput(builder, 12, "ico", "IČO", "10", ICO, value => ICO = value);
    builder.AddMarkupContent(13, PanelSpace);
    AddTextInput(builder, 14, "loginname", "Váš e-mail (bude sloužit jako přihlašovací jméno)", "255", LoginName, value => LoginName = value);
    builder.AddMarkupContent(15, PanelSpace);
    AddTextInput(builder, 16, "username", "Příjmení a jméno", "255", UserName, value => UserName = value);
    builder.AddMarkupContent(17, PanelSpace);

    builder.OpenElement(18, "div");
    builder.AddAttribute(19, "class", "login-panel-control");
    builder.OpenElement(20, "div");
    builder.AddAttribute(21, "class", "grid-container");
    builder.AddAttribute(22, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");

    builder.OpenElement(23, "div");
    builder.OpenElement(24, "button");
    builder.AddAttribute(25, "style", "background-color: #4CAF50;");
    builder.AddAttribute(26, "class", "card-button");
    // Creating the callback with this as receiver makes Blazor re-render the component after the
    // async handler finishes.
    builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MakeRegisterClick));
    builder.AddContent(28, "Registrovat");
    builder.CloseElement();
    builder.CloseElement();

    builder.AddMarkupContent(29, "<div></div>");

    builder.OpenElement(30, "div");
    builder.OpenElement(31, "button");
    builder.AddAttribute(32, "style", "background-color: #b22222;");
    builder.AddAttribute(33, "class", "card-button");
    builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClick));
    builder.AddContent(35, "Storno");
    builder.CloseElement();
    builder.CloseElement();

    builder.CloseElement();
    builder.CloseElement();

    builder.AddMarkupContent(36, PanelSpace);

    builder.OpenElement(37, "div");
    builder.AddAttribute(38, "class", "login-panel-control");
    builder.AddAttribute(39, "style", "font-size: 13px;");
    builder.AddMarkupContent(40, "* stiskem tlačítka Registrovat souhlasíte se ");
    builder.OpenElement(41, "a");
    builder.AddAttribute(42, "href", "");
    builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TermsAndConditionsClick));
    // The empty href only styles the text as a link, and preventing the default keeps the browser
    // from navigating. The click therefore only reveals the terms block.
    builder.AddEventPreventDefaultAttribute(44, "onclick", true);
    builder.AddMarkupContent(45, "smluvními obchodními podmínkami");
    builder.CloseElement();
    builder.CloseElement();

    // Nothing sets this back to false, so once opened the terms stay visible.
    if (showTermsAndConditions)
    {
      builder.AddMarkupContent(46, PanelSpace);
      builder.AddMarkupContent(47, "<div><div class=\"control-caption-headline\">Smluvní obchodní podmínky</div></div>");
      builder.AddMarkupContent(48, PanelSpace);
      builder.OpenElement(49, "p");
      // The cast renders the downloaded text as raw HTML, not encoded text. If the fetch failed,
      // the block is empty.
      builder.AddContent(50, (MarkupString)termsAndConditionsText);
      builder.CloseElement();
    }

    builder.CloseElement();

    builder.AddMarkupContent(51, "<p style=\"height: 200px\"></p>");
  }

  private void AddTextInput(RenderTreeBuilder builder, int sequence, string name, string caption, string maxLength, string value, Action<string> setValue)
  {
    builder.OpenRegion(sequence);

    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "login-panel-control");
    builder.AddMarkupContent(2, $"<div class=\"login-panel-control-caption\"><label for=\"{name}\">{caption}</label></div>");
    builder.OpenElement(3, "div");
    builder.OpenElement(4, "input");
    builder.AddAttribute(5, "type", "text");
    builder.AddAttribute(6, "maxlength", maxLength);
    builder.AddAttribute(7, "autocomplete", "off");
    builder.AddAttribute(8, "name", name);
    // Updates the bound property on every keystroke, so the properties are current even if
    // Registrovat is clicked without the field losing focus.
    builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => setValue((string)e.Value!)));
    builder.AddAttribute(10, "value", BindConverter.FormatValue(value));
    builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, setValue!, value));
    // Marks value as the attribute the binding keeps in sync, so the renderer does not overwrite
    // what the user is typing.
    builder.SetUpdatesAttributeName("value");
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();

    builder.CloseRegion();
  }

  #endregion
  #region BasePage overrides

  /// <summary>
  /// The waiting message is visible during the first await, because Blazor renders after it. Any
  /// exception is swallowed, which leaves the terms text empty but the form usable.
  /// </summary>
  protected override async Task OnInitializedAsync()
  {
    await base.OnInitializedAsync();

    isProgress = true;

    try
    {
      var http = new HttpClient();

      this.termsAndConditionsText = await http.GetStringAsync(BaseApplication.GetServiceURL("https://service.example/api/getdocument?doctype=termsandconditions_html"));
    }
    catch
    {
    }

    isProgress = false;

    return;
  }

  #endregion
  #region Buttons

  /// <summary>
  /// The default message survives only when the request throws. If the server answers, its text
  /// replaces the default, and only a reply of exactly "0" counts as success.
  /// </summary>
  private async Task MakeRegisterClick()
  {
    var success = false;

    errorMessage = string.Empty;
    isProgress = true;

    string response = "Neznámá chyba.";

    try
    {
      var http = new HttpClient();

      // Encoding each value keeps characters such as "&" or spaces in a company name from breaking
      // the query string.
      response = await http.GetStringAsync(BaseApplication.GetServiceURL(String.Format("https://service.example/api/registernewaccount?nazevfirmy={0}&ico={1}&loginname={2}&username={3}",
              System.Web.HttpUtility.UrlEncode(this.NazevFirmy),
              System.Web.HttpUtility.UrlEncode(this.ICO),
              System.Web.HttpUtility.UrlEncode(this.LoginName),
              System.Web.HttpUtility.UrlEncode(this.UserName))));
      if (response == "0")
      {
        success = true;
      }
    }
    catch
    {
    }

    isProgress = false;

    if (success)
    {
      // LoginName is passed unencoded as the email query parameter of the success page.
      navManager.NavigateTo(string.Format("/successregister?email={0}", this.LoginName));
    }
    else
    {
      errorMessage = response;
      // The script call is started without awaiting, so the re-render below does not wait for it.
      _ = JsRuntime.InvokeVoidAsync("OnScrollEvent");
    }
    // Triggers a render immediately, so the cleared progress state and any error appear even
    // before the callback's own re-render.
    StateHasChanged();
  }

  private void CancelClick()
  {
    navManager.NavigateTo("/");
    StateHasChanged();
  }

  private void TermsAndConditionsClick()
  {
    showTermsAndConditions = true;
    StateHasChanged();
  }

  #endregion
}
