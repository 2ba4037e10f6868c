/*
 * Fixed strings and limits for this provider's web calls and status handling. CGO_ values are
 * status words, and the path members are endpoints. SAVE_TRANSACTION and TRANSACTION_REQUEST hold
 * the same path. GET_TOKEN is the only path that starts with a slash. TRANSACTION_REDEEM and
 * TRANSACTION_REFUND are names, not paths.
 */
using System;

namespace ZenmeTec.ConnectnGo.Utils.Enum;

public static class ConnectnGoConst
{
  public const string CGO_TIMED_OUT = "TIMED_OUT";
  public const string CGO_CANCELED = "CANCELED";
  public const string CGO_DENIED = "DENIED";
  public const string CGO_ACCEPTED = "ACCEPTED";
  public const string CGO_VOIDED = "VOIDED";
  public const string GET_TOKEN = "/oauth/token";
  public const string GET_WALLET_INFO = "wallet/content/";
  public const string SAVE_TRANSACTION = "wallet/transaction";
  public const string TRANSACTION_REQUEST = "wallet/transaction";
  public const string TRANSACTION_REDEEM = "TransactionRedeem";
  public const string TRANSACTION_REFUND = "TransactionRefund";
  public const string SOURCE_ID = "1000007";
  public const int TOKEN_MASK_LENGTH = 20;
  public const int UNLIMITED_MAX = 100;
  public const int MAX_CARD_NAME_LEN = 30;
  public const string DEFAULT_DISPLAY_NAME = "";
}
