namespace MiniFrameS3.Components.Shared
{
  ///<summary>API actions sent to the server</summary>
  public enum ActionAPIType : int
  {
    /// <summary>
    /// Every member needs a case in AsEncodeAction; otherwise its action token is empty.
    /// </summary>
    Login = 0,
    GetSeznamUzivatelu = 1,
    AddNewUzivatel = 2,
    DeleteUzivatel = 3,
    GetUzivatel = 4,
    SetUzivatel = 5,
    SetFiremniUdaje = 6,
    SelectAgenda = 7,
    SendMaxS3QueryCount = 8,
    CreateOverviewReport = 9,
    GetOverviewReport = 10,
  } //ActionAPIType
} //namespace
