using System;

#if WINDOWS
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.UI.Windowing;
using Microsoft.Maui.LifecycleEvents;
#endif
namespace MiniFrameS3;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            });

        builder.ConfigureMauiHandlers(handlers =>
        {
        });

        builder.Services.AddMauiBlazorWebView();
#if DEBUG
        builder.Services.AddBlazorWebViewDeveloperTools();
#endif
        builder.Services.AddSingleton<IKeyboardService, KeyboardServiceStub>();

#if WINDOWS
        builder.ConfigureLifecycleEvents(events => {
            events.AddWindows(wndLifeCycleBuilder => {
                wndLifeCycleBuilder.OnWindowCreated(window => {
                    IntPtr windowHandle = WinRT.Interop.WindowNative.GetWindowHandle(window);
                    WindowId windowId = Win32Interop.GetWindowIdFromWindow(windowHandle);
                    AppWindow appWindow = AppWindow.GetFromWindowId(windowId);

                    if (appWindow.Presenter is Microsoft.UI.Windowing.OverlappedPresenter p)
                    {
                        p.Maximize();
                    }

                });
            });
        });

#endif
        return builder.Build();
    }
}

public class KeyboardServiceStub : IKeyboardService
{
    // Do nothing
    public void Show()
    { }

}
