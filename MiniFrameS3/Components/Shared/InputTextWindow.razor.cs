/*
 * Modal text prompt that returns what the user typed through InputTextAction. The input mirrors
 * each keystroke into keyword. OK, Enter or NumpadEnter sends keyword, while Storno or Escape
 * sends null, so the parent can tell cancel (null) from an empty entry (""). After every render
 * the captured input reference is focused, so the field keeps keyboard focus.
 */
#nullable disable

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Shared
{
    public class InputTextWindow : ComponentBase
    {
        /// <summary>
        /// Filled by AddElementReferenceCapture during rendering, so it is set by the time
        /// OnAfterRender runs.
        /// </summary>
        private ElementReference inputTextKeywordInput;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "modal");
            // The z-index comes from the parent so this dialog can stack above another modal; a
            // null ZindexValue gives "z-index: ;".
            __builder.AddAttribute(2, "style", "z-index: " + ZindexValue + ";");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "modal-content");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "modal-content-caption");
            __builder.AddContent(7, Caption);
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\r\n        ");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "modal-content-mainpanel");
            __builder.AddAttribute(11, "style", "height: 70px;");
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "modal-text");
            // The two branches differ only in inputmode="numeric", which asks for a numeric
            // keyboard. The value is still a string, and each branch has its own sequence numbers.
            if (UseDecimalValue)
            {
                __builder.OpenElement(14, "div");
                __builder.OpenElement(15, "input");
                __builder.AddAttribute(16, "inputmode", "numeric");
                __builder.AddAttribute(17, "autocomplete", "off");
                __builder.AddAttribute(18, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, InputTextKeyDown));
                __builder.AddAttribute(19, "type", "text");
                __builder.AddAttribute(20, "class", "modal-input-text");
                __builder.AddAttribute(21, "name", "searchkeyword");
                // oninput updates keyword on every keystroke, so it is already current when the
                // Enter keydown handler runs, before any change event fires.
                __builder.AddAttribute(22, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) => { keyword = (string)e.Value; }));
                __builder.AddAttribute(23, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                        keyword));
                __builder.AddAttribute(24, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => keyword = __value, keyword));
                __builder.SetUpdatesAttributeName("value");
                // Keeps the reference to this input for OnAfterRender to focus.
                __builder.AddElementReferenceCapture(25, __value => inputTextKeywordInput = __value);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(26, "div");
                __builder.OpenElement(27, "input");
                __builder.AddAttribute(28, "autocomplete", "off");
                __builder.AddAttribute(29, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, InputTextKeyDown));
                __builder.AddAttribute(30, "type", "text");
                __builder.AddAttribute(31, "class", "modal-input-text");
                __builder.AddAttribute(32, "name", "searchkeyword");
                __builder.AddAttribute(33, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) => { keyword = (string)e.Value; }));
                __builder.AddAttribute(34, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                        keyword));
                __builder.AddAttribute(35, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => keyword = __value, keyword));
                __builder.SetUpdatesAttributeName("value");
                __builder.AddElementReferenceCapture(36, __value => inputTextKeywordInput = __value);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(37, "\r\n        ");
            __builder.OpenElement(38, "div");
            __builder.AddAttribute(39, "class", "modal-content-buttons");
            __builder.OpenElement(40, "div");
            __builder.AddAttribute(41, "class", "grid-container");
            __builder.AddAttribute(42, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto 8px auto; grid-template-rows: auto;");
            __builder.OpenElement(43, "div");
            __builder.OpenElement(44, "button");
            __builder.AddAttribute(45, "class", "modal-btn-ok");
            __builder.AddAttribute(46, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OKClick));
            __builder.AddContent(47, "OK");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(48, "\r\n\r\n                <div></div>\r\n\r\n                ");
            __builder.OpenElement(49, "div");
            __builder.OpenElement(50, "button");
            __builder.AddAttribute(51, "class", "modal-btn-close");
            __builder.AddAttribute(52, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseClick));
            __builder.AddContent(53, "Storno");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        [Microsoft.AspNetCore.Components.Parameter]
        public string Caption { get; set; }

        [Microsoft.AspNetCore.Components.Parameter]
        public bool UseDecimalValue { get; set; }

        /// <summary>
        /// Invoked with the typed text on OK, which may be empty, or with null on cancel.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public EventCallback<string> InputTextAction { get; set; }

        [Microsoft.AspNetCore.Components.Parameter]
        public string ZindexValue { get; set; }

        /// <summary>
        /// Starts empty, so OK with nothing typed sends "" rather than null.
        /// </summary>
        private string keyword = string.Empty;

        private async Task CloseClick()
        {
            // Null is the cancel signal for the parent.
            await InputTextAction.InvokeAsync(null);
        }

        private async Task OKClick()
        {
            await InputTextAction.InvokeAsync(keyword);
        }

        private void InputTextKeyDown(KeyboardEventArgs e)
        {
            // Matches physical key codes, so the main Enter and the numpad Enter both confirm and
            // Escape cancels; all other keys are ignored.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                OKClick();
            }
            else if (e.Code == "Escape")
            {
                CloseClick();
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);

            // Runs after every render, not just the first, so focus returns to the input after
            // each re-render.
            inputTextKeywordInput.FocusAsync();
        }
    }
}
