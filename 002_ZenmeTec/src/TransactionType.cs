namespace ZenmeTec
{
    /// <summary>
    /// request.TransactionType numbers as EftMonerisCloudCANProcess (mixed case) and
    /// EftPayFactoUSAProcess (upper case) name them; both sets are LanvaliaEftTypeTransaction wire
    /// values (1 purchase, 2 refund, 5 pre-auth, 6 completion, 13 close batch, 18 reset/init,
    /// 19 state/ping, 24 void, 29 void refund, 76/77 pair/unpair, 81 tip adjust, 87 pre-auth
    /// adjust). SALE_POS, PRE_AUTH_POS and COMPLETE_POS (original types of transactions made on the
    /// POS side) have no wire value of their own in the code and get distinct numbers.
    /// </summary>
    public enum TransactionType
    {
        Sale = 1,
        Refund = 2,
        BatchClose = 13,
        Init = 18,
        Diag = 19,
        VoidSale = 24,
        Pair = 76,
        Unpair = 77,

        SALE = 1,
        RETURN = 2,
        PRE_AUTH = 5,
        COMPLETE = 6,
        CLOSE_BATCH = 13,
        TEST = 19,
        VOID = 24,
        WITH = 29,
        ADJUST_TIP = 81,
        ADJUST_PRE_AUTH = 87,
        SALE_POS = 101,
        PRE_AUTH_POS = 105,
        COMPLETE_POS = 106
    }
}
