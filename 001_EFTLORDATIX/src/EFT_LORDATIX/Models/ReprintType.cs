/*
 * Lists three reprint selectors: by invoice, by sequence, or the last transaction.
 */
namespace EFT_LORDATIX.Models
{
    public enum ReprintType
    {
        INVOICE,
        SEQUENCE,
        LAST_TRANSACTION
    };
}
