namespace MiniFrameS3.Components.Shared
{
  ///<summary>Reply of the server to every API request; Data is the action's JSON string</summary>
  public class APIResponseMessage
  {
    public int ErrorStatus { get; set; }

    public string ErrorMessage { get; set; }

    public string Data { get; set; }
  } //APIResponseMessage
} //namespace
