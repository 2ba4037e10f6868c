// Stands in for the Spendgo loyalty service MiriRen's Spendgo client calls (/api/v1/member/status,
// /loyalty/accounts/...; JSON). Served by LoyaltyServices.exe (see Program.cs). Every call must carry
// X-Class-Key and X-Class-Signature = base64(HMAC-SHA256(base64-decoded secret, path?query + body)),
// else 401. A dollar of subtotal (less discount) earns one point; rewards cost points.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class Spendgo
    {
        public const string AccountKey = "sg-account-314";
        public const string Secret = "c3BlbmRnby1obWFjLXNlY3JldC1mb3ItdGVzdHM=";

        class Member { public string Id, Phone, Email, Status; public bool Linked; public decimal Points; }
        class Reward { public string Id, Label, Expires; public decimal Points, Value; }
        class Order { public string Member, OrderId; public decimal Earned, Removed, RewardPoints; public bool Voided; }

        readonly List<Member> members = new List<Member>
        {
            new Member { Id = "sg-1001", Phone = "5145550001", Email = "ana@example.com", Status = "activated", Linked = true, Points = 120 },
            new Member { Id = "sg-1002", Phone = "5145550002", Email = "bob@example.com", Status = "waitingemailverification", Linked = true, Points = 40 },
            new Member { Id = "sg-1003", Phone = "5145550003", Email = "cy@example.com", Status = "starter", Linked = false, Points = 0 },
        };
        readonly Dictionary<string, Reward[]> rewardsByStore = new Dictionary<string, Reward[]>
        {
            ["store-12"] = new[]
            {
                new Reward { Id = "rw-coffee", Label = "Free coffee", Points = 50, Value = 2.50m, Expires = "2027-06-30" },
                new Reward { Id = "rw-meal", Label = "Free meal", Points = 200, Value = 12.00m, Expires = "2027-12-31" },
            },
            ["store-99"] = new[] { new Reward { Id = "rw-muffin", Label = "Free muffin", Points = 30, Value = 1.75m } },
        };
        readonly Dictionary<string, Order> orders = new Dictionary<string, Order>();   // by transaction id
        int nextMember = 2001, nextTransaction = 5001;

        public bool Serves(string path) => path == "/api/v1/member/status" || path.StartsWith("/loyalty/accounts");

        static HttpReply Error(int code, string message) =>
            new HttpReply(code, message, new JObject { ["code"] = code, ["message"] = message, ["status"] = "error" }.ToString(Newtonsoft.Json.Formatting.None));

        static HttpReply Ok(JToken body) => new HttpReply(200, "OK", body.ToString(Newtonsoft.Json.Formatting.None));

        public HttpReply Handle(HttpRequestData r)
        {
            using (var hmac = new HMACSHA256(Convert.FromBase64String(Secret)))
            {
                byte[] signed = Encoding.UTF8.GetBytes(r.Target).Concat(r.RawBody).ToArray();
                if (r.Header("X-Class-Key") != AccountKey || r.Header("X-Class-Signature") != Convert.ToBase64String(hmac.ComputeHash(signed)))
                    return Error(401, "Invalid key or signature");
            }
            var body = r.RawBody.Length > 0 ? JObject.Parse(r.Body) : new JObject();
            if (r.Path == "/api/v1/member/status")
            {
                var m = members.FirstOrDefault(x => (body["phone"] != null && x.Phone == (string)body["phone"]) || (body["email"] != null && x.Email == (string)body["email"]));
                return Ok(m == null ? new JObject { ["status"] = "notfound", ["linked_to_account"] = false }
                                    : new JObject { ["id"] = m.Id, ["status"] = m.Status, ["linked_to_account"] = m.Linked });
            }
            if (r.Path == "/loyalty/accounts")
            {
                string phone = (string)body["customer"]?["phone"];
                if (string.IsNullOrEmpty(phone)) return Error(422, "A phone number is required");
                var m = members.FirstOrDefault(x => x.Phone == phone);
                if (m == null)
                    members.Add(m = new Member { Id = "sg-" + nextMember++, Phone = phone, Status = "starter", Linked = true });
                return Ok(new JObject { ["id"] = m.Id, ["status"] = m.Status, ["loyalty_status"] = m.Status == "activated" ? "member" : "starter" });
            }
            string[] parts = r.Path.Split('/');     // "", loyalty, accounts, {id}, ...
            string id = parts[3], what = string.Join("/", parts.Skip(4));
            if (id == "guest" && what == "orders")
                return PostOrder(null, body);
            var member = members.FirstOrDefault(x => x.Id == id);
            if (member == null) return Error(404, "Account not found");
            switch (r.Method + " " + what)
            {
                case "GET balance":
                    return Ok(new JObject
                    {
                        ["quantity"] = member.Points, ["spend_threshold"] = rewardsByStore.Values.SelectMany(x => x).Min(x => x.Points),
                        ["units"] = "points", ["label"] = "Points",
                        ["rewards"] = Rewards(member, rewardsByStore.Values.SelectMany(x => x)),
                    });
                case "GET rewards":
                    return Ok(new JObject { ["rewards"] = Rewards(member, rewardsByStore.TryGetValue(r.QueryValue("store") ?? "", out var list) ? list : new Reward[0]) });
                case "POST orders/rewards":
                    {
                        var list2 = rewardsByStore.TryGetValue((string)body["vendor"] ?? "", out var l) ? l : new Reward[0];
                        return Ok(new JObject { ["rewards"] = Rewards(member, list2.Where(x => x.Value <= (decimal)body["subtotal"])) });
                    }
                case "POST orders":
                    return PostOrder(member, body);
            }
            return Error(404, "Not found");
        }

        static JArray Rewards(Member m, IEnumerable<Reward> list) => new JArray(list.Where(x => m.Points >= x.Points).Select(x => new JObject
        {
            ["id"] = x.Id, ["label"] = x.Label, ["currency"] = "CAD", ["value"] = x.Value, ["points"] = x.Points,
            ["quantity"] = Math.Floor(m.Points / x.Points), ["next_expires_on"] = x.Expires,
        }));

        HttpReply Transaction(string id, decimal discount, string status, string message) =>
            Ok(new JObject { ["transaction"] = new JObject { ["id"] = id, ["discount"] = discount, ["status"] = status, ["message"] = message } });

        HttpReply PostOrder(Member m, JObject order)
        {
            string status = (string)order["status"];
            decimal subtotal = (decimal)order["subtotal"], discount = (decimal)order["discount"];
            string orderId = (string)order["id"];
            if (status == "refunded" || status == "voided")
            {
                if (!orders.TryGetValue((string)order["transaction"] ?? "", out var original) || original.Member != m?.Id)
                    return Error(404, "Transaction not found");
                if (original.Voided) return Error(422, "Transaction already voided");
                decimal removed;
                if (status == "voided")
                {
                    original.Voided = true;
                    removed = original.Earned - original.Removed;
                    if (m != null) m.Points += original.RewardPoints - removed;
                }
                else
                {
                    removed = Math.Min(Math.Floor(Math.Abs(subtotal)), original.Earned - original.Removed);
                    original.Removed += removed;
                    if (m != null) m.Points -= removed;
                }
                string reversal = "T" + nextTransaction++;
                orders[reversal] = new Order { Member = m?.Id, OrderId = orderId };
                return Transaction(reversal, 0, status, m == null ? "Guest order " + status : removed + " points removed, balance " + m.Points);
            }
            var existing = orders.FirstOrDefault(x => x.Value.OrderId == orderId && orderId != null && !x.Value.Voided && x.Value.Member == m?.Id);
            if (existing.Value != null)
                return Transaction(existing.Key, 0, status, "Order already recorded");
            decimal rewardPoints = 0, rewardValue = 0;
            foreach (var used in (JArray)order["basket"]?["rewards"] ?? new JArray())
            {
                var reward = rewardsByStore.Values.SelectMany(x => x).FirstOrDefault(x => x.Id == (string)used["id"]);
                if (reward == null) return Error(422, "Unknown reward " + (string)used["id"]);
                rewardPoints += reward.Points;
                rewardValue += (decimal)used["discount"];
            }
            if (m == null && rewardPoints > 0) return Error(422, "A guest cannot redeem rewards");
            if (m != null && rewardPoints > m.Points) return Error(422, "Not enough points for the rewards");
            decimal earned = m == null ? 0 : Math.Max(0, Math.Floor(subtotal - discount));
            if (m != null) m.Points += earned - rewardPoints;
            string txn = "T" + nextTransaction++;
            orders[txn] = new Order { Member = m?.Id, OrderId = orderId, Earned = earned, RewardPoints = rewardPoints };
            return Transaction(txn, rewardValue, status, m == null ? "Guest order recorded" : earned + " points earned, balance " + m.Points);
        }
    }
}
