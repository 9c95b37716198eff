/*
 * Draws a bar chart whose bars and captions each take their own colour, with bar heights given in
 * pixels. OnParametersSet splits ValuesForGraph ("caption|value" items separated by ';') and
 * ColorsForGraph (colours separated by ';'). It then reads the pixel number out of ComponentHeight
 * and allows rendering. BuildRenderTree pairs each item with a colour by position. It draws a
 * value label above each bar, formatted with NumberFormat and followed by AppendixForValue, and a
 * second row of coloured captions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using static MiniFrameS3.Components.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MiniFrameS3.Components.Shared
{
    public class VerticalGraph2 : ComponentBase
    {
        [Parameter]
        public string ValuesForGraph { get; set; }

        [Parameter]
        public string ColorsForGraph { get; set; }

        [Parameter]
        public decimal MaxValue { get; set; }

        [Parameter]
        public string ComponentHeight { get; set; }

        [Parameter]
        public string AppendixForValue { get; set; }

        [Parameter]
        public string NumberFormat { get; set; }

        public List<string> ValuesList;
        public List<string> ColorsList;

        /// <summary>
        /// Holds ComponentHeight without its "px" suffix, as an integer used to turn percentages
        /// into pixel heights.
        /// </summary>
        private int componentHeightNumber;

        /// <summary>
        /// Form Is Prepare.
        /// </summary>
        /// <value>
        /// Form Is Prepare.
        /// </value>
        /// <remarks>
        /// Form Is Prepare.
        /// </remarks>
        public bool formIsPrepare = true;

        /// <summary>
        /// Build Render Tree.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (formIsPrepare)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "objgrid1-row");
            builder.OpenElement(2, "table");
            builder.AddAttribute(3, "class", "grid-table1");
            builder.AddAttribute(4, "style", "width: 100%; table-layout: fixed;");
            builder.OpenElement(5, "tbody");

            builder.OpenElement(6, "tr");
            // The index pairs each value with the colour at the same position in ColorsList.
            int index = 0;
            foreach (string item in ValuesList)
            {
                decimal value = Convert.ToDecimal(item.Split('|')[1], CultureInfo.InvariantCulture);
                // The label is formatted before the clamp below, so a negative value still shows
                // its sign while its bar has the height for zero; an empty or null NumberFormat
                // gives the default decimal format.
                string valueText = value.ToString(NumberFormat);
                string color = ColorsList[index];
                if (value < 0)
                {
                    value = 0;
                }

                // Pixel height is the component height times the percentage divided by 100:
                // "200px" with a percentage of 40 gives 200 * 40 / 100 = 80px.
                string barStyle = string.Format("background-color: {0}; height: {1}px;color: white;", color, componentHeightNumber * Utils.GetPercentageValueForGridGraph(value, MaxValue) / 100);

                builder.OpenElement(7, "td");
                // The raw ComponentHeight string, with its unit, sets the cell height that the
                // pixel bars are measured against.
                builder.AddAttribute(8, "style", "height: " + ComponentHeight + ";vertical-align: bottom;text-align: center;");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "vertical-graph2-caption");
                builder.AddAttribute(11, "style", "color:" + color + "; display:inline-block;margin-bottom: 5px;");
                builder.AddContent(12, valueText);
                builder.AddContent(13, " ");
                builder.AddContent(14, AppendixForValue);
                builder.CloseElement();
                builder.AddMarkupContent(15, "\r\n                                ");
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "style", barStyle);
                builder.AddMarkupContent(18, "<div style=\"padding-top: 5px;\"></div>");
                builder.CloseElement();
                builder.CloseElement();
                index++;
            }
            builder.CloseElement();

            builder.AddMarkupContent(19, "\r\n\r\n                    ");

            builder.OpenElement(20, "tr");
            // The index is reset so each caption gets the same colour as its bar.
            index = 0;
            foreach (string item in ValuesList)
            {
                // The caption is the text before the first '|'.
                string caption = item.Split('|')[0];
                string color = ColorsList[index];
                builder.OpenElement(21, "td");
                builder.AddAttribute(22, "class", "vertical-graph2-caption");
                builder.AddAttribute(23, "style", "text-align: center;color:" + color + ";");
                builder.AddContent(24, caption);
                builder.CloseElement();
                index++;
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// On Parameters Set.
        /// </summary>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            ValuesList = new List<string>();
            foreach (string value in this.ValuesForGraph.Split(';'))
            {
                if (value.Contains("|"))
                {
                    // Only entries that contain '|' are kept, so an empty entry from a trailing
                    // ';' is dropped here.
                    this.ValuesList.Add(value);
                }
            }

            ColorsList = new List<string>();
            // Colours are not filtered, so the nth colour belongs to the nth kept value, and
            // ColorsForGraph needs at least as many entries as ValuesList has items.
            foreach (string value in this.ColorsForGraph.Split(';'))
            {
                this.ColorsList.Add(value);
            }

            // ComponentHeight must be a whole number followed by "px" for this conversion, for
            // example "200px" gives 200.
            componentHeightNumber = Convert.ToInt32(this.ComponentHeight.Replace("px", string.Empty));

            // Rendering is allowed only after the lists and the pixel height above are ready.
            formIsPrepare = false;
        }
    }
}
