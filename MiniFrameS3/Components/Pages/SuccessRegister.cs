/*
 * Confirmation page shown after registration. It displays the address taken from the email query
 * parameter and says that instructions were sent there. Its single OK button leads back to the
 * root page; it keeps no state beyond that parameter.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace MiniFrameS3.Components.Pages
{
    [Route("/successregister")]
    public class SuccessRegister : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<p style=\"text-align:center; color: white; font-size: 1.5em;\">Téměř hotovo...</p>\r\n\r\n");
            builder.OpenElement(1, "p");
            builder.AddAttribute(2, "style", "text-align:center;");
            builder.AddContent(3, "Na e-mail ");
            builder.OpenElement(4, "b");
            // The address is added as text content, so Blazor HTML-encodes it instead of inserting
            // it as markup.
            builder.AddContent(5, LoginName);
            builder.CloseElement();
            builder.AddMarkupContent(6, " byly odeslány instrukce pro dokončení registrace. Upozornění: doručení e-mailu může trvat i několik minut.");
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n\r\n");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "login-panel-control");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "grid-container");
            builder.AddAttribute(12, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 150px auto; grid-template-rows: auto;");
            builder.AddMarkupContent(13, "<div></div>\r\n\r\n        ");
            builder.OpenElement(14, "div");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "style", "background-color: #4CAF50;margin-top: 24px;");
            builder.AddAttribute(17, "class", "card-button");
            builder.AddAttribute(18, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Action(OKClick)));
            builder.AddContent(19, "OK");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n\r\n        <div></div>");
            builder.CloseElement();
            builder.CloseElement();
        }

        [Inject]
        private IJSRuntime? JsRuntime { get; set; }

        [Inject]
        private NavigationManager? navManager { get; set; }

        /// <summary>
        /// Filled from the query string, as in /successregister?email=; without that parameter it
        /// stays an empty string and the bold element renders empty.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "email")]
        public string LoginName { get; set; } = string.Empty;

        private void OKClick()
        {
            // Goes to the root page without a full reload and without replacing the current
            // history entry.
            navManager!.NavigateTo("/", false, false);
        }
    }
}
