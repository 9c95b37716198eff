/*
 * Starts the app with MainPage as its page and, on Android, makes the window resize when the
 * on-screen keyboard opens.
 */
using Microsoft.Maui.Controls.Xaml;
using MiniFrameS3;

namespace MiniFrameS3;

public partial class App : Application
{
    public App()
    {
        this.InitializeComponent();
        this.MainPage = new MainPage();
#pragma warning disable CA1416 // Validate platform compatibility
        Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Microsoft.Maui.Controls.Application.Current.On<Microsoft.Maui.Controls.PlatformConfiguration.Android>(), Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
#pragma warning restore CA1416 // Validate platform compatibility
    }
}
