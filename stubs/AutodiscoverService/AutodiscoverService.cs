// Stand-in for the Exchange Autodiscover service (a Client Access server's POX Autodiscover endpoint):
// answers Outlook Autodiscover requests (request schema .../outlook/requestschema/2006, response schema
// .../outlook/responseschema/2006a) for the mailboxes of the JSON organisation named by EXCHANGE_STANDIN_ORG,
// with the EXCH and EXPR (Outlook Anywhere) settings of the mailbox's server. Listens on the loopback only.
// Usage: AutodiscoverService <port>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Xml.Linq;

namespace ExchangeStandIn
{
    public static class AutodiscoverService
    {
        static readonly XNamespace Envelope = "http://schemas.microsoft.com/exchange/autodiscover/responseschema/2006";
        static readonly XNamespace Request = "http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006";
        static readonly XNamespace Outlook = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a";

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("Autodiscover service on http://127.0.0.1:{0}/autodiscover/autodiscover.xml (Ctrl+C ends it)", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        // starts answering on http://127.0.0.1:<port>/ and http://localhost:<port>/; Stop() the listener to end it
        public static HttpListener Start(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Answer(context);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        static void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            if (!context.Request.Url.AbsolutePath.Equals("/autodiscover/autodiscover.xml", StringComparison.OrdinalIgnoreCase))
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }

            XElement answer;
            try
            {
                XElement request = XDocument.Load(context.Request.InputStream).Root.Element(Request + "Request");
                string schema = (string)request.Element(Request + "AcceptableResponseSchema");
                string address = (string)request.Element(Request + "EMailAddress");
                answer = address == null ? Error("600", "Invalid Request")
                    : schema != Outlook.NamespaceName ? Error("601", "Provider is not available")
                    : Settings(address) ?? Error("500", "The email address can't be found.");
            }
            catch (System.Xml.XmlException)
            {
                answer = Error("600", "Invalid Request");
            }

            byte[] body = Encoding.UTF8.GetBytes(new XDocument(new XElement(Envelope + "Autodiscover", answer)).ToString());
            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        // the settings of the organisation's mailbox with that address; null when it holds none
        static XElement Settings(string address)
        {
            JsonNode org = JsonNode.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("EXCHANGE_STANDIN_ORG")));
            foreach (JsonNode mailbox in org["Mailboxes"].AsArray())
            {
                if (!string.Equals((string)mailbox["UserPrincipalName"], address, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (JsonNode server in org["Servers"].AsArray())
                {
                    if ((string)server["Name"] != (string)mailbox["ServerName"])
                    {
                        continue;
                    }
                    JsonNode outlookAnywhere = server["OutlookAnywhere"];
                    return new XElement(Outlook + "Response",
                        new XElement(Outlook + "User",
                            new XElement(Outlook + "DisplayName", (string)mailbox["DisplayName"]),
                            new XElement(Outlook + "AutoDiscoverSMTPAddress", address)),
                        new XElement(Outlook + "Account",
                            new XElement(Outlook + "AccountType", "email"),
                            new XElement(Outlook + "Action", "settings"),
                            new XElement(Outlook + "Protocol",
                                new XElement(Outlook + "Type", "EXCH"),
                                new XElement(Outlook + "Server", (string)mailbox["MailboxGuid"] + "@" + (string)server["Domain"]),
                                new XElement(Outlook + "AuthPackage", (string)server["RpcAuthPackage"])),
                            outlookAnywhere == null ? null : new XElement(Outlook + "Protocol",
                                new XElement(Outlook + "Type", "EXPR"),
                                new XElement(Outlook + "Server", (string)outlookAnywhere["ExternalHostname"]),
                                new XElement(Outlook + "SSL", (string)outlookAnywhere["SSL"]),
                                new XElement(Outlook + "AuthPackage", (string)outlookAnywhere["ClientAuthenticationMethod"]),
                                new XElement(Outlook + "CertPrincipalName", (string)outlookAnywhere["CertPrincipalName"]))));
                }
            }
            return null;
        }

        static XElement Error(string code, string message)
        {
            return new XElement(Envelope + "Response",
                new XElement(Envelope + "Error",
                    new XAttribute("Time", DateTime.Now.ToString("HH:mm:ss.fffffff")),
                    new XAttribute("Id", Environment.ProcessId.ToString()),
                    new XElement(Envelope + "ErrorCode", code),
                    new XElement(Envelope + "Message", message),
                    new XElement(Envelope + "DebugData")));
        }
    }
}
