/*
 * Shows the price levels passed in CenoveHladiny and returns the chosen Zkratka through
 * ResultAction, or null when the dialog is closed. Initialization loads nothing itself; it only
 * toggles the shared download-progress flag and pageIsReady, re-rendering after each change.
 */
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Shared
{
    public partial class SelectCenovaHladina : BaseAppPage
    {
        #region "CODE"

        private string errorPanelText = string.Empty;

        [Parameter]
        public List<CenovaHladinaList> CenoveHladiny { get; set; }

        [Parameter]
        public EventCallback<string> ResultAction { get; set; }

        [Parameter]
        public string ZindexValue { get; set; }

        protected override async Task OnInitializedAsync()
        {
            pageIsReady = false;

            await base.OnInitializedAsync();

            BaseApplication.DownloadDataIsProgress = true;
            StateHasChanged();

            BaseApplication.DownloadDataIsProgress = false;
            StateHasChanged();

            pageIsReady = true;
            StateHasChanged();
        }

        private void ErrorMessageClose()
        {
            // This clears the shared BaseApplication error text, not the local errorPanelText.
            BaseApplication.ErrorMessageText = string.Empty;
        }

        private async Task HladinaClick(string Zkratka)
        {
            await ResultAction.InvokeAsync(Zkratka);
        }

        private async Task CloseClick()
        {
            await ResultAction.InvokeAsync(null);
        }

        #endregion
    }
}
