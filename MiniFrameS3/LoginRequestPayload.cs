///<summary>Login data sent with every API request</summary>
internal sealed class LoginRequestPayload
{
  /// <summary>
  /// Property names become the JSON keys, so renaming changes the serialized payload.
  /// </summary>
  public string LoginName { get; set; }

  public string LoginPwd { get; set; }

  public string DeviceID { get; set; }

  public string Data { get; set; }
} //LoginRequestPayload
