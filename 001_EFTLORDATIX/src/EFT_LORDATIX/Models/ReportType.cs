/*
 * Lists three report kinds: detail, summary and last settlement.
 */
namespace EFT_LORDATIX.Models
{
    public enum ReportType
    {
        DETAIL_REPORT,
        SUMMARY_REPORT,
        LAST_SETTLEMENT
    }
}
