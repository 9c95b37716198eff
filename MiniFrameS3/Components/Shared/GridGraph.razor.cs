/*
 * Renders one horizontal bar: an inner canvas div whose width is ValuePercent percent of its
 * container, optionally filled with BackgroundColorName. The style string is built once in
 * OnInitializedAsync. Example: 45 and "red" give "width: 45%; background-color: red;".
 */
#nullable disable

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Shared
{
    public class GridGraph : ComponentBase
    {
        /// <summary>
        /// Built only at initialization, so a parent passing new parameters to the same instance
        /// does not change the bar.
        /// </summary>
        private string style;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "grid-graph-container");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "grid-graph-canvas");
            __builder.AddAttribute(4, "style", style);
            // The non-breaking space gives the canvas div content, so it has height even when
            // empty.
            __builder.AddMarkupContent(5, "\r\n        &nbsp;\r\n    ");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        [Microsoft.AspNetCore.Components.Parameter]
        public int ValuePercent { get; set; }

        [Microsoft.AspNetCore.Components.Parameter]
        public string BackgroundColorName { get; set; }

		protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // ValuePercent is inserted as is, with no clamping, so 150 yields width: 150%.
            style = $"width: {ValuePercent}%;";

            // Without a colour name only the width is set, leaving the colour to the
            // grid-graph-canvas class.
            if (!string.IsNullOrEmpty(BackgroundColorName))
            {
                style += $" background-color: {BackgroundColorName};";
            }
        }
    }
}
