using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using MiniFrameS3.Components;


namespace MiniFrameS3;

public partial class MainPage : ContentPage
{
    public MainPage()
    {
        InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
#if ANDROID
        // Tell the android operating system to put the activity that hosts this view into a paused state.
        (Platform.CurrentActivity as MainActivity)?.MoveTaskToBack(true);
        return true;
#else
        return base.OnBackButtonPressed();
#endif
    }
}
