/*
 * Encodes a login password into a token string with TextCipher and decodes it back, and builds
 * short random IDs for saved logins. EncryptLoginPwd and DecryptLoginPwd both call private methods
 * that use the same key field, read from SharedImplementations when the instance is created. The
 * decode side returns an empty string instead of throwing.
 */
using MiniFrameS3.Windows.WinUI3.MainFrame.Common;
using System;

namespace MiniFrameS3.Components.Shared
{
  public class SavedLoginHelper
  {
    //value parameters
    private string sEncodeLogParamY = SharedImplementations.HelperCompileTimeString7();
    private string sEncodeLogParamX = SharedImplementations.HelperCompileTimeString8();
    private string sEncodeLogParamZ = SharedImplementations.HelperCompileTimeString9();
    private string sEncodeLogParamT = SharedImplementations.HelperCompileTimeStringA();
    private string sEncodeLogParamV = SharedImplementations.HelperCompileTimeStringB();

    //---------------------------------------------------------------
    #region "PUBLIC METODY"
    public SavedLoginHelper()
    {
    }

    //---------------------------------------------------------------
    public string EncryptLoginPwd(string LoginPwd)
    {
      return CreateLoginToken(LoginPwd);
    } //EncryptLoginPwd

    public string DecryptLoginPwd(string RawData)
    {
      return ObtainLoginToken(RawData);
    } //DecryptLoginPwd

    //---------------------------------------------------------------
    public string GetID(string Data)
    {
      return CreateSavedLoginID(Data);
    } //GetID

    #endregion

    //---------------------------------------------------------------
    #region "PRIVATE WRITE-READ TOKEN"

    /// <summary>
    /// CREATE TOKEN ENCRYPTION
    /// </summary>
    private string CreateLoginToken(string pwd)
    {
      // There is no try/catch here, so any exception from TextCipher.SecurityEncode reaches the
      // caller, unlike in ObtainLoginToken.
      return TextCipher.SecurityEncode(pwd, sEncodeLogParamY);
    } //CreateLoginToken



    /// <summary>
    /// DECRYPTION LOGIN TOKEN
    /// </summary>
    private string ObtainLoginToken(string pwd)
    {
      var sEncodeResult = string.Empty;

      // Any exception from decoding is swallowed, so a failed decode returns the empty string set
      // above.
      try
      {
        sEncodeResult = TextCipher.SecurityDecode(pwd, sEncodeLogParamY);
      }
      catch { }

      return sEncodeResult;
    } //ObtainLoginToken
    #endregion

    //---------------------------------------------------------------
    #region "PRIVATE GUID ID CREATE..."

    /// <summary>
    /// GET UNIQUE SAVED LOGIN ID
    /// </summary>
    private string CreateSavedLoginID(string Data)
    {
      // The result is the first four characters of a new GUID's default string form, so a GUID
      // starting 3f2a gives 3f2a; separate calls may repeat a value.
      return (Guid.NewGuid().ToString() + 
              "ASJUC4HSXT" + 
             Data + 
             sEncodeLogParamX +
             sEncodeLogParamZ +
             sEncodeLogParamT +
             sEncodeLogParamV)
                   .Substring(0, 4);
    } //CreateSavedLoginID 
    #endregion
  } //» SavedLoginHelper
} //namespace
