/*
 * Builds a full and a short customer receipt for a Spendgo account from the balance and
 * member-lookup replies. Text is in French or English, and each section appears only when its
 * request flag is 1. Both receipts come from one builder function; the short one skips the title
 * and some blank lines.
 */
using System;
using static ZenmeTec.EftProcessTools;
using static ZenmeTec.EftProcessTools.TaggedReceiptBuilder;

namespace ZenmeTec.Spendgo.Client
{
    internal class ReceiptBuilder
    {
        internal static void BuildReceipts(IVelbeTecRequest req, IVelbeTecResponse resp, string phone, LoySpendgoBalance.FoundResponseBody foundResp, LoySpendgoFindMember.FoundResponseBody statusResp)
        {
            // Picks English when Language is 1 and French for any other value.
            Func<string, string, string> L = (fr, en) => req.Language == 1 ? en : fr;

            Func<bool, TaggedReceiptBuilder> makeReceipt = (small) =>
            {
                var b = new TaggedReceiptBuilder();
                if (!small)
                {
                    b.AddCenter(L("INFO COMPTE", "ACCOUNT INFO"), ReceiptPartSize.LARGE);
                    b.AddEmptyLine();
                }
                b.AddLeftRight(L("DATE/HEURE: ", "DATE/TIME: "), $"{DateCourante()} {HeureCourante()}");
                // Replaces the first six characters with six asterisks and keeps the rest, so
                // "5551234567" prints as "******4567". phone must have at least six characters or
                // Substring throws.
                var phoneRedacted = new string('*', 6) + phone.Substring(6);
                b.AddLeftRight(L("COMPTE: ", "ACCOUNT: "), phoneRedacted);

                if (req.LOY_RegistrationStatus == 1)
                {
                    // The status line appears only when registration status is on and the member
                    // lookup returned an id; statusResp may be null.
                    if (!String.IsNullOrEmpty(statusResp?.Id))
                    {
                        var status = statusResp.Status.ProfileStatusFromSpendgoStatus(statusResp.LinkedToAccount);
                        b.AddLeftRight(L("STATUT: ", "STATUS: "), status.ToSpendgoDisplayString((LanvaliaEftCardLanguage)req.Language));
                    }
                }
                if (!small) { b.AddEmptyLine(); }

                if (req.LOY_PtsTotal == 1 || req.LOY_PtsAvailable == 1)
                {
                    // The "0.##" format drops trailing zeros, so 12.50 prints as "12.5" and 3
                    // prints as "3".
                    b.AddLeftRight($"{foundResp.Units.ToUpperInvariant()}: ", foundResp.Quantity.ToString("0.##"));
                }

                b.AddEmptyLine();

                if (req.LOY_RewardAvailable == 1)
                {
                    foreach (var item in foundResp.Rewards)
                    {
                        b.AddCenter(item.Label, ReceiptPartSize.NORMAL);
                        b.AddLeftRight(L("QTE: ", "QTY: "), item.Quantity.ToString("0.##"));
                        if (item.Points != 0)
                        {
                            b.AddLeftRight(L("COUT: ", "COST: "), $"{item.Points:0.##} {foundResp.Units}");
                        }
                        if (item.Value != 0)
                        {
                            // A reward's value appears only when it is non-zero and a dollar flag
                            // is on. It is shown as an approximate amount with two decimals, so 5
                            // becomes "~5.00" followed by the currency.
                            if (req.LOY_PtsTotalDollars == 1 || req.LOY_PtsAvailableDollars == 1)
                            {
                                b.AddLeftRight(L("VALEUR: ", "VALUE: "), $"~{item.Value:0.00} {item.Currency}");
                            }
                        }
                        if (!String.IsNullOrEmpty(item.NextExpiresOn) && req.LOY_RewardExpiry == 1)
                        {
                            b.AddLeftRight(L("EXPIRATION: ", "EXPIRY: "), item.NextExpiresOn);
                        }
                        b.AddEmptyLine();
                    }
                }

                return b;
            };

            resp.TaggedCustomerReceipt = makeReceipt(false).ToJson();
            resp.TaggedCustomerShortReceipt = makeReceipt(true).ToJson();
        }
    }
}
