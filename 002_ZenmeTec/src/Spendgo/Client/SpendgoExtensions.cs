/*
 * Mapping helpers between this program's enums and the loyalty service's strings. One gives a
 * display label for a profile status, and another names an order's fulfilment mode. A third
 * converts an internal order status to the service's status word. The last parses the service's
 * member status, case-insensitively, into a profile status, using the linked flag to separate
 * local accounts from external ones.
 */
using System;

namespace ZenmeTec.Spendgo.Client
{
    internal static class SpendgoExtensions
    {
        public static string ToSpendgoDisplayString( this ProfileList.ProfileStatusT t, LanvaliaEftCardLanguage lang )
        {
            // For every case except External, both language branches return the same text.
            switch( t )
            {
                case ProfileList.ProfileStatusT.PendingActivation:
                    return (lang == LanvaliaEftCardLanguage.English) ?
                        "Verif. courriel" :
                        "Verif. courriel";

                case ProfileList.ProfileStatusT.Starter:
                    return (lang == LanvaliaEftCardLanguage.English) ?
                        "Non activé" :
                        "Non activé";

                case ProfileList.ProfileStatusT.Activated:
                    return (lang == LanvaliaEftCardLanguage.English) ?
                        "Activé" :
                        "Activé";

                case ProfileList.ProfileStatusT.External:
                    return (lang == LanvaliaEftCardLanguage.English) ?
                        "Not linked" :
                        "Non lié";

                case ProfileList.ProfileStatusT.Undefined:
                case ProfileList.ProfileStatusT.Closed:
                // Undefined, Closed and any unlisted value share the same label.
                default:
                    return (lang == LanvaliaEftCardLanguage.English) ?
                        "Inconnu" :
                        "Inconnu";
            }
        }

        /// <summary>
        /// TakeOut and QueueLane both map to "pickup", Delivery to "delivery", and every other
        /// value, unlisted ones included, to "onsite".
        /// </summary>
        public static string ToRendition( this OrderDetails.OrderType t )
        {
            switch( t )
            {
                case OrderDetails.OrderType.TakeOut:
                case OrderDetails.OrderType.QueueLane: return "pickup"  ;
                case OrderDetails.OrderType.Delivery : return "delivery";
                default                              : return "onsite"  ;
            }
        }

        /// <summary>
        /// The default label may come first in a C# switch; any status not listed, e.g. a newly
        /// opened order, yields "checkout".
        /// </summary>
        public static string ToSpendgoStatus( this OrderDetails.StatusT t )
        {
            switch( t )
            {
                default                          : return "checkout"  ;
                case OrderDetails.StatusT.Paid     : return "billed"    ;
                case OrderDetails.StatusT.Completed: return "completed" ;
                // In-progress and finished states share one word: Refunding and Refunded both map
                // to "refunded", and all four void states map to "voided".
                case OrderDetails.StatusT.Refunding:
                case OrderDetails.StatusT.Refunded : return "refunded"  ;
                case OrderDetails.StatusT.Voiding            :
                case OrderDetails.StatusT.Voided             :
                case OrderDetails.StatusT.VoidingRefund      :
                case OrderDetails.StatusT.VoidedRefund       : return "voided"    ;
            }
        }

        public static ProfileList.ProfileStatusT ProfileStatusFromSpendgoStatus( this string s, bool linked )
        {
            // Calling ToLowerInvariant on a null string throws NullReferenceException, so s must
            // be non-null. Lowercasing makes "StarterAccount" match "starteraccount".
            switch( s.ToLowerInvariant() )
            {
                case "notfound":
                case "invalidemail":
                    return ProfileList.ProfileStatusT.Undefined;

                case "waitingemailverification":
                case "waitingforemailvalidation":
                    return ProfileList.ProfileStatusT.PendingActivation;

                // The linked flag matters only for starter and activated statuses; e.g.
                // "Registered" with linked false gives External.
                case "starter":
                case "starteraccount":
                    return linked ? ProfileList.ProfileStatusT.Starter : ProfileList.ProfileStatusT.External;

                case "activated":
                case "registered":
                    return linked ? ProfileList.ProfileStatusT.Activated : ProfileList.ProfileStatusT.External;
            }

            // Any unrecognised status string maps to Undefined, the same as "notfound".
            return ProfileList.ProfileStatusT.Undefined;
        }
    }
}
