// Stand-in for the device's window: the app's window gets stand-in handlers (no native views), so
// that MAUI connects its alerts. An alert is answered at once with its OK button, as if the user
// had tapped it, and its text is written to the console.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace MauiHost
{
    public static class DeviceWindow
    {
        /// <summary>Opens the app's window as a device does; returns its page.</summary>
        public static Page Open(IApplication Application)
        {
            var services = new ServiceCollection();
            services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", (page, alert) =>
            {
                Console.WriteLine("{0}: {1} [{2}]", alert.Title, alert.Message, alert.Accept ?? alert.Cancel);
                return Task.FromResult(true);
            });
            var context = new MauiContext(services.BuildServiceProvider());

            var window = (Window)Application.CreateWindow(null);
            window.Handler = new StandInHandler<IWindow>(context);
            // The page's handler comes second: MAUI connects the window's alerts when its page gets one.
            window.Page.Handler = new StandInViewHandler(context);
            return window.Page;
        }

        private class StandInHandler<T> : ElementHandler<T, object> where T : class, IElement
        {
            public StandInHandler(IMauiContext Context) : base(new PropertyMapper<T>())
            {
                this.SetMauiContext(Context);
            }

            protected override object CreatePlatformElement() => new object();
        }

        private class StandInViewHandler : ViewHandler<IView, object>
        {
            public StandInViewHandler(IMauiContext Context) : base(new PropertyMapper<IView>())
            {
                this.SetMauiContext(Context);
            }

            protected override object CreatePlatformView() => new object();
        }
    }
}
