/*
 * Holds everything returned for a logged-in account: company identity, license type, restriction
 * text and expiry, user name, id and admin flag, API connection values, the last used agenda,
 * query counters, and several settings that arrive as plain strings. Two parallel sets of booleans
 * follow, a Lic set and an AR_ set. The AR_ set has every Lic feature and two more,
 * AR_PorizovaciCeny and AR_MzdoveDoklady, so a loop pairing the sets by name will find no Lic
 * match for those two. The class has only a public parameterless constructor and settable
 * properties, and it does no validation or parsing of its own.
 */
namespace MiniFrameS3.Components.Shared
{
    public class LoginResponse
    {
        public LoginResponse() { }

        public string AccountGUID { get; set; }
        public string NazevFirmy { get; set; }
        public string LicTypeName { get; set; }
        public string LicRestrictionText { get; set; }
        /// <summary>
        /// Stays DateTime.MinValue if it is never assigned, so code must tell an unset expiry apart
        /// from a real date.
        /// </summary>
        public DateTime LicExpiration { get; set; }

        /// <summary>
        /// Lic flags are plain booleans with no link to the AR_ flags, so each must be set on its
        /// own.
        /// </summary>
        public bool LicSkladoveZasoby { get; set; }
        public bool LicAdresarFirem { get; set; }

        public bool LicFakturyVystavene { get; set; }
        public bool LicFakturyPrijate { get; set; }
        public bool LicKosik { get; set; }
        public bool LicSalesReport { get; set; }
        public bool LicProdejky { get; set; }

        public bool LicObjednavkyPrijate { get; set; }
        public bool LicObjednavkyVystavene { get; set; }

        public bool LicDodaciListyPrijate { get; set; }
        public bool LicDodaciListyVystavene { get; set; }

        public bool LicNabidkyPrijate { get; set; }
        public bool LicNabidkyVystavene { get; set; }

        public bool LicPoptavkyPrijate { get; set; }
        public bool LicPoptavkyVystavene { get; set; }

        public bool LicCompanyProfit { get; set; }
        public bool LicTurnoverCustomers { get; set; }
        public bool LicDebtors { get; set; }
        public bool LicCreditors { get; set; }
        public bool LicInvoicesDue { get; set; }
        public bool LicCashBankState { get; set; }
        public bool LicGlobalAction { get; set; }
        public bool LicSalesCompanyProducts { get; set; }
        public bool LicCompanyDocuments { get; set; }
        public bool LicGlobalSearch { get; set; }

        public string UserName { get; set; }
        public int UserID { get; set; }
        public bool IsAdmin { get; set; }

        public string ICO { get; set; }
        public string SymbolDomaciMeny { get; set; }

        public string AccountScreenMessageInfoText { get; set; }

        /// <summary>
        /// Domain, client id and client secret are three separate strings, and this class does not
        /// check them against each other.
        /// </summary>
        public string S3APIDomain { get; set; }
        public string S3APIClientID { get; set; }
        public string S3APIClientSecret { get; set; }

        /// <summary>
        /// The agenda id is a string here, not a number.
        /// </summary>
        public string LastAgendaID { get; set; }
        public string LastAgendaName { get; set; }

        /// <summary>
        /// The AR_ flags run parallel to the Lic flags above and are just as independent; nothing
        /// here combines the two sets.
        /// </summary>
        public bool AR_SkladoveZasoby { get; set; }
        public bool AR_AdresarFirem { get; set; }

        public bool AR_FakturyVystavene { get; set; }
        public bool AR_FakturyPrijate { get; set; }
        public bool AR_SalesReport { get; set; }
        public bool AR_Prodejky { get; set; }

        public bool AR_ObjednavkyPrijate { get; set; }
        public bool AR_ObjednavkyVystavene { get; set; }

        public bool AR_DodaciListyPrijate { get; set; }
        public bool AR_DodaciListyVystavene { get; set; }

        public bool AR_NabidkyPrijate { get; set; }
        public bool AR_NabidkyVystavene { get; set; }

        public bool AR_PoptavkyPrijate { get; set; }
        public bool AR_PoptavkyVystavene { get; set; }

        /// <summary>
        /// AR_PorizovaciCeny has no Lic counterpart.
        /// </summary>
        public bool AR_PorizovaciCeny { get; set; }
        public bool AR_CompanyProfit { get; set; }
        public bool AR_TurnoverCustomers { get; set; }
        public bool AR_Debtors { get; set; }
        public bool AR_Creditors { get; set; }
        public bool AR_InvoicesDue { get; set; }
        public bool AR_CashBankState { get; set; }
        public bool AR_GlobalAction { get; set; }
        public bool AR_SalesCompanyProducts { get; set; }
        public bool AR_Kosik { get; set; }
        /// <summary>
        /// AR_MzdoveDoklady has no Lic counterpart.
        /// </summary>
        public bool AR_MzdoveDoklady { get; set; }
        public bool AR_CompanyDocuments { get; set; }
        public bool AR_GlobalSearch { get; set; }

        /// <summary>
        /// Kept as one string; its format and splitting are not defined in this class.
        /// </summary>
        public string VisibleAgendasIDs { get; set; }
        /// <summary>
        /// The current count and the limit are separate integers that nothing here compares, so a
        /// caller that enforces the limit must compare them itself.
        /// </summary>
        public string MaxS3QueryGUID { get; set; }
        public int MaxS3QueryCurrentCount { get; set; }
        public int MaxS3QueryLimitCount { get; set; }

        /// <summary>
        /// OtherSettings, OtherAccountSettings and SazbyDPH arrive as raw strings that this class
        /// never parses.
        /// </summary>
        public string OtherSettings { get; set; }

        public int MoneyVersionID { get; set; }
        public string OtherAccountSettings { get; set; }
        public string SazbyDPH { get; set; }
    }
}
