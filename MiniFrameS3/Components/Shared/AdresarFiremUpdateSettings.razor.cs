/*
 * Handles a dialog's close and OK actions: OK optionally resets update tracking through a worker's
 * save, then signals the parent via ResultAction.
 */
using Microsoft.AspNetCore.Components;

namespace MiniFrameS3.Components.Shared
{
    public partial class AdresarFiremUpdateSettings
    {
        /// <summary>
        /// Invoked with false on close and true after OK; a failed save skips it.
        /// </summary>
        [Parameter] public EventCallback<bool> ResultAction { get; set; }

        private string errorPanelText = string.Empty;

        public bool UseUpdateReset { get; set; } = false;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        private async Task CloseClick()
        {
            await ResultAction.InvokeAsync(false);
        }

        private async Task OKClick()
        {
            if (UseUpdateReset)
            {
                AdresarFiremUpdateSettingsWorker worker = new();

                worker.LastDateTimeUpdate = DateTime.MinValue;
                worker.FirstUpdate = true;

                if (!await worker.Save())
                {
                    errorPanelText = worker.ErrorMessage;

                    // Re-render so the save error shows; returning here leaves ResultAction
                    // uninvoked.
                    StateHasChanged();
                    return;
                }
            }    

            await ResultAction.InvokeAsync(true);
        }
    }
}
