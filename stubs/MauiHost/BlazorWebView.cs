// Stand-in for the BlazorWebView control package of MAUI (not served here): the control, its root
// components and the service registrations that MauiProgram calls. It renders nothing itself; the
// host program (stubs/Host) serves its HostPage and root components in a browser.
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Components.WebView.Maui;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    /// <summary>The web view control: a page file and the components rendered into it.</summary>
    public class BlazorWebView : View
    {
        public static readonly BindableProperty HostPageProperty =
            BindableProperty.Create(nameof(HostPage), typeof(string), typeof(BlazorWebView));

        public string HostPage
        {
            get => (string)GetValue(HostPageProperty);
            set => SetValue(HostPageProperty, value);
        }

        public ObservableCollection<RootComponent> RootComponents { get; } = new();
    }

    /// <summary>A component type rendered into the element that the selector names.</summary>
    public class RootComponent
    {
        public string Selector { get; set; }

        public Type ComponentType { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class MauiBlazorWebViewServiceCollectionExtensions
    {
        /// <summary>
        /// The web view's rendering services: the host program that shows the web view (stubs/Host)
        /// brings its own, so nothing is added here.
        /// </summary>
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            return services;
        }

        /// <summary>Developer tools of the web view: the browser already has its own.</summary>
        public static IServiceCollection AddBlazorWebViewDeveloperTools(this IServiceCollection services)
        {
            return services;
        }
    }
}
