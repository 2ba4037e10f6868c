// DataCandy stand-in, loyalty part (PRG=loy and the sys profile calls, and the e-loyalty virtual card).
using System.Collections.Generic;

namespace GiftLoyalty
{
    partial class DataCandy
    {
        void SeedLoyalty(IEnumerable<string> args) { }

        string Loyalty(HttpRequest r, bool fr) => Fail(fr, 99, "Unknown transaction", "Transaction inconnue");

        string VirtualCard(HttpRequest r) => "error";
    }
}
