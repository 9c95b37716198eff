/*
 * Extends the partial HelpCard class, a BaseAppPage, with two services that Blazor's dependency
 * injection sets when it creates the component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MiniFrameS3.Components.Shared;
using Newtonsoft.Json;
using System.Net.Http.Json;
using System.Text.Json;

namespace MiniFrameS3.Components.Pages;

public partial class HelpCard  : BaseAppPage
{
  #region *****   dependency injection & cascade parameters    ********

  /// <summary>
  /// Injected properties are not constructor arguments, so they cannot be used from the
  /// constructor.
  /// </summary>
  [Inject]
  IJSRuntime JsRuntime { get; set; }

  [Inject]
  NavigationManager navManager { get; set; }

  #endregion
}
