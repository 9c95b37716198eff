/*
 * Each method takes no arguments, keeps no state and returns one fixed 24-character literal, so
 * every call gives the same text. Because they are methods and not const fields, a caller in
 * another assembly reads the value at run time rather than having it copied in when that caller is
 * compiled.
 */
namespace MiniFrameS3.Windows.WinUI3.MainFrame.Common
{
  ///<summary>Fixed strings shared by the app and its server: keys and form field names of the API</summary>
  public static class SharedImplementations
  {
    public static string HelperCompileTimeString() { return "OYK4JHTPNMB5VYRCPHNSVN0K"; }

    public static string HelperCompileTimeString2() { return "2YNP6KXWB2HZXMY3VOJN2L8B"; }

    public static string HelperCompileTimeString3() { return "7GXM4Y6X5JZ8DB4KRG23SX4C"; }

    public static string HelperCompileTimeString4() { return "13NG0R5EAJCSG3ZR2S5KOBAI"; }

    public static string HelperCompileTimeString5() { return "V5BEB2SMIM041YE5227KKE89"; }

    public static string HelperCompileTimeString6() { return "DAU1EQWS6M4I1XI29YSSDYTW"; }

    public static string HelperCompileTimeString7() { return "09RCTNZ7ONBYEHBQGQAFQELN"; }

    public static string HelperCompileTimeString8() { return "NH0WXJ7E51Y3AXKJEJDY59PZ"; }

    public static string HelperCompileTimeString9() { return "J0EMZ7U5A1XIODSQIYCGYRN9"; }

    public static string HelperCompileTimeStringA() { return "G2XNYQETH46FMMHMU9ZO0OM3"; }

    public static string HelperCompileTimeStringB() { return "3M1VZ9MY1S3S0W6169CCDSIE"; }

    /// <summary>
    /// This method follows the same pattern as the numbered methods above.
    /// </summary>
    public static string SecurityDefaultCompileTimeString() { return "OFWL5FG62MIBAMEE3X1L2YIL"; }
  } //SharedImplementations
} //namespace
