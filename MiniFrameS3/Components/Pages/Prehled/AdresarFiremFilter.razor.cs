/*
 * Code-behind for a filter dialog with one option, UseFirmyICO. On initialization it reads the
 * stored value through AdresarFiremFilterWorker. OK reloads a worker, copies the option into it
 * and saves it. ResultAction reports true only after a successful save, and false when the dialog
 * is closed. If load or save fails, the worker's ErrorMessage goes to errorPanelText and the
 * dialog stays open.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MiniFrameS3.Components.Shared;


namespace MiniFrameS3.Components.Pages.Prehled
{
    public partial class AdresarFiremFilter
    {
        /// <summary>
        /// Stays false until the stored option has been read, and is set true just before
        /// StateHasChanged re-renders the page.
        /// </summary>
        private bool pageIsInitialized;

        private string errorPanelText = string.Empty;


        [Parameter]
        public EventCallback<bool> ResultAction { get; set; }


        //--- pole filtru
        public bool UseFirmyICO { get; set; }

        //--- metody
        protected override async Task OnInitializedAsync()
        {
            this.pageIsInitialized = false;
            await base.OnInitializedAsync();

            AdresarFiremFilterWorker worker = new AdresarFiremFilterWorker();
            await worker.Load();

            this.UseFirmyICO = worker.UseFirmyICO;

            this.pageIsInitialized = true;

            StateHasChanged();
        }

        private async Task CloseClick()
        {
            await ResultAction.InvokeAsync(false);
        }

        private async Task OKClick()
        {
            AdresarFiremFilterWorker worker = new AdresarFiremFilterWorker();
            if (!await worker.Load())
            {
                this.errorPanelText = worker.ErrorMessage;
                StateHasChanged();
                return;
            }

            worker.UseFirmyICO = this.UseFirmyICO;

            if (!await worker.Save())
            {
                this.errorPanelText = worker.ErrorMessage;
                StateHasChanged();
                return;
            }

            await ResultAction.InvokeAsync(true);
        }
    }
}
