/*
 * Lets the user tick which agendas are visible and reports the choice through SelectAgendaAction
 * as a string of "<Guid>" tokens, where an empty string means all agendas. OnInitializedAsync sets
 * one flag per SeznamAgend entry from VisibleAgendasIDs, SelectAgendaClick rebuilds the string
 * from those flags, and CloseClick sends "*". checkboxBools is sized once, so it stays
 * index-aligned only while SeznamAgend keeps its count.
 */
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Shared
{
    public partial class SelectAgenda : ComponentBase
    {
        #region "CODE"

        private bool[] checkboxBools;

        [Parameter]
        public EventCallback<string> SelectAgendaAction { get; set; }

        [Parameter]
        public List<Agenda> SeznamAgend { get; set; }

        [Parameter]
        public string VisibleAgendasIDs { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            checkboxBools = new bool[SeznamAgend.Count];

            bool AllowAll = string.IsNullOrEmpty(VisibleAgendasIDs);

            for (int i = 0; i < SeznamAgend.Count; i++)
            {
                // The angle brackets make the match a whole token: with "<a><b>", agenda b is
                // ticked and agenda c is not.
                checkboxBools[i] = AllowAll || VisibleAgendasIDs.Contains($"<{SeznamAgend[i].Guid}>");
            }
        }

        private async Task CloseClick()
        {
            await SelectAgendaAction.InvokeAsync("*");
        }

        private async Task SelectAgendaClick()
        {
            string newVisibleAgendasIDs = string.Empty;

            bool AllowAll = true;
            for (int i = 0; i < SeznamAgend.Count; i++)
            {
                if (checkboxBools[i])
                {
                    newVisibleAgendasIDs += $"<{SeznamAgend[i].Guid}>";
                }
                else
                {
                    AllowAll = false;
                }
            }

            // When every box is ticked, the result becomes the empty string, the same form that
            // OnInitializedAsync reads as "allow all".
            if (AllowAll)
            {
                newVisibleAgendasIDs = string.Empty;
            }

            await SelectAgendaAction.InvokeAsync(newVisibleAgendasIDs);
        }

        #endregion
    }
}
