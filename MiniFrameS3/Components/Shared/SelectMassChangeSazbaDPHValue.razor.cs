/*
 * Renders a modal list of VAT-rate choices and reports the picked one to the parent through
 * ResultAction. OnInitializedAsync builds valueList from the semicolon-separated rates in
 * BaseApplication.LoginInfo.SazbyDPH. Each entry joins display markup and a result code with '|'.
 * BuildRenderTree draws nothing until that list is ready, then shows one clickable row per entry.
 * A row click passes the code after the '|' to ResultAction, and the back button passes null;
 * shared BaseApplication state also drives a progress overlay and an error dialog inside the
 * modal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Shared
{
    public class SelectMassChangeSazbaDPHValue : BaseAppPage
    {
        /// <summary>
        /// Receives the chosen code, such as "21;0", or null when the user goes back; the parent
        /// decides what to do with it.
        /// </summary>
        [Parameter]
        public EventCallback<string> ResultAction { get; set; }
        /// <summary>
        /// Concatenated as is into the outer div's z-index style, letting the parent stack this
        /// modal above other modals.
        /// </summary>
        [Parameter]
        public string ZindexValue { get; set; }

        private string errorPanelText = string.Empty;
        /// <summary>
        /// Each entry is "label markup|code"; the label is rendered as HTML and the code is what
        /// ResultAction receives.
        /// </summary>
        List<string> valueList = new List<string>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until OnInitializedAsync has filled valueList and set pageIsReady back to
            // true.
            if (!pageIsReady)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal");
            builder.AddAttribute(2, "style", "z-index: " + ZindexValue + ";");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "modal-content");
            builder.AddMarkupContent(5, "<div class=\"modal-content-caption\">Hromadná změna sazby DPH</div>\r\n            ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal-content-mainpanel");
            builder.AddAttribute(8, "style", "height: 460px;");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-text");

            if (!string.IsNullOrEmpty(errorPanelText))
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "grid-container");
                builder.AddAttribute(13, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "card-info-panel");
                builder.AddAttribute(16, "style", "background-color: darkred;");
                builder.AddContent(17, errorPanelText);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The waiting overlay and the error dialog read shared BaseApplication state, so they
            // appear whenever other code has set DownloadDataIsProgress or ErrorMessageText and
            // this component renders again.
            if (BaseApplication.DownloadDataIsProgress)
            {
                builder.OpenComponent<ProgressWait>(18);
                builder.AddComponentParameter(19, "LoadingWaitText", "");
                builder.AddComponentParameter(20, "AllowCancel", false);
                builder.CloseComponent();
            }

            if (!string.IsNullOrEmpty(BaseApplication.ErrorMessageText))
            {
                builder.OpenComponent<ModalMsg>(21);
                builder.AddComponentParameter(22, "ModalMsgCaption", "Chyba");
                builder.AddComponentParameter(23, "IsErrorMessage", true);
                builder.AddComponentParameter(24, "ModalMsgClose", EventCallback.Factory.Create<int>(this, ErrorMessageClose));
                builder.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(26, "p");
                    content.AddContent(27, BaseApplication.ErrorMessageText);
                    content.CloseElement();
                }));
                builder.CloseComponent();
            }

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "grid-container");
            builder.AddAttribute(30, "style", "display: grid; grid-template-columns: auto; grid-template-rows: auto;");
            builder.AddMarkupContent(31, "<div style=\"height: 8px;\"></div>");

            // rowIndex is incremented before use and wraps from 3 back to 1, so rows alternate
            // starting with the second style: row 1 gets 2 (list-grid-record2), row 2 gets 1
            // (list-grid-record), row 3 gets 2 again.
            int rowIndex = 1;
            foreach (var value in valueList)
            {
                rowIndex++;
                if (rowIndex > 2)
                    rowIndex = 1;
                string rowClass = rowIndex == 2 ? "list-grid-record2" : "list-grid-record";
                // parts is declared inside the loop, so each click handler captures its own row's
                // code rather than the last row's.
                var parts = value.Split('|');

                // The same sequence numbers are reused on every iteration, as Blazor expects for
                // loop content, so rows are matched by position when diffing.
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", rowClass);
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ValueClick(parts[1])));
                // MarkupString makes the span tags in the label render as HTML, which colours the
                // rate.
                builder.AddContent(35, (MarkupString)parts[0]);
                builder.CloseElement();
                builder.AddMarkupContent(36, "<div style=\"height: 8px;\"></div>");
            }

            // Closes the list grid, then the modal-text and mainpanel divs opened before it.
            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n\r\n                    <p style=\"height: 48px\"></p>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n            ");

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "modal-content-buttons");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "grid-container");
            builder.AddAttribute(43, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
            builder.OpenElement(44, "div");
            builder.OpenElement(45, "button");
            builder.AddAttribute(46, "class", "modal-btn-close");
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseClick));
            builder.AddMarkupContent(48, "Zpět");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes modal-content and then the outer modal div.
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            pageIsReady = false;
            await base.OnInitializedAsync();
            // A 0% entry comes first whatever rates are configured. Codes are "rate;mode": mode 0
            // goes with the "bez DPH" label and mode 3 with the "jen základ (PDP)" label.
            valueList.Add($"Nastavit <span style=\"color: gold;\" >0%</span> bez DPH|0;0");
            // For SazbyDPH "21;12" the list becomes 0;0, 21;0, 21;3, 12;0, 12;3. Split keeps empty
            // pieces, so a trailing or doubled ';' adds entries with an empty rate.
            foreach (var item in BaseApplication.LoginInfo.SazbyDPH.Split(';')) 
            {
                valueList.Add($"Nastavit <span style=\"color: gold;\" >{item}%</span> bez DPH|{item};0");
                valueList.Add($"Nastavit <span style=\"color: gold;\" >{item}%</span> jen základ (<span style=\"color: gold;\" >PDP</span>)|{item};3");
            }
            pageIsReady = true;
            // An explicit render is requested so the list appears once pageIsReady is true.
            StateHasChanged();
        }
        /// <summary>
        /// Clearing the shared text removes the ModalMsg on the next render, which the
        /// EventCallback invocation triggers for this component.
        /// </summary>
        void ErrorMessageClose()
        {
            BaseApplication.ErrorMessageText = string.Empty;
        }
        async Task ValueClick(string ResultValue)
        {
            await ResultAction.InvokeAsync(ResultValue);
        }
        /// <summary>
        /// Null tells the parent that no rate was chosen.
        /// </summary>
        async Task CloseClick()
        {
            await ResultAction.InvokeAsync(null);
        }
    }
}
