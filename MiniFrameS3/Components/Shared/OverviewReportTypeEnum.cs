/*
 * Eleven report values, each matching an AppModuleTypeEnum member with a Card suffix; their
 * integer values differ.
 */
namespace MiniFrameS3.Components.Shared
{
    public enum OverviewReportTypeEnum
    {
        SalesReport,
        CompanyProfit,
        TurnoverCustomers,
        Debtors,
        Creditors,
        InvoicesDue,
        CashBankState,
        GlobalAction,
        SalesCompanyProducts,
        CompanyDocuments,
        GlobalSearch
    }
}
