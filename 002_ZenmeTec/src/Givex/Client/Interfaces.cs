/*
 * Holds the request fields an IRequester exposes (language, transaction code, credentials, card
 * and PIN) and the Givex transaction codes.
 */
namespace ZenmeTec.Givex.Client {
    internal interface IRequester {
        string Language { get; }
        string TransactionCode { get; }
        string UserId { get; }
        string Password { get; }
        string Card { get; }
        string PIN { get; }
    }

    /// <summary>
    /// Each member's explicit value is its numeric code, so casting a member to int yields that
    /// code.
    /// </summary>
    public enum TransactionType {
        FORCED_REDEMPTION = 902,
        REGISTER = 904,
        INCREMENT = 905,
        ACTIVATE = 906,
        CANCEL = 907,
        SECURE_BALANCE = 994,
    }
}
