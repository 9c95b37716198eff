using MiniFrameS3.Windows.WinUI3.MainFrame.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MiniFrameS3.Components.Shared
{
  ///<summary>Vstupy API, KEY-VALUE parametry</summary>
  public class APICoreHelper
  {
    /// <summary>
    /// Stored once here; CreateApiParamKVPairs copies these credentials into every payload it
    /// builds.
    /// </summary>
    private string sLoginName;
    private string sLoginPwd;
    private int iCompatibleId;
    private string sDeviceId;

    /// <summary>
    /// This is the key for the whole serialized payload in CreateApiParamKVPairs.
    /// </summary>
    private string myKeyConst = SharedImplementations.HelperCompileTimeString();

    private string myLoginData = SharedImplementations.HelperCompileTimeString2();
    /// <summary>
    /// This is appended to AccessID to form the client secret key. The encode and decode paths both
    /// depend on it.
    /// </summary>
    private string mySValue = SharedImplementations.HelperCompileTimeString3();
    /// <summary>
    /// mySDataX, mySDataY and mySDataZ become the three POST keys. They must differ, because
    /// Dictionary.Add throws on a duplicate key.
    /// </summary>
    private string mySDataX = SharedImplementations.HelperCompileTimeString4();
    private string mySDataY = SharedImplementations.HelperCompileTimeString5();
    private string mySDataZ = SharedImplementations.HelperCompileTimeString6();

    ///<summary>Register of user during Login/register to server</summary>
    public APICoreHelper(string LoginName, string LoginPwd, int CompatibleID, string DeviceID) 
    {
      sLoginName = LoginName;
      sLoginPwd = LoginPwd;
      iCompatibleId = CompatibleID;
      sDeviceId = DeviceID;
    } //APICoreHelper

    /// <summary>
    /// Create KEY=VALUE API structure pairs
    /// </summary>
    public Dictionary<string, string> CreateAPIPostParameters(ActionAPIType Action, string JSONData)
    {      
      return CreateApiParamKVPairs(Action, JSONData);
    } //CreateAPIPostParameters

    /// <summary>
    /// overview detail guid
    /// </summary>
    public string GetID(string Data)
    {
      // This returns four characters taken from a new GUID; see CreateMethodID.
      return CreateMethodID(Data);
    } //GetID



   
    #region "METODY pro KOMUNIKACI PRO SERVEREM"

    #region "SHARED HELPER METODY - ENCODE-DECODE SECURITY BLOCKS"

    #region "STRING ENCODE - DECODE"

    /// <summary>
    /// ENCODE CLIENT LOGIN VALUE STRING
    /// </summary>
    public string EncodeClientSecretValue(string ClientSecret, string AccessID)
    {
      return EncodeClientSecretValue2(ClientSecret, AccessID); 
    } //EncodeClientSecretValue


    /// <summary>
    /// DECODE CLIENT LOGIN VALUE STRING
    /// </summary>
    public string DecodeClientSecretValue(string ClientSecret, string AccessID)
    {
      return DecodeClientSecretValue2(ClientSecret, AccessID);
    } //DecodeClientSecretValue


    #endregion

    #endregion

    #region "ENCODE-DECODE DATA BLOCKS"

    /// <summary>
    /// ENCODE CLIENT LOGIN REPORT DATA BLOCK STRING
    /// </summary>
    public string EncodeOverviewReportData(string DataString, string AccessID)
    {
      return CryptSecuritySrtX(DataString, AccessID);
    } //EncodeOverviewReportData


    /// <summary>
    /// DECODE CLIENT LOGIN REPORT DATA BLOCK STRING
    /// </summary>
    public string DecodeOverviewReportData(string DataString, string AccessID)
    {
      return CryptSecurityDecrtX(DataString, AccessID);
    } //DecodeOverviewReportData


    /// <summary>
    /// ENCODE CLIENT LOGIN REPORT HEADER TABLE STRING
    /// </summary>
    public string EncodeOverviewReportHeader(string DataString)
    {
        // There is no AccessID here, so whatever decodes the header must use the same default key.
        return CryptSecuritySrt(DataString); //AccessID = SecurityDefaultCompileTimeString
    } //EncodeOverviewReportHeader

    #endregion

    #endregion

    #region "PRIVATE METODY"

    #region "VALUE-KEY SECURITY BLOCKS"

    //BASIC CRYPTOGRAPHY SECURITY KEY ENCODE-VALUE-DECODE VALUES
    private string CryptSecuritySrt(string RawValue)
    {
      // Null or empty input yields an empty string, not an encoded empty value.
      var sEncodeResult = string.Empty;

      //IF THERE IS VALUE -> so encode it
      if (!String.IsNullOrEmpty(RawValue))
      {
        //GET CONTENT FROM RAW VALUE AND CREATE CRYPTOGRAPHY SECURITY
        sEncodeResult = TextCipher.SecurityEncode(RawValue, SharedImplementations.SecurityDefaultCompileTimeString());
      }

      return sEncodeResult;
    } //CryptSecuritySrt

    //ENCODER KEY-VALUE PAIR FIELDS
    private string CryptSecuritySrtX(string RawValue, string KeyValue)
    {
      // Returns an empty string when either the value or the key is null or empty.
      var sEncodeResult = string.Empty;

      //IF THERE IS VALUE -> so encode it
      if (!String.IsNullOrEmpty(RawValue))
      {
        //IF THERE IS KEY -> so encode it
        if (!String.IsNullOrEmpty(KeyValue))
        {
          sEncodeResult = TextCipher.SecurityEncode(RawValue, KeyValue);
        }
      }

      return sEncodeResult;
    } //CryptSecuritySrtX

    //DECODER KEY-VALUE PAIR FIELDS
    private string CryptSecurityDecrtX(string RawValue, string KeyValue)
    {
      var sEncodeResult = string.Empty;

      //IF THERE IS VALUE -> so decode it
      if (!String.IsNullOrEmpty(RawValue))
      {
        //IF THERE IS KEY -> so decode it
        if (!String.IsNullOrEmpty(KeyValue))
        {
          // Any exception from SecurityDecode is swallowed. A failed decode therefore returns an
          // empty string, the same as empty input.
          try
          {
            sEncodeResult = TextCipher.SecurityDecode(RawValue, KeyValue);
          } catch { }
        } //if KeyValue
      } //RawValue

      return sEncodeResult;
    } //CryptSecurityDecrtX

    private string EncodeClientSecretValue2(string ClientSecret, string AccessID)
    {
      var sEncodeResult = string.Empty;

      //IF THERE IS VALUE -> so encode it
      if (!String.IsNullOrEmpty(ClientSecret))
      {
        //IF THERE IS KEY -> so encode it
        if (!String.IsNullOrEmpty(AccessID))
        {
          // The key is AccessID followed by mySValue, e.g. AccessID "abc" gives "abc" + mySValue.
          // DecodeClientSecretValue2 builds it the same way, so both must change together.
          sEncodeResult = TextCipher.SecurityEncode(ClientSecret, AccessID + mySValue);
        }
      }

      return sEncodeResult;
    } //EncodeClientSecretValue2

    private string DecodeClientSecretValue2(string ClientSecret, string AccessID)
    {
      var sEncodeResult = string.Empty;

      //IF THERE IS VALUE -> so decode it
      if (!String.IsNullOrEmpty(ClientSecret))
      {
        //IF THERE IS KEY -> so decode it
        if (!String.IsNullOrEmpty(AccessID))
        {
          // Exceptions are swallowed here too, so a failure returns an empty string.
          try
          {
            sEncodeResult = TextCipher.SecurityDecode(ClientSecret, AccessID + mySValue);
          } catch { }          
        } //if KeyValue
      } //RawValue

      return sEncodeResult;
    } //DecodeClientSecretValue2
    #endregion

    #region "REQUEST DICTIONARY KEY POST"

    #region "SLOUŽÍ K VYTVOŘENÍ KEY-VALUE  POST REQUEST HELPERU"

    /// <summary>
    /// CREATE KEY=VALUE API STRUCTURE 
    /// </summary>
    private Dictionary<string, string> CreateApiParamKVPairs(ActionAPIType Action, string JSONData)
    {
      // The whole payload, including LoginPwd, is serialized to JSON and encoded as one value
      // under mySDataZ.
      LoginRequestPayload mNewCall = new();

      Dictionary<string, string> keyValues = new();

      mNewCall.LoginName = sLoginName;
      mNewCall.LoginPwd = sLoginPwd;
      mNewCall.DeviceID = sDeviceId;
      mNewCall.Data = JSONData;

      //common perams
      keyValues.Add(mySDataX, AsEncodeAction(Action));
      keyValues.Add(mySDataY, iCompatibleId.ToString()); //Compatible ID... 
      //data content
      keyValues.Add(mySDataZ, TextCipher.SecurityEncode(JsonConvert.SerializeObject(mNewCall), myKeyConst));

      return keyValues;
    } //CreateApiParamKVPairs


    /// <summary>
    /// ENCODE CLIENT LOGIN KEY ID TYPE ACTION TO ENCODED STR
    /// </summary>
    private string AsEncodeAction(ActionAPIType Action)
    {
      var sEncodeResult = string.Empty;

      // An action with no case, such as an int cast to ActionAPIType, leaves the result empty.
      // That empty string is still posted as the action value.
      switch (Action)
      {
        case ActionAPIType.Login:
          sEncodeResult = "A7W914G00QSY82ND9F6T4RO01"; break;
        case ActionAPIType.GetSeznamUzivatelu:
          sEncodeResult = "H78Y25NMF2QA60VSX4TE40D56"; break;
        case ActionAPIType.AddNewUzivatel:
          sEncodeResult = "V24TGS2U5SZQNF43F8158TDE7"; break;
        case ActionAPIType.DeleteUzivatel:
          sEncodeResult = "T7QC9Z614GZ30Y42V462UH941"; break;
        case ActionAPIType.GetUzivatel:
          sEncodeResult = "JR45Q557I45QK295Z30150CM0"; break;
        case ActionAPIType.SetUzivatel:
          sEncodeResult = "V8UWK22V3P2J04COA2CNGC6B4"; break;
        case ActionAPIType.SetFiremniUdaje:
          sEncodeResult = "SDJ235MF175G30H0SK1BW731X"; break;
        //SELECT SQL
        case ActionAPIType.SelectAgenda:
          sEncodeResult = "Y7O9JT770P2M88LD2L40264K2"; break;
        case ActionAPIType.SendMaxS3QueryCount:
          sEncodeResult = "K3D880AHX4T3F81YC71H13JZ3"; break;
        //OVERVIEW REPORT
        case ActionAPIType.CreateOverviewReport:
          sEncodeResult = "F9301K4R8MYK4S9HO95BY9KM8"; break;
        case ActionAPIType.GetOverviewReport:
          sEncodeResult = "81O91XBK6P5J3N7WM30CHO0JC"; break;
      } //switch

      return sEncodeResult;
    } //AsEncodeAction

    #endregion


    #region "GUID KEY GENERATE..."

    /// <summary>
    /// GET UNIQUE REPORT ID
    /// </summary>
    private string CreateMethodID(string Data)
    {
      // Guid.ToString() gives 36 characters in 8-4-4-4-12 hex groups, so Substring(0, 4) always
      // keeps the first four hex digits of the new GUID. Data and the appended strings do not
      // change the result, and only 65,536 values exist, so IDs can repeat.
      return (Guid.NewGuid().ToString() + 
             "QGFF5" +
             Data + 
             myLoginData +
             mySDataX +
             mySDataY +
             mySDataZ)
                   .Substring(0, 4);
    } //CreateMethodID


    #endregion
    #endregion
    #endregion
  } //APICoreHelper
} //namespace
