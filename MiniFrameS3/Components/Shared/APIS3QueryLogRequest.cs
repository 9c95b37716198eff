namespace MiniFrameS3.Components.Shared
{
  ///<summary>Number of S3 API queries made under the query quota MaxS3QueryGUID</summary>
  public class APIS3QueryLogRequest
  {
    public string MaxS3QueryGUID { get; set; }

    public int Count { get; set; }
  } //APIS3QueryLogRequest
} //namespace
