// Stand-in for Revenu Québec's MEV-WEB (WEB-SRM) sales-recording web service that
// 004_MevWebDriver (VeldeRa.UtilesJSON) calls. Plain HTTP on 127.0.0.1, port from the command line:
//   mono MevWebService.exe <port>
// Endpoints (POST, JSON): /enrolement, /certificats, /utilisateur, /transaction, /document.
// It checks the required headers, issues a device id for IDAPPRL 0000-0000-0000 and the device and
// service certificates, records revocations, keeps the set of users, gives out transaction and batch
// numbers, and answers errors as retourX.listErr [{id, mess, codRetour}]. State lives in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MevWebService
{
    class Program
    {
        private static readonly string[] EntetesCommunes = { "ENVIRN", "CASESSAI", "APPRLINIT", "IDAPPRL", "IDSEV", "IDVERSI", "CODCERTIF", "IDPARTN", "VERSI", "VERSIPARN" };

        private static Certificats s_Certificats;
        private static readonly Dictionary<string, string> s_CertificatsEmis = new Dictionary<string, string>(); // série -> IDAPPRL
        private static readonly HashSet<string> s_CertificatsRevoques = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> s_Utilisateurs = new HashSet<string>();
        private static int s_DernierAppareil, s_DerniereTransaction, s_DernierLot, s_DernierDocument;

        static void Main(string[] args)
        {
            int port = 0;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: MevWebService <port>");
                Environment.Exit(2);
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("MevWebService listening on http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext contexte = listener.GetContext();
                try
                {
                    Traiter(contexte);
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                    contexte.Response.Abort();
                }
            }
        }

        private static void Traiter(HttpListenerContext contexte)
        {
            HttpListenerRequest requete = contexte.Request;
            string service = requete.Url.AbsolutePath.Trim('/').Split('/').Last();
            string retour = service == "enrolement" || service == "certificats" ? "retourCertif"
                          : service == "utilisateur" ? "retourUtil"
                          : service == "transaction" ? "retourTrans"
                          : service == "document" ? "retourDoc" : null;
            if (retour == null || requete.HttpMethod != "POST")
            {
                Repondre(contexte, 404, new JObject(), service);
                return;
            }

            var erreurs = new List<string>();
            IEnumerable<string> requises = EntetesCommunes;
            if (service == "transaction")
                requises = requises.Concat(new[] { "NOTPS", "NOTVQ", "SIGNATRANSM", "EMPRCERTIFTRANSM" });
            if (service == "document")
                requises = requises.Concat(new[] { "NOTPS", "NOTVQ" });
            foreach (string entete in requises.Where(e => string.IsNullOrEmpty(requete.Headers[e])))
                erreurs.Add("L'entête " + entete + " est absente.");
            if (!(requete.ContentType ?? "").StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                erreurs.Add("Le type de contenu doit être application/json.");

            JObject document = null;
            using (var lecteur = new StreamReader(requete.InputStream, Encoding.UTF8))
            {
                try { document = JObject.Parse(lecteur.ReadToEnd()); }
                catch (JsonReaderException) { erreurs.Add("Le document Json n'est pas valide."); }
            }

            JObject reponse = null;
            if (erreurs.Count == 0)
            {
                switch (service)
                {
                    case "enrolement": reponse = Enrolement(requete, (JObject)document["reqCertif"], erreurs); break;
                    case "certificats": reponse = Certificats(requete, (JObject)document["reqCertif"], erreurs); break;
                    case "utilisateur": reponse = Utilisateur((JObject)document["reqUtil"], erreurs); break;
                    case "transaction": reponse = Transaction((JObject)document["reqTrans"], erreurs); break;
                    case "document": reponse = Document((JObject)document["reqDoc"], erreurs); break;
                }
            }
            string casEssai = requete.Headers["CASESSAI"];
            if (erreurs.Count > 0)
            {
                var listErr = new JArray(erreurs.Select((m, i) => new JObject { ["id"] = (i + 1).ToString(), ["mess"] = m, ["codRetour"] = "12" }));
                JObject contenu = new JObject { ["casEssai"] = casEssai };
                if (retour == "retourTrans")
                    contenu["retourTransActu"] = new JObject { ["listErr"] = listErr };
                else
                    contenu["listErr"] = listErr;
                Repondre(contexte, 400, new JObject { [retour] = contenu }, service);
                return;
            }
            reponse.AddFirst(new JProperty("casEssai", casEssai));
            Repondre(contexte, service == "certificats" || service == "utilisateur" ? 200 : 201, new JObject { [retour] = reponse }, service);
        }

        private static JObject Enrolement(HttpListenerRequest requete, JObject reqCertif, List<string> erreurs)
        {
            if ((string)reqCertif?["modif"] != "AJO")
            {
                erreurs.Add("Le champ modif doit être AJO pour un enrôlement.");
                return null;
            }
            string idApprl = requete.Headers["IDAPPRL"];
            if (idApprl == "0000-0000-0000")
            {
                string chiffres = (++s_DernierAppareil).ToString("D12");
                idApprl = chiffres.Substring(0, 4) + "-" + chiffres.Substring(4, 4) + "-" + chiffres.Substring(8);
            }
            return Emettre((string)reqCertif["csr"], idApprl, erreurs);
        }

        private static JObject Certificats(HttpListenerRequest requete, JObject reqCertif, List<string> erreurs)
        {
            string modif = (string)reqCertif?["modif"];
            string serie = (string)reqCertif?["noSerie"];
            if (string.IsNullOrEmpty(serie))
                erreurs.Add("Le champ noSerie est absent.");
            else if (s_CertificatsRevoques.Contains(serie))
                erreurs.Add("Le certificat " + serie + " est déjà révoqué.");
            else if (modif == "SUP")
            {
                s_CertificatsRevoques.Add(serie);
                Console.WriteLine("revoked " + serie);
                return new JObject();
            }
            else if (modif == "REM")
            {
                if (!s_CertificatsEmis.TryGetValue(serie, out string idApprl))
                    erreurs.Add("Le certificat " + serie + " est inconnu.");
                else
                {
                    JObject reponse = Emettre((string)reqCertif["csr"], idApprl, erreurs);
                    if (reponse != null)
                    {
                        s_CertificatsRevoques.Add(serie);
                        Console.WriteLine("revoked " + serie);
                    }
                    return reponse;
                }
            }
            else
                erreurs.Add("Le champ modif doit être REM ou SUP.");
            return null;
        }

        private static JObject Emettre(string csrPem, string idApprl, List<string> erreurs)
        {
            byte[] csr;
            try
            {
                string base64 = csrPem.Replace("-----BEGIN CERTIFICATE REQUEST-----", "").Replace("-----END CERTIFICATE REQUEST-----", "");
                csr = Convert.FromBase64String(base64.Replace("\\n", ""));
            }
            catch (Exception exception) when (exception is FormatException || exception is NullReferenceException)
            {
                erreurs.Add("Le champ csr n'est pas une demande de certificat PEM.");
                return null;
            }
            if (s_Certificats == null)
                s_Certificats = new Certificats();
            byte[] certificat;
            string serie;
            try
            {
                certificat = s_Certificats.EmettreDepuisCsr(csr, out serie);
            }
            catch (Exception exception) when (exception is FormatException || exception is IndexOutOfRangeException)
            {
                erreurs.Add("La demande de certificat est illisible.");
                return null;
            }
            s_CertificatsEmis[serie] = idApprl;
            Console.WriteLine("issued " + serie + " to " + idApprl);
            return new JObject
            {
                ["idApprl"] = idApprl,
                ["certif"] = MevWebService.Certificats.Pem(certificat),
                ["certifPSI"] = MevWebService.Certificats.Pem(s_Certificats.CertificatService)
            };
        }

        private static JObject Utilisateur(JObject reqUtil, List<string> erreurs)
        {
            string modif = (string)reqUtil?["modif"];
            string nom = (string)reqUtil?["nomUtil"];
            string noTPS = (string)reqUtil?["noTax"]?["noTPS"];
            string noTVQ = (string)reqUtil?["noTax"]?["noTVQ"];
            if (string.IsNullOrEmpty(nom))
                erreurs.Add("Le champ nomUtil est absent.");
            if (string.IsNullOrEmpty(noTPS) || string.IsNullOrEmpty(noTVQ))
                erreurs.Add("Les numéros noTPS et noTVQ sont requis.");
            if (erreurs.Count > 0)
                return null;
            string cle = noTPS + "|" + noTVQ + "|" + nom;
            if (modif == "AJO" && !s_Utilisateurs.Add(cle))
                erreurs.Add("L'utilisateur " + nom + " existe déjà.");
            else if (modif == "SUP" && !s_Utilisateurs.Remove(cle))
                erreurs.Add("L'utilisateur " + nom + " est inconnu.");
            else if (modif != "AJO" && modif != "SUP")
                erreurs.Add("Le champ modif doit être AJO ou SUP.");
            if (erreurs.Count > 0)
                return null;
            return new JObject { ["noTax"] = new JObject { ["noTPS"] = noTPS, ["noTVQ"] = noTVQ } };
        }

        private static JObject Transaction(JObject reqTrans, List<string> erreurs)
        {
            var actu = reqTrans?["transActu"] as JObject;
            var lot = reqTrans?["transLot"] as JArray;
            if (actu == null && (lot == null || lot.Count == 0))
                erreurs.Add("La requête ne contient ni transActu ni transLot.");
            var transactions = (lot ?? new JArray()).OfType<JObject>().ToList();
            if (actu != null)
                transactions.Add(actu);
            foreach (JObject transaction in transactions)
                foreach (string champ in new[] { "noTrans", "datTrans", "mont.TPS", "mont.TVQ", "mont.apresTax", "signa.actu", "signa.preced" })
                    if (string.IsNullOrEmpty((string)transaction.SelectToken(champ)))
                        erreurs.Add("Le champ " + champ + " est absent (noTrans " + (string)transaction["noTrans"] + ").");
            if (erreurs.Count > 0)
                return null;

            string maintenant = DateTime.Now.ToString("yyyyMMddHHmmss");
            var reponse = new JObject();
            if (actu != null)
                reponse["retourTransActu"] = new JObject
                {
                    ["noTrans"] = (string)actu["noTrans"],
                    ["psiNoTrans"] = (++s_DerniereTransaction).ToString("D10"),
                    ["psiDatTrans"] = maintenant
                };
            if (lot != null && lot.Count > 0)
                reponse["retourTransLot"] = new JObject { ["noLot"] = (++s_DernierLot).ToString("D6"), ["datLot"] = maintenant };
            return reponse;
        }

        private static JObject Document(JObject reqDoc, List<string> erreurs)
        {
            if ((string)reqDoc?["typDoc"] != "RUT")
                erreurs.Add("Le champ typDoc doit être RUT.");
            if (string.IsNullOrEmpty((string)reqDoc?["doc"]))
                erreurs.Add("Le champ doc est absent.");
            return erreurs.Count > 0 ? null : new JObject { ["noDoc"] = (++s_DernierDocument).ToString("D8") };
        }

        private static void Repondre(HttpListenerContext contexte, int statut, JObject corps, string service)
        {
            byte[] octets = Encoding.UTF8.GetBytes(corps.ToString(Formatting.None));
            contexte.Response.StatusCode = statut;
            contexte.Response.ContentType = "application/json; charset=utf-8";
            contexte.Response.ContentLength64 = octets.Length;
            contexte.Response.OutputStream.Write(octets, 0, octets.Length);
            contexte.Response.Close();
            Console.WriteLine(contexte.Request.HttpMethod + " /" + service + " -> " + statut);
        }
    }
}
