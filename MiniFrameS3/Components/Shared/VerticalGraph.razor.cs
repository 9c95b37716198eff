/*
 * Draws a bar chart as a two-row HTML table from ValuesForGraph, a ';'-separated list of
 * "caption|value" items. OnParametersSet splits and filters that string into ValuesList and then
 * allows rendering. BuildRenderTree draws one bottom-aligned bar cell per item in the first row
 * and one caption per item in the second row. Bars are coloured by the sign of their value, and
 * their percentage height comes from Utils.GetPercentageValueForGridGraph applied to the absolute
 * value and MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using static MiniFrameS3.Components.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MiniFrameS3.Components.Shared
{
    public class VerticalGraph : ComponentBase
    {
        [Parameter]
        public string ValuesForGraph { get; set; }

        [Parameter]
        public decimal MaxValue { get; set; }

        [Parameter]
        public bool ShowValue { get; set; }

        [Parameter]
        public string ColorForPositiveValue { get; set; }

        [Parameter]
        public string ColorForNegativeValue { get; set; }

        [Parameter]
        public string ComponentHeight { get; set; }

        /// <summary>
        /// Filled in OnParametersSet, so new ValuesForGraph from the parent are parsed again.
        /// </summary>
        public List<string> ValuesList;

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
            // True until OnParametersSet has filled ValuesList.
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
            foreach (string item in ValuesList)
            {
                // Every item needs a '|' followed by a number with '.' as decimal separator. Items
                // without '|', including an empty one from a trailing ';', are left out when parsed.
                decimal value = Convert.ToDecimal(item.Split('|')[1], CultureInfo.InvariantCulture);
                // The "N2" format uses the current culture, so the label can use a different
                // decimal separator from the parsed input.
                string valueText = ShowValue ? value.ToString("N2") : string.Empty;
                // Zero is not greater than zero, so a zero value takes ColorForNegativeValue.
                string color = value > 0 ? ColorForPositiveValue : ColorForNegativeValue;
                // Negative values are drawn by their magnitude: -30 gives the same bar height as
                // 30, and only the colour differs.
                if (value < 0)
                {
                    value = -value;
                }

                // The percentage is used as a CSS height in %, relative to the cell whose height
                // is ComponentHeight.
                string barStyle = string.Format("background-color: {0}; height: {1}%;color: white;", color, Utils.GetPercentageValueForGridGraph(value, MaxValue));

                builder.OpenElement(7, "td");
                // ComponentHeight is inserted as is, so it must carry its own CSS unit, for
                // example "120px".
                builder.AddAttribute(8, "style", "height: " + ComponentHeight + ";vertical-align: bottom;text-align: center;");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "style", barStyle);
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "style", "padding-top: 5px;");
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "style");
                builder.AddContent(15, valueText);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(16, "\r\n\r\n                    ");

            builder.OpenElement(17, "tr");
            // The second pass goes over the same list in the same order, so each caption sits
            // under its bar.
            foreach (string item in ValuesList)
            {
                // The caption is the text before the first '|'.
                string caption = item.Split('|')[0];
                builder.OpenElement(18, "td");
                builder.AddAttribute(19, "style", "text-align: center;");
                builder.AddContent(20, caption);
                builder.CloseElement();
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

            // The list is rebuilt each time parameters are set, so older items do not stay.
            ValuesList = new List<string>();
            foreach (string value in this.ValuesForGraph.Split(';'))
            {
                // For example, "Jan|12.5;Feb|-3;x" keeps "Jan|12.5" and "Feb|-3" and drops "x".
                if (value.Contains("|"))
                {
                    ValuesList.Add(value);
                }
            }

            // From here on, BuildRenderTree draws the table.
            formIsPrepare = false;
        }
    }
}
