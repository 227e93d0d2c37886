/*
 * Resolves the Exchange connection settings for one domain account and copies them into a
 * CExchangeDiscoveryInfo for a COM caller. AutoDiscoveryInit stores the domain, user and password
 * and looks up the account's mailbox address in the directory, and GetExchangeServerSetting later
 * reuses those same stored fields as network credentials. The autodiscover endpoint comes first
 * from a local AutoDiscovery.xml, then from the PowerShell-based MWInvoke query, and only when
 * both give nothing does AutodiscoverRequest search on its own. The returned name/value dictionary
 * is then translated into a display name, a mailbox value, a proxy server name and numeric
 * authentication and proxy flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Net;

using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.AccountManagement;


namespace MonadTasks
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through IMWAutoDiscovery,
    /// and the fixed Guid gives it a stable class identifier.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("D8ADFDA7-F821-456E-9E29-EFCEEF9F26AF")]
    public class ExchangeAutoDiscovery : IMWAutoDiscovery
    {
        /// <summary>
        /// Trace sink shared by every method. It is built in AutoDiscoveryInit and can be replaced
        /// through SetTrace. GetExchangeServerSetting calls it directly, so one of those two must
        /// have run first.
        /// </summary>
        TraceLog trc = null;
        /// <summary>
        /// Written only by SetTraceObject and read only when AutoDiscoveryInit builds trc, so it
        /// must be supplied before that call to have any effect.
        /// </summary>
        EXCHTRACELib.ITrace m_ITrace = null;//bug 388678
        string m_DomainName;
        string m_UserName;
        /// <summary>
        /// Kept for the object's lifetime because the directory lookup, the PowerShell init and the
        /// NetworkCredential all need it again.
        /// </summary>
        string m_Password;
        string m_EmailAdress;


        /// <summary>
        /// Returns 0 on success, or ERROR_MISC_INVLID_PARAM when no mailbox address is found. The
        /// credentials stay stored in either case.
        /// </summary>
        public Int32 AutoDiscoveryInit([MarshalAs(UnmanagedType.LPWStr)]string DomainName, [MarshalAs(UnmanagedType.LPWStr)]string UserName, [MarshalAs(UnmanagedType.LPWStr)]String UserPass)
        {
            Int32 retval = 0; //ERROR_SUCCESS

            m_DomainName = DomainName;
            m_UserName = UserName;
            m_Password = UserPass;
            // Runs before trc is created, so the three fields above must already be set. An
            // exception from the directory lookup is not caught here and reaches the caller.
            m_EmailAdress = this.GetEmailFromUserName();

            // Creating a new TraceLog here discards any log given earlier through SetTrace. To
            // override it, call SetTrace after this method.
            trc = new TraceLog(m_ITrace);  //bug 388678
            if (m_EmailAdress == null)
            {
                trc.Trace(1,(int) ExchangeLogTypes.ExchSrchrCategoryConstants.EXCH_SRCH_CAT_AUTODISCOVERY, "Could not find EmailAdress for user %s {0}", m_UserName);
                retval = (int) ExchangeLogTypes.AD_MiscError.ERROR_MISC_INVLID_PARAM;
            }


            return retval;
        }
        /*
        Bug 388678
        */
        public Int32 SetTraceObject(EXCHTRACELib.ITrace iTrace)
        {
            m_ITrace = iTrace;
            return 0;
        }
        /*End Bug 388678*/



        /// <summary>
        /// takes a parent element and descendant element name to search.  Returns first
        /// occurance of descendant element using depth first search algorithm
        /// </summary>
        /// <param name="parentElement">Element that is the parent of descendant</param>
        /// <param name="descendantName">name of desired descendant</param>
        /// <returns>descendant element</returns>
        private XElement FindFirstDescendant(XDocument parentElement, String descendantName)
        {
            // Descendants yields matches in document order, so the first element is the earliest
            // match at any depth.
            var descendants = from descendant in parentElement.Descendants(descendantName)
                              select descendant;

            foreach (var descendant in descendants)
            {
                return descendant;
            }

            // Returning null means the element is absent, and the caller then treats the file as
            // giving no URL.
            return null;
        }


        /*
        Bug 388678
        */
        public Int32 GetExchangeServerSetting([MarshalAs(UnmanagedType.LPWStr)] String CASServerName, ref CExchangeDiscoveryInfo DiscoveryData)
        {
            trc.Trace(0, 65536, "Finding autodiscovery URL Mail: {0} User: {1} Domain: {2}\n", m_EmailAdress, m_UserName, m_DomainName);

            Int32 retval = 0; //ERROR_SUCCESS

            // The same credentials serve both the explicit-URL attempt and the full discovery
            // search.
            NetworkCredential credentials = new NetworkCredential(m_UserName, m_Password, m_DomainName);
            AutodiscoverRequest aut = new AutodiscoverRequest(m_EmailAdress, credentials);
            aut.SetTrace(trc);

            try
            {
                string autoDiscoveryURI = null;
                Dictionary<string, string> m_ProtolsEnabled;

                try
                {
                    // The path is relative, so the file is looked up in the process's current
                    // directory. A missing or malformed file throws, and the empty catch below
                    // swallows it, leaving autoDiscoveryURI null.
                    XDocument xdoc = XDocument.Load("AutoDiscovery.xml");
                    // XName matching is case-sensitive, so the element name must be spelled
                    // exactly as written here.
                    XElement hostServiceElement = FindFirstDescendant(xdoc, "AutoDiscoverServicelUri");
                    if (hostServiceElement != null)
                    {
                        autoDiscoveryURI = hostServiceElement.Value;
                        trc.Trace(0, (int)ExchangeLogTypes.ExchSrchrCategoryConstants.EXCH_SRCH_CAT_AUTODISCOVERY, "Found XML File with url {0} {1}", "AutoDiscovery.xml", autoDiscoveryURI);                        
                    }

                }
                catch (Exception)
                {

                }

                // PowerShell is consulted only when the file gave no URL.
                if (autoDiscoveryURI == null)
                {
                    // Based on UI setting
                    // Powershell to find the configuration
                    MWInvoke PowershellInvoke = new MWInvoke();
                    // Only a success status leads to the URI query. Any other status is traced and
                    // leaves the URI null.
                    Int32 status = PowershellInvoke.Init2(m_DomainName, m_UserName, m_Password);
                    if (status == (int)ExchangeLogTypes.AD_MiscError.ERROR_MISC_SUCCESS)
                    {
                        PowershellInvoke.GetExchangeDiscoveryURI(out autoDiscoveryURI);
                    }
                    else
                    {
                        trc.Trace(1, (int) ExchangeLogTypes.ExchSrchrCategoryConstants.EXCH_SRCH_CAT_AUTODISCOVERY, "powershell Init2 returns {0}", status);
                    }

                    // Runs whether or not Init2 succeeded.
                    PowershellInvoke.DisPose();
                }


                // We don't get autodiscovery URL from powershell
                if (autoDiscoveryURI == null)
                {
                    trc.Trace(1, (int) ExchangeLogTypes.ExchSrchrCategoryConstants.EXCH_SRCH_CAT_AUTODISCOVERY, "Could not get autodiscovery URL from powershell .....");
                    trc.Trace(2, 65536, "Finding autodiscovery URL from DC .....");

                    // Using administrator's credential to lookup autodiscovery
                    // DNS, SCP.. etc
                    m_ProtolsEnabled = aut.DoAutodiscover();
                }
                else
                {
                    // Using office communication service account to lookup autodiscovery and get
                    // exchange properties                    
                    trc.Trace(2, (int) ExchangeLogTypes.ExchSrchrCategoryConstants.EXCH_SRCH_CAT_AUTODISCOVERY, "Using XML for autodiscovery {0}", autoDiscoveryURI);

                    // A URL from the file or from PowerShell is tried directly instead of the
                    // DNS/SCP search.
                    m_ProtolsEnabled = aut.TryAutodiscoverUrl(autoDiscoveryURI);
                }


                // no autodisover data
                if (m_ProtolsEnabled.Count == 0)
                {
                    trc.Trace(1, (int) ExchangeLogTypes.ExchSrchrCategoryConstants.EXCH_SRCH_CAT_AUTODISCOVERY, "discovery did not return any data");
                    // Returning early here leaves DiscoveryData exactly as the caller passed it
                    // in, including RpcProxyServerFlags.
                    retval = (int)ExchangeLogTypes.AD_MiscError.ERROR_MISC_INVLID_PARAM;
                    return retval;
                }

                // Each field is copied only when its key is present. A missing key leaves the
                // caller's existing value in place.
                if (m_ProtolsEnabled.ContainsKey(AutoDiscoveryStrings.MailBoxAliasName))
                {
                    DiscoveryData.sDisplayName = m_ProtolsEnabled[AutoDiscoveryStrings.MailBoxAliasName];
                }

                if (m_ProtolsEnabled.ContainsKey(AutoDiscoveryStrings.PersonalizedMailBoxServerName))
                {
                    DiscoveryData.sMailBoxGuid = m_ProtolsEnabled[AutoDiscoveryStrings.PersonalizedMailBoxServerName];
                }

                if (m_ProtolsEnabled.ContainsKey(AutoDiscoveryStrings.RpcServerName))
                {
                    DiscoveryData.RpcProxyServerName = m_ProtolsEnabled[AutoDiscoveryStrings.RpcServerName];
                }

                if (m_ProtolsEnabled.ContainsKey(AutoDiscoveryStrings.RpcHttpAuthenticationMethod))
                {
                    // Matching ignores case. For example, "NTLM" gives 2, "basic" gives 1 and
                    // "negotiate" gives 16. Any other text is only traced, and RpcProxyAuthFlags
                    // stays unchanged.
                    if (string.Compare(m_ProtolsEnabled[AutoDiscoveryStrings.RpcHttpAuthenticationMethod], "Ntlm",StringComparison.OrdinalIgnoreCase)==0)
                    {
                        DiscoveryData.RpcProxyAuthFlags = 2L;
                    }
                    else if (string.Compare(m_ProtolsEnabled[AutoDiscoveryStrings.RpcHttpAuthenticationMethod], "Basic", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        DiscoveryData.RpcProxyAuthFlags = 1L;
                    }
                    else if (string.Compare(m_ProtolsEnabled[AutoDiscoveryStrings.RpcHttpAuthenticationMethod], "Negotiate", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        DiscoveryData.RpcProxyAuthFlags = 16L;
                    }
                    else
                    {
                        trc.Trace(1, (int) ExchangeLogTypes.ExchSrchrCategoryConstants.EXCH_SRCH_CAT_AUTODISCOVERY, "Invalid Auth Type Found  {0}\n", m_ProtolsEnabled[AutoDiscoveryStrings.RpcHttpAuthenticationMethod]);
                    }

                }

                if (m_ProtolsEnabled.ContainsKey(AutoDiscoveryStrings.RpcAuthenticationMethod))
                {
                    // #define RPC_C_AUTHN_NONE               0
                    // #define RPC_C_AUTHN_GSS_NEGOTIATE      9
                    // #define RPC_C_AUTHN_WINNT              10
                    if (string.Compare(m_ProtolsEnabled[AutoDiscoveryStrings.RpcAuthenticationMethod], "Ntlm", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // The values follow the RPC_C_AUTHN constants listed above: "ntlm" gives
                        // 10. An unrecognised value is traced and leaves RpcAuthFlags unchanged.
                        DiscoveryData.RpcAuthFlags = 10L;
                    }
                    else if (string.Compare(m_ProtolsEnabled[AutoDiscoveryStrings.RpcAuthenticationMethod], "Anonymous", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        DiscoveryData.RpcAuthFlags = 0L;
                    }
                    else if (string.Compare(m_ProtolsEnabled[AutoDiscoveryStrings.RpcAuthenticationMethod], "Negotiate", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        DiscoveryData.RpcAuthFlags = 9L;
                    }
                    else
                    {
                        trc.Trace(1, (int) ExchangeLogTypes.ExchSrchrCategoryConstants.EXCH_SRCH_CAT_AUTODISCOVERY, "Invalid Auth Type Found  {0}\n", m_ProtolsEnabled[AutoDiscoveryStrings.RpcAuthenticationMethod]);
                    }

                }
                // This is an assignment, not an OR, so any flags passed in are overwritten before
                // the SSL and ignore-warning bits are added below.
                DiscoveryData.RpcProxyServerFlags = AutoDiscoveryStrings.PRXF_ENABLED;

                string tempproxy = "";
                // Fallback truth set for values that Boolean.TryParse rejects. Matching ignores
                // case, so "yes" and "On" count as true, while "0" or "off" stay false.
                HashSet<string> trueValues = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase)
                                        {"ON", "1", "Y", "YES"};

                if (m_ProtolsEnabled.TryGetValue(AutoDiscoveryStrings.RpcProxyServerSSLFlag, out tempproxy))
                {
                    bool bflag = false;
                    // TryParse accepts "true" or "false" in any case and sets bflag to false on
                    // failure, so only trueValues can turn an unparsable value into true.
                    if (!Boolean.TryParse(tempproxy, out bflag))
                    {
                        trc.Trace(2, (int) ExchangeLogTypes.ExchSrchrCategoryConstants.EXCH_SRCH_CAT_AUTODISCOVERY, "Can not covert {0}\n", tempproxy);
                        if (trueValues.Contains(tempproxy))
                        {
                            bflag = true;
                        }
                    }

                    if (bflag == true)
                    {
                        // Adds PRXF_SSL to PRXF_ENABLED. For example, "TRUE" parses directly,
                        // while "1" fails TryParse but matches trueValues; both set the bit.
                        DiscoveryData.RpcProxyServerFlags |= AutoDiscoveryStrings.PRXF_SSL;
                    }
                }


                string tempauthprincipal = "";
                if (m_ProtolsEnabled.TryGetValue(AutoDiscoveryStrings.RpcProxyServerPrinicipleFlag, out tempauthprincipal))
                {
                    bool bflag = false;
                    if (!Boolean.TryParse(tempauthprincipal, out bflag))
                    {
                        trc.Trace(1, (int) ExchangeLogTypes.ExchSrchrCategoryConstants.EXCH_SRCH_CAT_AUTODISCOVERY, "Can not covert {0}\n", tempauthprincipal);
                        if (trueValues.Contains(tempauthprincipal))
                        {
                            bflag = true;
                        }
                    }


                    if (bflag == true)
                    {
                        // The same rule as the SSL flag applies here, adding
                        // PRXF_IGNORE_SEC_WARNING.
                        DiscoveryData.RpcProxyServerFlags |= AutoDiscoveryStrings.PRXF_IGNORE_SEC_WARNING;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception during discovery or mapping becomes ERROR_MISC_INVLID_PARAM.
                // Fields already written to DiscoveryData before the failure stay set.
                trc.Trace(1, (int) ExchangeLogTypes.ExchSrchrCategoryConstants.EXCH_SRCH_CAT_AUTODISCOVERY, "got Exception {0}", e.ToString());
                retval = (int)ExchangeLogTypes.AD_MiscError.ERROR_MISC_INVLID_PARAM;
            }

            return retval;
        }

        /*End Bug 388678*/


        public void AutoDiscoveryDispose()
        {
        }

        /// <summary>
        /// get email from user name
        /// </summary>
        /// <returns></returns>
        public string GetEmailFromUserName()
        {
            using PrincipalContext pqryCtx = new PrincipalContext(ContextType.Domain, m_DomainName, m_UserName, m_Password);
            using UserPrincipal foundUsers = UserPrincipal.FindByIdentity(pqryCtx, IdentityType.SamAccountName, m_UserName);
            // Searches the domain by SAM account name using the stored credentials. The result is
            // null when no account matches, and EmailAddress may itself be null; AutoDiscoveryInit
            // treats both cases the same way.
            if (foundUsers != null)
            {
                return foundUsers.EmailAddress;
            }
            else
            {
                return null;
            }
        }

        /*
        Bug 388678
        */
        public void SetTrace(TraceLog temptrc)
        {
            // Replaces the log used by later calls, including one built in AutoDiscoveryInit.
            trc = temptrc;
        }
        /*End Bug 388678*/
    }

}
