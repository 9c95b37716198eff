/*
 * Static helpers for a Czech-language interface: a clamped percentage for grid graphs, readable
 * labels for date ranges, weekdays, months, price types, report captions and cart states, and a
 * default profit breakdown list stored as text through SimpleSettings. GetGraphQLQueryForDoklad
 * builds a GraphQL query that fetches one document by year and number. The query shape depends on
 * the module type. DokladyFilterWorker keeps per-module filter flags in the Filtry table of
 * BaseApplication.AgendaConnection, under the object name "Doklady" followed by the module's
 * integer value. Its Load, Save and IsDefaultFilter use the same grouping of module types, so they
 * must be changed together. The other classes hold properties only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Shared
{

    /// <summary>
    /// Property-only record; nothing in this file reads or fills it.
    /// </summary>
    public class CenovaHladinaList
    {
        public string Zkratka { get; set; }
        public string Mena { get; set; }
        public bool CenaVcetneDPH { get; set; }
        public decimal CenaBDPH { get; set; }
        public decimal CenaSDPH { get; set; }
    }

    public class Common
    {
        public Common()
        {
        }

        /// <summary>
        /// Nested static class, reached as Common.Utils; none of its methods touch the enclosing
        /// Common instance.
        /// </summary>
        public static class Utils
        {

            /// <summary>
            /// Returns only the last path segment, for example "a/b/c.txt" gives "c.txt".
            /// Construction goes through FileInfo, so an empty or invalid path makes its
            /// constructor throw rather than return an empty name.
            /// </summary>
            public static string ExtractFileName(string FileName)
            {
                return (new FileInfo(FileName)).Name;
            }

            /// <summary>
            /// Converts CurrentValue into a whole percentage of MaxValue, limited to 0..100. With
            /// MaxValue 0 the division is skipped and the result is 0.
            /// </summary>
            public static int GetPercentageValueForGridGraph(decimal CurrentValue, decimal MaxValue)
            {
                int Result = 0;

                if (MaxValue != 0)
                {
                    // Worked examples: 45 of 60 gives 75, 1 of 3 gives 33.33 and then 33, and 1 of
                    // 200 gives 0.5, which AwayFromZero rounds up to 1. A ratio too large for int
                    // makes the explicit decimal-to-int conversion throw OverflowException before
                    // the clamps below run.
                    Result = (int)Math.Round(CurrentValue / MaxValue * 100, 0, MidpointRounding.AwayFromZero);
                }

                // Negative inputs, or a negative MaxValue, produce negative percentages, and these
                // are forced to 0.
                if (Result < 0)
                {
                    Result = 0;
                }

                if (Result > 100)
                {
                    Result = 100;
                }

                return Result;
            }

            /// <summary>
            /// Returns a Czech label for the date range. Only the .Date parts are compared, so
            /// times of day are ignored. The checks run in a fixed order and the first match wins:
            /// year, previous year, month, previous month, week, previous week, today, yesterday.
            /// Anything else falls back to an explicit "from - to" text.
            /// </summary>
            public static string GetNazevObdobi(DateTime ObdobiOd, DateTime ObdobiDo)
            {
                string Result = string.Empty;
                // Monday and Sunday of the current week, computed once and reused for both week
                // checks.
                DateTime How = GetFirstDayOfWeekDate();
                DateTime ToH = GetLastDayOfWeekDate();

                if (ObdobiOd.Date == new DateTime(DateTime.Now.Year, 1, 1) && ObdobiDo.Date == new DateTime(DateTime.Now.Year, 12, 31))
                {
                    Result = "za tento rok";
                }
                else if (ObdobiOd.Date == new DateTime(DateTime.Now.Year - 1, 1, 1) && ObdobiDo.Date == new DateTime(DateTime.Now.Year - 1, 12, 31))
                {
                    Result = "za minulý rok";
                }
                else if (ObdobiOd.Date == new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1) && ObdobiDo.Date == new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1))
                {
                    Result = "za tento měsíc";
                }
                else if (ObdobiOd.Date == new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-1) && ObdobiDo.Date == new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddDays(-1))
                {
                    Result = "za minulý měsíc";
                }
                else if (ObdobiOd.Date == How && ObdobiDo.Date == ToH)
                {
                    Result = "za tento týden";
                }
                else if (ObdobiOd.Date == How.AddDays(-7) && ObdobiDo.Date == ToH.AddDays(-7))
                {
                    Result = "za minulý týden";
                }
                else if (ObdobiOd.Date == DateTime.Now.Date && ObdobiDo.Date == DateTime.Now.Date)
                {
                    Result = "dnes";
                }
                else if (ObdobiOd.Date == DateTime.Now.Date.AddDays(-1) && ObdobiDo.Date == DateTime.Now.Date.AddDays(-1))
                {
                    Result = "včera";
                }
                else
                {
                    // The d.M.yyyy format writes day and month without leading zeros, with the
                    // year in four digits.
                    Result = string.Format("za období {0} - {1}",
                        ObdobiOd.ToString("d.M.yyyy"),
                        ObdobiDo.ToString("d.M.yyyy"));
                }
                return Result;
            }

            /// <summary>
            /// Maps 1..5 to Monday..Friday names. Any other value, including 0, 6 and 7, returns an
            /// empty string.
            /// </summary>
            public static string GetNazevDne(int i)
            {
                switch (i)
                {
                    case 1:
                        return "pondělí";
                    case 2:
                        return "úterý";
                    case 3:
                        return "středa";
                    case 4:
                        return "čtvrtek";
                    case 5:
                        return "pátek";
                    default:
                        return "";
                }
            }

            /// <summary>
            /// Maps 1..12 to month names. Values outside that range return an empty string.
            /// </summary>
            public static string GetNazevMesice(int i)
            {
                switch (i)
                {
                    case 1:
                        return "leden";
                    case 2:
                        return "únor";
                    case 3:
                        return "březen";
                    case 4:
                        return "duben";
                    case 5:
                        return "květen";
                    case 6:
                        return "červen";
                    case 7:
                        return "červenec";
                    case 8:
                        return "srpen";
                    case 9:
                        return "září";
                    case 10:
                        return "říjen";
                    case 11:
                        return "listopad";
                    case 12:
                        return "prosinec";
                    default:
                        return "";
                }
            }

            /// <summary>
            /// Returns today's date moved back to Monday. DayOfWeek numbers Sunday as 0, so Sunday
            /// needs its own case.
            /// </summary>
            public static DateTime GetFirstDayOfWeekDate()
            {
                DateTime Result = DateTime.Now.Date;
                int i = (int)Result.DayOfWeek;
                if (i == 0)
                {
                    // Sunday (0) goes back six days to the Monday of the same week, so the week
                    // counts as running Monday to Sunday.
                    Result = Result.AddDays(-6);
                }
                else
                {
                    // For Monday..Saturday (1..6) the date goes back i-1 days. For example,
                    // Wednesday is 3 and goes back 2 days to Monday.
                    Result = Result.AddDays((i - 1) * -1);
                }
                return Result;
            }

            /// <summary>
            /// Returns the Sunday that ends the current Monday-to-Sunday week, matching
            /// GetFirstDayOfWeekDate.
            /// </summary>
            public static DateTime GetLastDayOfWeekDate()
            {
                DateTime Result = DateTime.Now.Date;
                int i = (int)Result.DayOfWeek;
                // For Monday..Saturday, 7-i days are added; Wednesday (3) gains 4 and lands on
                // Sunday. Sunday (0) is already the last day and is returned unchanged.
                if (i > 0)
                {
                    Result = Result.AddDays(7 - i);
                }
                return Result;
            }

            /// <summary>
            /// Values 0..3 map to price-type labels. Any other value leaves Result empty.
            /// </summary>
            public static string GetTypCenyString(int Value)
            {
                string Result = string.Empty;
                switch (Value)
                {
                    case 0:
                        Result = "bez DPH"; break;
                    case 1:
                        Result = "s DPH"; break;
                    case 2:
                        Result = "jen DPH"; break;
                    case 3:
                        Result = "jen základ"; break;
                }
                return Result;
            }

            /// <summary>
            /// Maps each listed report type to its Czech caption. An enum value without a case
            /// returns an empty string.
            /// </summary>
            public static string GetReportCaption(OverviewReportTypeEnum CurrentReportType)
            {
                string Result = string.Empty;
                switch (CurrentReportType)
                {
                    case OverviewReportTypeEnum.SalesReport: { Result = "Souhrn prodejů"; break; }
                    case OverviewReportTypeEnum.CompanyProfit: { Result = "Zisk firmy"; break; }
                    case OverviewReportTypeEnum.TurnoverCustomers: { Result = "Obraty odběratelů"; break; }
                    case OverviewReportTypeEnum.Debtors: { Result = "Dlužníci"; break; }
                    case OverviewReportTypeEnum.Creditors: { Result = "Věřitelé"; break; }
                    case OverviewReportTypeEnum.InvoicesDue: { Result = "Blížící se splatnosti"; break; }
                    case OverviewReportTypeEnum.CashBankState: { Result = "Stav bankovních účtů a pokladen"; break; }
                    case OverviewReportTypeEnum.GlobalAction: { Result = "Poslední aktivity uživatelů"; break; }
                    case OverviewReportTypeEnum.SalesCompanyProducts: { Result = "Prodej produktů konkrétní firmě"; break; }
                    case OverviewReportTypeEnum.CompanyDocuments: { Result = "Doklady konkrétní firmy"; break; }
                    case OverviewReportTypeEnum.GlobalSearch: { Result = "Hledání klíčového slova v dokladech"; break; }
                }
                return Result;
            }

            /// <summary>
            /// Maps each cart state to a label. An unlisted state returns an empty string.
            /// </summary>
            public static string GetShoppingCartStavHumanName(ShoppingCartStavType Stav)
            {
                string Result = string.Empty;
                switch (Stav)
                {
                    case ShoppingCartStavType.Overeno:
                        Result = "odesláno, ověřeno"; break;
                    case ShoppingCartStavType.Odeslano:
                        Result = "odesláno, neověřeno"; break;
                    case ShoppingCartStavType.Rozpracovano:
                        Result = "rozpracováno"; break;
                    case ShoppingCartStavType.Ulozeno:
                        Result = "uloženo, neodesláno"; break;
                }
                return Result;
            }

            /// <summary>
            /// Builds four starter rows numbered 1..4 in Poradi, each with a fresh Guid, a Czech
            /// name and a pattern in Vyraz ending in "*". Each call creates new IDs, so two default
            /// lists never share IDs.
            /// </summary>
            public static List<CompanyProfitDetailniRozpisRow> GetDefaultCompanyProfitDetailniRozpisList()
            {
                List<CompanyProfitDetailniRozpisRow> Result = new List<CompanyProfitDetailniRozpisRow>();

                CompanyProfitDetailniRozpisRow Temp = new CompanyProfitDetailniRozpisRow();
                Temp.ID = Guid.NewGuid();
                Temp.Poradi = 1;
                Temp.Nazev = "náklady na spotřebované nákupy";
                Temp.Vyraz = "50*";
                Result.Add(Temp);

                Temp = new CompanyProfitDetailniRozpisRow();
                Temp.ID = Guid.NewGuid();
                Temp.Poradi = 2;
                Temp.Nazev = "náklady na služby";
                Temp.Vyraz = "51*";
                Result.Add(Temp);

                Temp = new CompanyProfitDetailniRozpisRow();
                Temp.ID = Guid.NewGuid();
                Temp.Poradi = 3;
                Temp.Nazev = "mzdy a pojištění";
                Temp.Vyraz = "52*";
                Result.Add(Temp);

                Temp = new CompanyProfitDetailniRozpisRow();
                Temp.ID = Guid.NewGuid();
                Temp.Poradi = 4;
                Temp.Nazev = "výnosy z vlastních výkonů a zboží";
                Temp.Vyraz = "60*";
                Result.Add(Temp);

                return Result;
            }

            /// <summary>
            /// Rebuilds the list written by SaveCompanyProfitDetailniRozpisList from the numbered
            /// keys DetailniRozpisCount, ID1..IDn, Poradi1..n, Nazev1..n and Vyraz1..n, all in
            /// section "main". A missing or zero count yields an empty list.
            /// </summary>
            public static List<CompanyProfitDetailniRozpisRow> LoadCompanyProfitDetailniRozpisList(string SettingsString)
            {
                List<CompanyProfitDetailniRozpisRow> Result = new List<CompanyProfitDetailniRozpisRow>();

                SimpleSettings ss = new SimpleSettings(SettingsString, false);
                int Count = ss.ReadInteger("main", "DetailniRozpisCount", 0);
                if (Count > 0)
                {
                    for (int i = 1; i <= Count; i++)
                    {
                        CompanyProfitDetailniRozpisRow Temp = new CompanyProfitDetailniRozpisRow();
                        // A missing ID key yields an empty string, and the Guid constructor
                        // rejects it with a FormatException. One damaged entry therefore stops the
                        // whole load.
                        Temp.ID = new Guid(ss.ReadString("main", string.Format("DetailniRozpisID{0}", i), string.Empty));
                        Temp.Poradi = ss.ReadInteger("main", string.Format("DetailniRozpisPoradi{0}", i), 0);
                        Temp.Nazev = ss.ReadString("main", string.Format("DetailniRozpisNazev{0}", i), string.Empty);
                        Temp.Vyraz = ss.ReadString("main", string.Format("DetailniRozpisVyraz{0}", i), string.Empty);
                        Result.Add(Temp);
                    }
                }

                return Result;
            }

            /// <summary>
            /// Writes the count first and then four keys per row. Rows are numbered 1..n in list
            /// order, independent of each row's own Poradi value, which is stored as data. Key
            /// names must stay identical to those in LoadCompanyProfitDetailniRozpisList for the
            /// text to read back.
            /// </summary>
            public static string SaveCompanyProfitDetailniRozpisList(List<CompanyProfitDetailniRozpisRow> CurrentList)
            {
                SimpleSettings ss = new SimpleSettings(string.Empty, false);
                ss.WriteInteger("main", "DetailniRozpisCount", CurrentList.Count, false);
                int Poradi = 1;
                foreach (CompanyProfitDetailniRozpisRow Row in CurrentList)
                {
                    ss.WriteString("main", string.Format("DetailniRozpisID{0}", Poradi), Row.ID.ToString(), false);
                    ss.WriteInteger("main", string.Format("DetailniRozpisPoradi{0}", Poradi), Row.Poradi, false);
                    ss.WriteString("main", string.Format("DetailniRozpisNazev{0}", Poradi), Row.Nazev, false);
                    ss.WriteString("main", string.Format("DetailniRozpisVyraz{0}", Poradi), Row.Vyraz, false);
                    Poradi++;
                }
                // Save is called before OutputString is returned, and that string is the
                // serialized settings text handed back to the caller.
                ss.Save();

                return ss.OutputString;
            }

            /// <summary>
            /// Convenience overload that forwards with UseAdvancedQuery set to false, so the
            /// warehouse and article ids are never requested.
            /// </summary>
            public static void GetGraphQLQueryForDoklad(int Year, int Cislo, MoneyModuleTypeEnum MoneyModuleType, out string GraphQLQuery, out string GraphQLObjectName)
            {
                GetGraphQLQueryForDoklad(Year, Cislo, MoneyModuleType,
                    out GraphQLQuery, out GraphQLObjectName, false);
            }

            /// <summary>
            /// Produces the query text and the root field name for fetching one document. The
            /// caller needs GraphQLObjectName to find the result inside the response. Module types
            /// without a case leave both outputs empty; the final placeholder replacement does
            /// nothing on an empty string.
            /// </summary>
            public static void GetGraphQLQueryForDoklad(int Year, int Cislo, MoneyModuleTypeEnum MoneyModuleType,
                out string GraphQLQuery, out string GraphQLObjectName, bool UseAdvancedQuery)
            {
                GraphQLQuery = string.Empty;
                GraphQLObjectName = string.Empty;

                // The filter combines the year with the id field, and Cislo is placed in id. Both
                // are written as integer text, so no quoting or escaping is involved.
                string WhereString = @"where: { and: [ { year: { eq: #year# } } { id: { eq: #cislo# } } ] }";
                WhereString = WhereString.Replace("#year#", Year.ToString()).Replace("#cislo#", Cislo.ToString());

                switch (MoneyModuleType)
                {
                    case MoneyModuleTypeEnum.FakturaVystavena:
                        GraphQLObjectName = "issuedInvoices";
                        GraphQLQuery = @"{  issuedInvoices(#wherestring#) { items { id documentNumber isDeleted description orderNumber variableSymbol shippingMethod paymentMethod dateOfIssue dateOfMaturity isCreditNote cancel invoiceType 
  partnerAddress {  identificationNumber vatIdentificationNumber businessAddress { name street municipality } company { email phoneNumber } }
  deliveryAddress { address { name street municipality } }
  payOn  { shortCut }  
  centre { shortCut }
  jobOrder { shortCut }
  operation { shortCut }  
  vatRateSummaryHc { vatRate totalWithoutVat totalVat }
  vatRateSummary { vatRate totalWithoutVat totalVat }  
  amountToPayHc remainingAmountToPayHc amountToPay remainingAmountToPay
  issuedUser exchangeRate
  currency { code }
  invoiceTextBeforePrices invoiceTextBehindPrices
  items { 
 sequence unitPrice unitPriceHc discountPercentage vatRate priceType
 description barCode catalogue shortCut plu note #stockItem# operation { shortCut } 
 jobOrder { shortCut }
 centre { shortCut }
 amountUnit amount  
  }  
 proformaItems { 
 sequence unitPrice unitPriceHc discountPercentage vatRate priceType
 description barCode catalogue shortCut plu note #proformaStockItem# operation { shortCut } 
 jobOrder { shortCut }
 centre { shortCut }
 amountUnit amount 
 } } } }";
                        // With UseAdvancedQuery, each regular item gets a nested stockItem holding
                        // warehouse and article ids, while proforma items get warehouse and
                        // article directly. Without the flag, both placeholders are simply
                        // removed.
                        GraphQLQuery = GraphQLQuery.Replace("#stockItem#", UseAdvancedQuery ? @"stockItem { warehouse { id } article { id } }" : string.Empty);
                        GraphQLQuery = GraphQLQuery.Replace("#proformaStockItem#", UseAdvancedQuery ? @"warehouse { id } article { id }" : string.Empty);
                        break;
                    // The received-invoice query has no stock placeholders, so UseAdvancedQuery
                    // has no effect here. It asks for payFrom where issued invoices ask for payOn.
                    case MoneyModuleTypeEnum.FakturaPrijata:
                        GraphQLObjectName = "receivedInvoices";
                        GraphQLQuery = @"{  receivedInvoices(#wherestring#) { items { id documentNumber isDeleted description receivedDocumentNumber variableSymbol paymentMethod dateOfIssue dateOfMaturity isCreditNote cancel invoiceType 
  partnerAddress {  identificationNumber vatIdentificationNumber businessAddress { name street municipality } company { email phoneNumber } }
  payFrom  { shortCut }  
  centre { shortCut }
  jobOrder { shortCut }
  operation { shortCut }  
  vatRateSummaryHc { vatRate totalWithoutVat totalVat }
  vatRateSummary { vatRate totalWithoutVat totalVat }  
  amountToPayHc remainingAmountToPayHc amountToPay remainingAmountToPay
  issuedUser exchangeRate
  currency { code } note
  items { 
 sequence unitPrice unitPriceHc discountPercentage vatRate priceType
 description barCode catalogue shortCut plu note operation { shortCut } 
 jobOrder { shortCut }
 centre { shortCut }
 amountUnit amount  
  }  
 proformaItems { 
 sequence unitPrice unitPriceHc discountPercentage vatRate priceType
 description barCode catalogue shortCut plu note operation { shortCut } 
 jobOrder { shortCut }
 centre { shortCut }
 amountUnit amount 
 } } } }";
                        break;
                    case MoneyModuleTypeEnum.ObjednavkaVystavena:
                    case MoneyModuleTypeEnum.NabidkaPrijata:
                    case MoneyModuleTypeEnum.PoptavkaVystavena:
                        // A nested switch picks the root field inside the shared case group. All
                        // three types then use one template, whose #graphqlobjectname# placeholder
                        // is filled from that choice.
                        switch (MoneyModuleType)
                        {
                            case MoneyModuleTypeEnum.ObjednavkaVystavena: GraphQLObjectName = "issuedOrders"; break;
                            case MoneyModuleTypeEnum.NabidkaPrijata: GraphQLObjectName = "receivedOffers"; break;
                            case MoneyModuleTypeEnum.PoptavkaVystavena: GraphQLObjectName = "issuedInquiries"; break;
                        }
                        GraphQLQuery = @"{  #graphqlobjectname#(#wherestring#) { items { id documentNumber description receivedDocumentNumber variableSymbol shippingMethod paymentMethod dateOfIssue dateOfSettled 
  partnerAddress {  identificationNumber vatIdentificationNumber businessAddress { name street municipality } company { email phoneNumber } } 
  centre { shortCut }
  jobOrder { shortCut }
  operation { shortCut }  
  vatRateSummaryHc { vatRate totalWithoutVat totalVat }
  vatRateSummary { vatRate totalWithoutVat totalVat }
  totalWithVatHc totalWithVat  
  issuedUser exchangeRate currency { code } note textBeforePrices textBehindPrices 
  items { 
 sequence unitPrice unitPriceHc discountPercentage vatRate priceType
 description barCode catalogue shortCut plu note operation { shortCut } 
 jobOrder { shortCut }
 centre { shortCut }
 amountUnit amount  
  }   
 } } }";
                        // This replacement must follow the nested switch, or the placeholder would
                        // be filled with an empty name. The template has no stock placeholder, so
                        // UseAdvancedQuery changes nothing for this group.
                        GraphQLQuery = GraphQLQuery.Replace("#graphqlobjectname#", GraphQLObjectName);
                        break;
                    case MoneyModuleTypeEnum.ObjednavkaPrijata:
                    case MoneyModuleTypeEnum.NabidkaVystavena:
                    case MoneyModuleTypeEnum.PoptavkaPrijata:
                        switch (MoneyModuleType)
                        {
                            case MoneyModuleTypeEnum.ObjednavkaPrijata: GraphQLObjectName = "receivedOrders"; break;
                            case MoneyModuleTypeEnum.NabidkaVystavena: GraphQLObjectName = "issuedOffers"; break;
                            case MoneyModuleTypeEnum.PoptavkaPrijata: GraphQLObjectName = "receivedInquiries"; break;
                        }
                        GraphQLQuery = @"{  #graphqlobjectname#(#wherestring#) { items { id documentNumber description receivedDocumentNumber variableSymbol shippingMethod paymentMethod dateOfIssue dateOfSettled
  partnerAddress {  identificationNumber vatIdentificationNumber businessAddress { name street municipality } company { email phoneNumber } }
  deliveryAddress { address { name street municipality } } 
  centre { shortCut }
  jobOrder { shortCut }
  operation { shortCut }  
  vatRateSummaryHc { vatRate totalWithoutVat totalVat }
  vatRateSummary { vatRate totalWithoutVat totalVat }
  totalWithVatHc totalWithVat  
  issuedUser exchangeRate currency { code } note textBeforePrices textBehindPrices
  items { 
 sequence unitPrice unitPriceHc discountPercentage vatRate priceType
 description barCode catalogue shortCut plu note #stockItem# operation { shortCut } 
 jobOrder { shortCut }
 centre { shortCut }
 amountUnit amount  
  }   
 } } }";
                        GraphQLQuery = GraphQLQuery.Replace("#graphqlobjectname#", GraphQLObjectName);
                        // In this group the advanced flag adds warehouse and article ids directly
                        // on each item, without the stockItem wrapper used for issued invoices.
                        GraphQLQuery = GraphQLQuery.Replace("#stockItem#", UseAdvancedQuery ? @"warehouse { id } article { id }" : string.Empty);
                        break;
                    case MoneyModuleTypeEnum.Prodejka:
                    case MoneyModuleTypeEnum.DodaciListVystaveny:
                    case MoneyModuleTypeEnum.DodaciListPrijaty:
                        switch (MoneyModuleType)
                        {
                            case MoneyModuleTypeEnum.DodaciListVystaveny: GraphQLObjectName = "issuedDeliveryNotes"; break;
                            case MoneyModuleTypeEnum.DodaciListPrijaty: GraphQLObjectName = "receivedDeliveryNotes"; break;
                            case MoneyModuleTypeEnum.Prodejka: GraphQLObjectName = "saleSlips"; break;
                        }
                        // Sale slips and delivery notes list their lines under stockItems rather
                        // than items and add invoiceDocumentNumber. UseAdvancedQuery has no effect
                        // for this group.
                        GraphQLQuery = @"{  #graphqlobjectname#(#wherestring#) { items { id documentNumber description receivedDocumentNumber invoiceDocumentNumber variableSymbol dateOfIssue
  partnerAddress {  identificationNumber vatIdentificationNumber businessAddress { name street municipality } company { email phoneNumber } }
  deliveryAddress { address { name street municipality } } 
  centre { shortCut }
  jobOrder { shortCut }
  operation { shortCut }  
  vatRateSummaryHc { vatRate totalWithoutVat totalVat }
  vatRateSummary { vatRate totalWithoutVat totalVat }
  totalWithVatHc totalWithVat  
  issuedUser exchangeRate currency { code } note textBeforePrices textBehindPrices
  stockItems { 
 sequence unitPrice unitPriceHc discountPercentage vatRate priceType
 description barCode catalogue shortCut plu note operation { shortCut } 
 jobOrder { shortCut }
 centre { shortCut }
 amountUnit amount  
  }   
 } } }";
                        GraphQLQuery = GraphQLQuery.Replace("#graphqlobjectname#", GraphQLObjectName);
                        break;
                }

                // Runs last so that every template, chosen or left empty, receives the same year
                // and id filter.
                GraphQLQuery = GraphQLQuery.Replace("#wherestring#", WhereString);
            }

            public static string GetAccessDeniedText()
            {
                return "Do tohoto modulu nemáte povolený přístup. Chcete-li využívat tento modul, obraťte se na vašeho administrátora.";
            }

            public static string GetLicenseDeniedText()
            {
                return "K tomuto modulu nemáte zakoupenou licenci. Chcete-li využívat tento modul, kontaktujte nás prosím pomocí e-mailu podpora@vendor.example";
            }
        }
    }

    /// <summary>
    /// Property-only holder for report and sub-report captions plus a closing note.
    /// </summary>
    class CompanyDocumentsInfo
    {
        public CompanyDocumentsInfo()
        {
        }
        public string ReportCaption { get; set; }
        public string SubReportCaption { get; set; }
        public string PoznamkaNaKonci { get; set; }
    }

    /// <summary>
    /// Property-only record for one document row. ModuleType, ModuleID and ModuleYear are plain
    /// integers.
    /// </summary>
    class CompanyDocumentsRecord
    {

        public CompanyDocumentsRecord()
        {
        }
        public DateTime DatumVystaveni { get; set; }
        public string Popis { get; set; }
        public int ModuleType { get; set; }
        public int ModuleID { get; set; }
        public int ModuleYear { get; set; }
        public decimal CenaCelkemSDPH { get; set; }
        public string CisloDokladu { get; set; }
        public string Mena { get; set; }
    }

    /// <summary>
    /// One row of the profit breakdown. These are the four fields that the load and save helpers
    /// above serialize.
    /// </summary>
    public class CompanyProfitDetailniRozpisRow
    {
        public Guid ID { get; set; }
        public int Poradi { get; set; }
        public string Nazev { get; set; }
        public string Vyraz { get; set; }
    }

    public class ControllingValueList
    {
        public int ID { get; set; }
        public string Zkratka { get; set; }
        public string Nazev { get; set; }
    }

    /// <summary>
    /// Property-only record; ParentID and Poradi are plain integers set by the caller.
    /// </summary>
    public class DluznikRecord
    {
        public DluznikRecord()
        {
        }
        public int ParentID { get; set; }
        public int Poradi { get; set; }
        public string Nazev { get; set; }
        public decimal ZbyvaUhraditCelkem_DM { get; set; }
        public int DnuPoSplatMax { get; set; }
        public int PocetDokladu { get; set; }
    }

    /// <summary>
    /// Property-only summary record; none of its fields are derived here.
    /// </summary>
    public class DluznikSoucetRecord
    {

        public DluznikSoucetRecord()
        {
        }
        public int ID { get; set; }
        public int Poradi { get; set; }
        public int TypSestavyID { get; set; }
        public string Nazev { get; set; }
        public string PoznamkaNaZacatku { get; set; }
        public string PoznamkaNaKonci { get; set; }
        public decimal ZbyvaUhraditCelkem_DM { get; set; }
        public decimal NejvyssiCastkaZbyvaUhraditCelkem_DM { get; set; }
    }

    /// <summary>
    /// Holds the filter flags for one module type and persists them as one row per module in
    /// Filtry. Only one flag is meaningful for a given module type: UseNeuhrazene for issued and
    /// received invoices, and UseNevyrizene for orders, offers, inquiries and delivery notes.
    /// </summary>
    class DokladyFilterWorker
    {

        public DokladyFilterWorker(MoneyModuleTypeEnum MoneyModuleType)
        {
            this.MoneyModuleType = MoneyModuleType;
        }

        public bool UseNeuhrazene { get; set; }
        public bool UseNevyrizene { get; set; }
        public MoneyModuleTypeEnum MoneyModuleType { get; set; }

        /// <summary>
        /// Set only when Load or Save catches an exception. It is never cleared, so after a later
        /// success it can still hold the previous message.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Reads the Settings text for this module type and sets the matching flag. It returns
        /// false only when the database read throws; the flags are then left unchanged. A missing
        /// row leaves data empty, so the flag reads as its default false and the result is true.
        /// </summary>
        public async Task<bool> Load()
        {
            bool Result = false;

            string data = string.Empty;
            try
            {
                using (Microsoft.Data.Sqlite.SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // The object name is "Doklady" plus the enum's integer value, and Save must
                    // build exactly the same name. It is formatted from an int, so nothing from
                    // user input enters the SQL text.
                    cmd.CommandText = string.Format("SELECT Settings FROM Filtry WHERE ObjectName = 'Doklady{0}'", (int)MoneyModuleType);
                    object temp = await cmd.ExecuteScalarAsync();
                    if (temp != null)
                    {
                        data = temp.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = string.Format("Při načítání filtru došlo k chybě. {0}", ex.Message);
                return Result;
            }

            SimpleSettings ss = new SimpleSettings(data, false);

            // Module types outside both groups, such as Prodejka, read no flag but still return
            // true.
            switch (MoneyModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:
                case MoneyModuleTypeEnum.FakturaPrijata:
                    UseNeuhrazene = ss.ReadBool("main", "UseNeuhrazene", false);
                    break;
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                case MoneyModuleTypeEnum.NabidkaVystavena:
                case MoneyModuleTypeEnum.NabidkaPrijata:
                case MoneyModuleTypeEnum.PoptavkaVystavena:
                case MoneyModuleTypeEnum.PoptavkaPrijata:
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    UseNevyrizene = ss.ReadBool("main", "UseNevyrizene", false);
                    break;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Serializes the relevant flag, then writes it with an update if the module already has a
        /// row and an insert otherwise. It returns false and sets ErrorMessage if either database
        /// step throws. The settings text is built before the try block, so only database failures
        /// are caught.
        /// </summary>
        public async Task<bool> Save()
        {
            bool Result = false;

            SimpleSettings ss = new SimpleSettings(string.Empty, false);

            switch (MoneyModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:
                case MoneyModuleTypeEnum.FakturaPrijata:
                    ss.WriteBool("main", "UseNeuhrazene", UseNeuhrazene, false);
                    break;
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                case MoneyModuleTypeEnum.NabidkaVystavena:
                case MoneyModuleTypeEnum.NabidkaPrijata:
                case MoneyModuleTypeEnum.PoptavkaVystavena:
                case MoneyModuleTypeEnum.PoptavkaPrijata:
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    ss.WriteBool("main", "UseNevyrizene", UseNevyrizene, false);
                    break;
            }

            ss.Save();

            try
            {
                // An ID of 0 is treated the same as a missing row, so an existing row whose ID is
                // 0 would get a second, inserted row.
                int CurrentID = 0;
                using (Microsoft.Data.Sqlite.SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SELECT ID FROM Filtry WHERE ObjectName = 'Doklady{0}'", (int)MoneyModuleType);
                    object temp = await cmd.ExecuteScalarAsync();
                    if (temp != null)
                    {
                        CurrentID = Convert.ToInt32(temp.ToString());
                    }
                }

                bool IsNewRecord = CurrentID == 0;

                using (Microsoft.Data.Sqlite.SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    if (IsNewRecord)
                    {
                        cmd.CommandText = @"INSERT INTO Filtry (ObjectName, Settings) VALUES (@ObjectName, @Settings)";
                    }
                    else
                    {
                        // The UPDATE also rewrites ObjectName, with the same value it was found
                        // by, so the row keeps its key.
                        cmd.CommandText = @"UPDATE Filtry SET ObjectName = @ObjectName, Settings = @Settings WHERE ID = @ID";
                    }

                    cmd.Parameters.AddWithValue("@ObjectName", string.Format("Doklady{0}", (int)MoneyModuleType));
                    cmd.Parameters.AddWithValue("@Settings", ss.OutputString);

                    if (!IsNewRecord)
                    {
                        // @ID is added only for the UPDATE, because the INSERT text has no such
                        // parameter.
                        cmd.Parameters.AddWithValue("@ID", CurrentID);
                    }

                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = string.Format("Při ukládání filtru došlo k chybě. {0}", ex.Message);
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Returns true when the flag that applies to this module type is off, meaning nothing
        /// narrows the list. Module types outside both groups are always reported as default.
        /// </summary>
        public bool IsDefaultFilter()
        {
            bool Result = false;

            switch (MoneyModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:
                case MoneyModuleTypeEnum.FakturaPrijata:
                    if (UseNeuhrazene)
                    {
                        return Result;
                    }
                    break;
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                case MoneyModuleTypeEnum.NabidkaVystavena:
                case MoneyModuleTypeEnum.NabidkaPrijata:
                case MoneyModuleTypeEnum.PoptavkaVystavena:
                case MoneyModuleTypeEnum.PoptavkaPrijata:
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    if (UseNevyrizene)
                    {
                        return Result;
                    }
                    break;
            }

            Result = true;
            return Result;
        }

    }

    /// <summary>
    /// Property-only row of a document list; nothing in this file fills or reads it.
    /// </summary>
    class DokladyList
    {

        public int ID { get; set; }
        public int Cislo { get; set; }
        public int Year { get; set; }
        public string CisloDokladu { get; set; }
        public string PopisDokladu { get; set; }
        public string OdbDod_Nazev { get; set; }
        public string OdbDod_Ulice { get; set; }
        public string OdbDod_Misto { get; set; }
        public DateTime DatumVystaveni { get; set; }
        public DateTime DatumSplatnostiVyrizeni { get; set; }
        public bool Dobropis { get; set; }
        public bool Storno { get; set; }
        public decimal CelkemSDPH { get; set; }
        public decimal ZbyvaUhradit { get; set; }
        public string Mena { get; set; }
    }
}
