using Microsoft.Data.Sqlite;
using System.Data.Common;

namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// User account with per-page access flags. VisibleAgendasIDs, LastAgendaID and OtherSettings
    /// are Base64 text, not plain IDs, so they must be decoded before comparing.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Vrací nebo nastavuje ID uživatele.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje přiblašovací jméno.
        /// </summary>
        public string LoginName { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje celé jméno uživatele.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu indikujicí, jestli uživatel má administrátorská práva.
        /// </summary>
        public bool IsAdmin {  get; set; }

        /// <summary>
        /// Vrací nebo nastavuje chovou hodnotu indikující jestli účet byl uživatelem blokován.
        /// </summary>
        public bool IsBlocked { get; set; }

        /// <summary>
        /// Vrací nebo neatavuje binární hodnoutu, kterou vrací BaseApplication.Base64Encode(text) přepočítanou na string.
        /// </summary>
        public string VisibleAgendasIDs { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje binární hodnotu, kterou vrací BaseApplication.Base64Encode(text) přepočítanou na string.
        /// </summary>
        public string LastAgendaID { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje text, kterýý obsahuje název poslední agendy, v které uživatel pracoval
        /// </summary>
        public string LastAgendaName { get; set; }


        /// <summary>
        /// Each AR_ flag gates one page or report independently; IsAdmin is a separate flag and
        /// does not set these.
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

        public bool AR_PorizovaciCeny { get; set; }

        public bool AR_CompanyProfit { get; set; }

        public bool AR_TurnoverCustomers { get; set; }

        public bool AR_Debtors { get; set; }

        public bool AR_Creditors { get; set; }

        public bool AR_InvoicesDue { get; set; }

        public bool AR_CashBankState { get; set; }

        public bool AR_GlobalAction {  get; set; }

        public bool AR_SalesCompanyProducts { get; set; }

        public bool AR_Kosik { get; set; }   

        public bool AR_MzdoveDoklady { get; set; }

        public bool AR_CompanyDocuments { get; set; }

        public bool AR_GlobalSearch { get; set; }


        /// <summary>
        /// Vrací nebo nastavuje zakodovanou s nomocí Base64 hodnotu, řetězec obsahující další nastavení.
        /// </summary>
        public string OtherSettings { get; set; }
    }
}
