/*
 * Names the app's screens as AppModuleTypeEnum values. No member sets a number, so each gets its
 * position from zero: Login is 0 and GlobalSearchCard is 28.
 */
namespace MiniFrameS3.Components.Shared
{
    public enum AppModuleTypeEnum
    {
        Login,
        MainPanel,
        UserList,

        EditUserCard,
        NewUserCard,
        EditAccountCard,
        
        EditLicenseInfoCard,
        EditAgendaSelectCard,
        BusinessDirectoryList,

        EditBusinessDirectoryCard,

        /// <summary> Vystavene Faktury, Nabidky, Objednavky ...  </summary>
        DocumentList,
        EditDocumentCard,

        OverviewReportsPanel,
        OverviewReportCard,

        WarehouseStocksList,
        EditWarehouseStocksCard,
        ShoppingCartList,
        SalesReportCard,
        CompanyProfitCard,
        TurnoverCustomersCard,
        DebtorsCard,
        CreditorsCard,
        InvoicesDueCard,
        CashBankStateCard,
        GlobalActionCard,
        SalesCompanyProductsCard,
        /// <summary>
        /// EditHelpCard (26) sits between SalesCompanyProductsCard (25) and CompanyDocumentsCard
        /// (27), so the report cards do not form one contiguous run. SalesReportCard is 17, but
        /// CompanyDocumentsCard is 27, not 26.
        /// </summary>
        EditHelpCard,
        CompanyDocumentsCard,
        GlobalSearchCard
    }
}
