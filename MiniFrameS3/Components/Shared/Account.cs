namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Company data of the account sent to the server by SetFiremniUdaje. Empty S3API* values leave
    /// the stored keys unchanged.
    /// </summary>
    public class Account
    {
        public string NazevFirmy { get; set; }
        public string ICO { get; set; }
        public string SymbolDomaciMeny { get; set; }
        public string OtherAccountSettings { get; set; }
        public string S3APIDomain { get; set; }
        public string S3APIClientID { get; set; }
        public string S3APIClientSecret { get; set; }
        public int MoneyVersionID { get; set; }
    }
}
