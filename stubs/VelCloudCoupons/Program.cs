// Stand-in for the VelCloud coupon service MiriRen's VelCloud client (VelCloud/Client/VcProcess.cs)
// calls: GET /coupons (the valid coupons) and POST /coupons/apply {coupon, station, employeeId,
// employeeName}. It checks "Authorization: Bearer <token>" and the "Licence" header, keeps its
// coupons in memory and marks a coupon applied; an unknown code answers 404 {"error_code":"NOT_FOUND"},
// an expired one 410 {"error_code":"EXPIRED"}. Plain HTTP, or HTTPS (addressed as localhost) when a
// pfx is given:
//   mono VelCloudCoupons.exe <port> <token> <licence> [<pfx> <pfx password>]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    static class Program
    {
        class Coupon { public string Code, Description, Expiry, Plu1, Plu2, Plu1Amount, Plu2Amount; public int CardType; public bool Applied; }

        static readonly List<Coupon> Coupons = new List<Coupon>
        {
            new Coupon { Code = "SAVE5", Description = "5.00 off a meal", Expiry = "2099-12-31", CardType = 1, Plu1 = "4001", Plu1Amount = "500" },
            new Coupon { Code = "DUO2024", Description = "Two coffees", Expiry = "2099-06-30", CardType = 2, Plu1 = "2101", Plu1Amount = "175", Plu2 = "2102", Plu2Amount = "175" },
            new Coupon { Code = "SUMMER19", Description = "Summer 2019", Expiry = "2019-09-01", CardType = 1, Plu1 = "4002", Plu1Amount = "300" },
        };

        static bool Expired(Coupon c) => DateTime.ParseExact(c.Expiry, "yyyy-MM-dd", CultureInfo.InvariantCulture) < DateTime.Today;

        static JObject Json(Coupon c) => new JObject
        {
            ["code"] = c.Code, ["description"] = c.Description, ["expiry"] = c.Expiry, ["cardType"] = c.CardType,
            ["plu1"] = c.Plu1, ["plu2"] = c.Plu2, ["plu1Amount"] = c.Plu1Amount, ["plu2Amount"] = c.Plu2Amount,
        };

        static HttpReply Error(int status, string code, string message) =>
            new HttpReply(status, message, new JObject { ["error_code"] = code, ["message"] = message }.ToString(Newtonsoft.Json.Formatting.None));

        static int Main(string[] args)
        {
            if (args.Length != 3 && args.Length != 5)
            {
                Console.Error.WriteLine("usage: VelCloudCoupons.exe <port> <token> <licence> [<pfx> <pfx password>]");
                return 2;
            }
            string token = args[1], licence = args[2];
            var server = new HttpServer(int.Parse(args[0]), args.Length == 5 ? args[3] : null, args.Length == 5 ? args[4] : null, r =>
            {
                if (r.Header("Authorization") != "Bearer " + token || r.Header("Licence") != licence)
                    return Error(401, "UNAUTHORIZED", "Invalid token or licence");
                if (r.Method == "GET" && r.Path == "/coupons")
                    return new HttpReply(200, "OK", new JArray(Coupons.Where(c => !c.Applied && !Expired(c)).Select(Json)).ToString(Newtonsoft.Json.Formatting.None));
                if (r.Method == "POST" && r.Path == "/coupons/apply")
                {
                    string code = (string)JObject.Parse(r.Body)["coupon"];
                    var coupon = Coupons.FirstOrDefault(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));
                    if (coupon == null) return Error(404, "NOT_FOUND", "The coupon " + code + " does not exist");
                    if (Expired(coupon)) return Error(410, "EXPIRED", "The coupon expired on " + coupon.Expiry);
                    if (coupon.Applied) return Error(409, "APPLIED", "The coupon was already applied");
                    coupon.Applied = true;
                    return new HttpReply(200, "OK", Json(coupon).ToString(Newtonsoft.Json.Formatting.None));
                }
                return Error(404, "NOT_FOUND", "No such path");
            });
            Console.WriteLine("coupon service on " + (args.Length == 5 ? "https://localhost:" : "http://127.0.0.1:") + args[0] + "/");
            server.Run();
            return 0;
        }
    }
}
