/*
 * Renders a modal message box by building its render tree by hand: a caption, a main panel with
 * the message text and any child content, and a row of buttons. OnInitializedAsync works out the
 * text colour and the panel height once from the parameters. It stores them in two fields that
 * BuildRenderTree then reads. The buttons only forward clicks to the parent through ModalMsgOK and
 * ModalMsgClose, since the component keeps no visibility state of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace MiniFrameS3.Components.Shared;

public class ModalMsg:ComponentBase
{
    /// <summary>
    /// Holds a red text colour when IsErrorMessage is set; otherwise it stays empty and the style
    /// attribute has no effect.
    /// </summary>
    string styleString = string.Empty;
    string mainPanelStyleString = string.Empty;

    [Parameter] public string ModalMsgCaption { get; set; }
    [Parameter] public bool IsErrorMessage { get; set; }
    [Parameter] public bool ShowOKButton { get; set; }
    [Parameter] public int Height { get; set; }
    [Parameter] public string ModalMsgText { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter] public EventCallback<int> ModalMsgClose { get; set; }
    [Parameter] public EventCallback<int> ModalMsgOK { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal");
        builder.AddAttribute(2, "style", "z-index: 2000");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "modal-content");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "modal-content-caption");
        builder.AddContent(7, ModalMsgCaption);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n        ");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "modal-content-mainpanel");
        builder.AddAttribute(11, "style", mainPanelStyleString);
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "modal-text");
        builder.AddAttribute(14, "style", styleString);
        // Wrapping the text in MarkupString makes it render as HTML markup rather than escaped
        // text, so any tags in ModalMsgText take effect.
        builder.AddContent(15, new MarkupString(ModalMsgText));
        builder.AddMarkupContent(16, "\r\n                ");
        builder.AddContent(17, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n        ");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "modal-content-buttons");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "grid-container");
        builder.AddAttribute(23, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");
        // The sequence numbers inside this branch stay fixed whether or not it runs, so the
        // renderer can match elements across renders. With OK shown, the three grid columns hold
        // OK, an empty 8px spacer div and Close. Without it, Close sits alone in the first column.
        if (ShowOKButton)
        {
            builder.OpenElement(24, "div");
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "class", "modal-btn-ok");
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OKClick));
            builder.AddContent(28, "OK");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "<div></div>");
        }
        builder.OpenElement(30, "div");
        builder.OpenElement(31, "button");
        builder.AddAttribute(32, "class", "modal-btn-close");
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseClick));
        builder.AddMarkupContent(34, "Zavřít");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        if (IsErrorMessage)
        {
            styleString = "color: #ff6666;";
        }

        // The panel height defaults to 400px, and any non-zero Height replaces it; for example,
        // Height 250 gives "height: 250px;". Both styles are set only here, so later parameter
        // changes do not reach them.
        mainPanelStyleString = "height: 400px;";
        if (Height != 0)
            mainPanelStyleString = $"height: {Height}px;";
    }

    async Task CloseClick()
    {
        // Calling InvokeAsync without an argument passes default(int), so the parent always
        // receives 0.
        await ModalMsgClose.InvokeAsync();
    }

    async Task OKClick()
    {
        await ModalMsgOK.InvokeAsync();
    }
}
