using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;

namespace MonadTasks
{
    /// <summary>
    /// Exchange POX Autodiscover client: asks an Autodiscover service for the settings of one mailbox
    /// and returns them keyed by AutoDiscoveryStrings.
    /// </summary>
    public class AutodiscoverRequest
    {
        private const string RequestSchema = "http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006";
        private const string ResponseSchema = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a";

        private string m_EmailAddress;
        private NetworkCredential m_Credentials;
        private TraceLog trc = null;

        public AutodiscoverRequest(string EmailAddress, NetworkCredential Credentials)
        {
            m_EmailAddress = EmailAddress;
            m_Credentials = Credentials;
        }

        public void SetTrace(TraceLog temptrc)
        {
            trc = temptrc;
        }

        /// <summary>
        /// tries the standard Autodiscover URLs of the mailbox's domain in order; returns the first answer.
        /// The plain HTTP URL only tells where to go: it is asked without credentials, and only a redirect to HTTPS is followed
        /// </summary>
        public Dictionary<string, string> DoAutodiscover()
        {
            string funName = "AutodiscoverRequest::DoAutodiscover";
            Trace(5, 258, funName);
            Dictionary<string, string> settings = new Dictionary<string, string>();
            string domain = m_EmailAddress.Substring(m_EmailAddress.IndexOf('@') + 1);
            string[] urls = new string[]
            {
                "https://" + domain + "/autodiscover/autodiscover.xml",
                "https://autodiscover." + domain + "/autodiscover/autodiscover.xml",
                "http://autodiscover." + domain + "/autodiscover/autodiscover.xml",
            };

            foreach (string url in urls)
            {
                settings = url.StartsWith("https://") ? TryAutodiscoverUrl(url) : TryRedirectUrl(url);
                if (settings.Count != 0)
                {
                    break;
                }
            }
            Trace(5, 4098, funName);
            return settings;
        }

        /// <summary>
        /// posts the request for the mailbox to one Autodiscover URL; an empty dictionary when it gives no answer
        /// </summary>
        public Dictionary<string, string> TryAutodiscoverUrl(string url)
        {
            string funName = "AutodiscoverRequest::TryAutodiscoverUrl";
            Trace(5, 258, funName);
            Dictionary<string, string> settings = new Dictionary<string, string>();
            XNamespace req = RequestSchema;
            XDocument request = new XDocument(
                new XElement(req + "Autodiscover",
                    new XElement(req + "Request",
                        new XElement(req + "EMailAddress", m_EmailAddress),
                        new XElement(req + "AcceptableResponseSchema", ResponseSchema))));

            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                handler.Credentials = m_Credentials;
                using (HttpClient client = new HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    StringContent content = new StringContent(request.ToString(), Encoding.UTF8, "text/xml");
                    HttpResponseMessage response = client.PostAsync(url, content).GetAwaiter().GetResult();
                    Trace(4, 2, "Autodiscover {0} answered {1}", url, (int)response.StatusCode);
                    if (!response.IsSuccessStatusCode)
                    {
                        goto ExitTryAutodiscoverUrl;
                    }
                    ReadSettings(XDocument.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()), settings);
                }
            }
            catch (Exception e)
            {
                Trace(1, 2, "Autodiscover {0} failed: {1}", url, e.Message);
            }

        ExitTryAutodiscoverUrl:
            Trace(5, 4098, funName);
            return settings;
        }

        /// <summary>
        /// an unauthenticated GET of the URL; the answer of the HTTPS URL it redirects to, else an empty dictionary
        /// </summary>
        private Dictionary<string, string> TryRedirectUrl(string url)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                handler.AllowAutoRedirect = false;
                using (HttpClient client = new HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    HttpResponseMessage response = client.GetAsync(url).GetAwaiter().GetResult();
                    Uri location = response.Headers.Location;
                    Trace(4, 2, "Autodiscover {0} answered {1} {2}", url, (int)response.StatusCode, location);
                    if (location != null && location.IsAbsoluteUri && location.Scheme == Uri.UriSchemeHttps)
                    {
                        settings = TryAutodiscoverUrl(location.AbsoluteUri);
                    }
                }
            }
            catch (Exception e)
            {
                Trace(1, 2, "Autodiscover {0} failed: {1}", url, e.Message);
            }
            return settings;
        }

        private void ReadSettings(XDocument response, Dictionary<string, string> settings)
        {
            XNamespace res = ResponseSchema;
            foreach (XElement displayName in response.Descendants(res + "DisplayName"))
            {
                settings[AutoDiscoveryStrings.MailBoxAliasName] = displayName.Value;
                break;
            }

            foreach (XElement protocol in response.Descendants(res + "Protocol"))
            {
                string type = (string)protocol.Element(res + "Type");
                if (type == "EXCH")
                {
                    AddSetting(protocol, res + "Server", AutoDiscoveryStrings.PersonalizedMailBoxServerName, settings);
                    AddSetting(protocol, res + "AuthPackage", AutoDiscoveryStrings.RpcAuthenticationMethod, settings);
                }
                else if (type == "EXPR")
                {
                    AddSetting(protocol, res + "Server", AutoDiscoveryStrings.RpcServerName, settings);
                    AddSetting(protocol, res + "AuthPackage", AutoDiscoveryStrings.RpcHttpAuthenticationMethod, settings);
                    AddSetting(protocol, res + "SSL", AutoDiscoveryStrings.RpcProxyServerSSLFlag, settings);
                    AddSetting(protocol, res + "CertPrincipalName", AutoDiscoveryStrings.RpcProxyServerPrinicipleFlag, settings);
                }
            }
        }

        private static void AddSetting(XElement protocol, XName name, string key, Dictionary<string, string> settings)
        {
            XElement element = protocol.Element(name);
            if (element != null)
            {
                settings[key] = element.Value;
            }
        }

        private void Trace(int nLevel, int nFlag, string format, params object[] Params)
        {
            if (trc != null)
            {
                trc.Trace(nLevel, nFlag, format, Params);
            }
        }
    }
}
