// Stand-in for the POS side of pay at the table: the POS hosts the tables and their checks, and
// MiriRen's pay-at-table links ask it for them and pay checks through it, one JSON request per
// pipe connection (PayAtTable on the pipe VelPayAtTable, CorePayAtTableDirect on MiriRenAtTable).
// Usage: Pos.exe table <pipe name> <seed>
//   seed: tables separated by ';', each "table=name:check/amount/tax,check/amount/tax" in cents,
//   e.g. "12=Patio:1201/4520/590,1202/3000/390;14=Bar:1401/1850/240"
// 45: the open checks of NoTable (of every table without NoTable); 46: Amount comes off the check's
// balance and Amount2 is added to its tip. Result 1 success, 3 no open check, 4 unknown table,
// 5 unknown check. It prints each request, reply and payment.
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pos
{
    class Check
    {
        public int Table, No, Balance, Tax, Tip, Payments, CardType;
        public string TableName, RefNo = "", Terminal = "", Acct = "";
    }

    static class Tables
    {
        static readonly List<Check> checks = new List<Check>();

        public static int Serve(string pipe, string seed)
        {
            foreach (string table in seed.Split(';'))
            {
                string[] head = table.Split(':');
                string[] number = head[0].Split('=');
                foreach (string check in head[1].Split(','))
                {
                    int[] v = check.Split('/').Select(int.Parse).ToArray();
                    checks.Add(new Check { Table = int.Parse(number[0]), TableName = number[1], No = v[0], Balance = v[1], Tax = v[2] });
                }
            }
            Console.WriteLine("serving " + pipe + " with " + checks.Count + " checks");
            while (true)
            {
                var server = new NamedPipeServerStream(pipe, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                server.WaitForConnection();
                new Thread(() => Answer(server)).Start();
            }
        }

        static void Answer(NamedPipeServerStream server)
        {
            using (server)
            {
                var buffer = new byte[65536];
                int n = server.Read(buffer, 0, buffer.Length);
                string line = Encoding.UTF8.GetString(buffer, 0, n);
                Console.WriteLine("request: " + line.Replace("\n", ""));
                var request = JObject.Parse(line);
                string reply;
                lock (checks)
                    reply = JsonConvert.SerializeObject(Reply(request));
                Console.WriteLine("reply: " + reply);
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                server.Write(bytes, 0, bytes.Length);
                server.Flush();
            }
        }

        static int Int(JToken token)
        {
            int value;
            int.TryParse((string)token, out value);
            return value;
        }

        static JObject Reply(JObject request)
        {
            int type = Int(request["TransactionType"]), table = Int(request["NoTable"]), no = Int(request["NoCheck"]);
            var reply = new JObject
            {
                ["Id"] = Int(request["Id"]), ["TransactionType"] = type, ["NoSerial"] = request["NoSerial"],
                ["NoServer"] = Int(request["NoServer"]), ["NoTable"] = table, ["NoCheck"] = no, ["PosVersion"] = "1",
            };
            if (table != 0 && !checks.Any(c => c.Table == table))
                return Result(reply, 4);
            if (type == 45)
            {
                var open = checks.Where(c => (table == 0 || c.Table == table) && c.Balance > 0).ToList();
                reply["Checks"] = new JArray(open.Select(c => new JObject
                {
                    ["NoTable"] = c.Table, ["TableName"] = c.TableName, ["NoCheck"] = c.No, ["Amount"] = c.Balance,
                    ["TaxAmount"] = c.Tax, ["RefNo"] = c.RefNo, ["TerminalSerialNumber"] = c.Terminal,
                    ["CardNumber"] = c.Acct, ["CardType"] = c.CardType, ["PaymentNumber"] = c.Payments,
                }));
                return Result(reply, open.Count == 0 ? 3 : 1);
            }
            var paid = checks.FirstOrDefault(c => c.Table == table && c.No == no);
            if (paid == null)
                return Result(reply, 5);
            int amount = Int(request["Amount"]), tip = Int(request["Amount2"]);
            paid.Balance -= amount;
            paid.Tip += tip;
            paid.Payments++;
            paid.CardType = Int(request["CardBrand"]);
            paid.RefNo = (string)request["RefNo"] ?? "";
            paid.Acct = (string)request["Acct"] ?? "";
            paid.Terminal = (string)request["NoSerial"] ?? "";
            Console.WriteLine("payment: table " + table + " check " + no + " amount " + amount + " tip " + tip + " card " + paid.CardType +
                              " balance " + paid.Balance + " tips " + paid.Tip);
            return Result(reply, 1);
        }

        static JObject Result(JObject reply, int result)
        {
            reply["Result"] = result;
            return reply;
        }
    }
}
