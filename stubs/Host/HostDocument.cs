// Part of the host stand-in (Program.cs): the page document that shows the app's web view in a browser.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace Host
{
    /// <summary>
    /// Writes the web view's HostPage as the page document, with the browser's Blazor script in
    /// place of the web view's, and renders each root component interactively inside the element
    /// its selector names.
    /// </summary>
    public class HostDocument : ComponentBase
    {
        /// <summary>The web view of the running app, set by Program.</summary>
        public static BlazorWebView WebView { get; set; }

        /// <summary>Full path of the HostPage file.</summary>
        public static string HostPageFile { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            string html = File.ReadAllText(HostPageFile)
                .Replace("<script src=\"_framework/blazor.webview.js\" autostart=\"false\"></script>", "<script src=\"_framework/blazor.web.js\"></script>");

            int seq = 0;
            int position = 0;
            foreach (RootComponent root in WebView.RootComponents)
            {
                // Only id selectors ("#app") are used: the component replaces the element's content.
                string openTag = string.Format("id=\"{0}\"", root.Selector.TrimStart('#'));
                int start = html.IndexOf('>', html.IndexOf(openTag, position)) + 1;
                int end = html.IndexOf("</", start);

                builder.AddMarkupContent(seq++, html[position..start]);
                builder.OpenComponent(seq++, root.ComponentType);
                builder.AddComponentRenderMode(new InteractiveServerRenderMode(prerender: false));
                builder.CloseComponent();
                position = end;
            }

            builder.AddMarkupContent(seq++, html[position..]);
        }
    }
}
