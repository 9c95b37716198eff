/*
 * Renders a two-line module heading, with the caption and the subcaption each in its own div with
 * an inline style. OnInitializedAsync derives both styles once from the background colour and the
 * optional explicit style for the first line, and BuildRenderTree reads them from the fields.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MiniFrameS3.Components.Shared;

public class ModuleCaption:ComponentBase
{
    string style1;
    string style2;

    [Parameter] public string CaptionText { get; set; }
    [Parameter] public string SubCaptionText { get; set; }
    [Parameter]  public string BackgroundColorName { get; set; }
    [Parameter] public string ExplicitStyleHeader1 { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "module-caption");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "module-caption-header1");
        builder.AddAttribute(4, "style", style1);
        builder.AddContent(5, CaptionText);
        builder.CloseElement();
        builder.AddMarkupContent(6, "\r\n        ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "module-caption-header2");
        builder.AddAttribute(9, "style", style2);
        builder.AddContent(10, SubCaptionText);
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        if (string.IsNullOrEmpty(BackgroundColorName))
        {
            style1 = string.Empty;
        }
        else
        {
            style1 = $"background-color: {BackgroundColorName};";
        }
        // style2 copies the background style before the override below. As a result,
        // ExplicitStyleHeader1 replaces the first line's whole style, background included, while
        // the second line keeps the background; for example, "navy" with "font-size: 20px" gives
        // style1 "font-size: 20px" and style2 "background-color: navy;".
        style2 = style1;
        if (!string.IsNullOrEmpty(ExplicitStyleHeader1))
        {
            style1 = ExplicitStyleHeader1;
        }
    }
}
