// The managed class the native PowerShellNativeWrapper reaches through its GC handle: each member runs the
// matching Exchange command through PowerShell, as MWInvoke does, and fills the caller's native buffers.
// "This" Exchange server is the computer it runs on.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;
using System.Security;
using Native;

internal unsafe class PowerShellWrapper : IDisposable
{
    private Runspace m_rspc = null;
    private RunspaceConfiguration m_rc = null;
    private RunspaceInvoke m_ri = null;
    private string m_ServerName = Environment.MachineName;
    private PSObject[] m_FullMBItems = null;
    private int m_iCurrentMBPage = 0;
    private const int MblPageSize = 1000;
    private const int MaxPath = 260;

    // the local Exchange admin snap-in
    public PowerShellWrapper()
    {
        PSSnapInException warning;
        m_rc = RunspaceConfiguration.Create();
        m_rc.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out warning);
        m_rspc = RunspaceFactory.CreateRunspace(m_rc);
        m_rspc.Open();
        m_ri = new RunspaceInvoke(m_rspc);
    }

    // the remote Exchange session of this server, opened with the credentials given; when it cannot be opened or
    // imported, the runspace is released and the failure thrown to the caller
    public PowerShellWrapper(string DomainName, string UserName, string UserPass)
    {
        SecureString password = new SecureString();
        foreach (char c in UserPass)
        {
            password.AppendChar(c);
        }
        m_rspc = RunspaceFactory.CreateRunspace();
        m_rspc.Open();
        m_ri = new RunspaceInvoke(m_rspc);
        m_rspc.SessionStateProxy.SetVariable("cred", new PSCredential(DomainName + "\\" + UserName, password));
        try
        {
            m_ri.Invoke("$Session = New-PSSession -ConfigurationName Microsoft.Exchange -ConnectionUri http://" + System.Net.Dns.GetHostName() + "/PowerShell/ -Authentication Kerberos -Credential $cred; " +
                "Import-PSSession $Session;");
            m_ri.Invoke("Set-AdServerSettings -ViewEntireForest $True");
        }
        catch (RuntimeException)
        {
            Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        if (m_ri != null)
        {
            m_ri.Dispose();
            m_ri = null;
        }
        if (m_rspc != null)
        {
            m_rspc.Close();
            m_rspc.Dispose();
            m_rspc = null;
        }
    }

    private static string wrapStringParamer(string param)
    {
        return param.Replace("'", "''");
    }

    // the command's output, or null with iRetVal set to possibleError when it fails
    private Collection<PSObject> Invoke(string cmdString, int possibleError, ref int iRetVal)
    {
        try
        {
            IList errResults;
            Collection<PSObject> results = m_ri.Invoke(cmdString, null, out errResults);
            if (errResults.Count == 0)
            {
                return results;
            }
        }
        catch (RuntimeException)
        {
        }
        iRetVal = possibleError;
        return null;
    }

    private static string GetString(PSObject obj, string name)
    {
        PSPropertyInfo prop = obj.Properties[name];
        return (prop == null || prop.Value == null) ? "" : prop.Value.ToString();
    }

    private static bool GetBool(PSObject obj, string name)
    {
        PSPropertyInfo prop = obj.Properties[name];
        return prop != null && prop.Value is bool && (bool)prop.Value;
    }

    // the leading digits of a size as Exchange prints it ("<bytes>B" or "1.2 GB (<bytes> bytes)")
    private static long GetSize(PSObject obj, string name)
    {
        string s = GetString(obj, name);
        int open = s.IndexOf('(');
        string digits = "";
        foreach (char c in s.Substring(open + 1))
        {
            if (c == ',')
            {
                continue;
            }
            if (c < '0' || c > '9')
            {
                break;
            }
            digits += c;
        }
        return (digits.Length == 0) ? 0L : Convert.ToInt64(digits);
    }

    private static void CopyString(string s, char* dest, int size)
    {
        int n = Math.Min(s.Length, size - 1);
        for (int i = 0; i < n; i++)
        {
            dest[i] = s[i];
        }
        dest[n] = '\0';
    }

    // this server's mailbox databases, then its public folder databases
    private Collection<PSObject> GetServerDatabases(ref int iRetVal)
    {
        Collection<PSObject> results = Invoke("Get-MailboxDatabase -Server '" + wrapStringParamer(m_ServerName) + "' -Status", 37, ref iRetVal);
        Collection<PSObject> publicResults = Invoke("Get-PublicFolderDatabase -Server '" + wrapStringParamer(m_ServerName) + "' -Status", 37, ref iRetVal);
        if (iRetVal != 0)
        {
            return null;
        }
        foreach (PSObject result in publicResults)
        {
            result.Properties.Add(new PSNoteProperty("IsPublicFolderDatabase", true), true);
            results.Add(result);
        }
        return results;
    }

    private static void FillEDBInfo(PSObject db, EDBInfo_T* pEDBInfo)
    {
        CopyString(GetString(db, "Name"), pEDBInfo->wszEDBName, 256);
        CopyString(GetString(db, "Identity"), pEDBInfo->wszEDBDN, 512);
        CopyString(GetString(db, "StorageGroup"), pEDBInfo->wszStorageGroup, 256);
        CopyString(GetString(db, "EdbFilePath"), pEDBInfo->wszEDBFilePath, MaxPath);
        CopyString(GetString(db, "LogFolderPath"), pEDBInfo->wszLogFolderPath, MaxPath);
        CopyString(GetString(db, "Server"), pEDBInfo->wszServerName, 256);
        pEDBInfo->bMounted = GetBool(db, "Mounted") ? 1 : 0;
        pEDBInfo->bPublic = GetBool(db, "IsPublicFolderDatabase") ? 1 : 0;
        pEDBInfo->bRecovery = GetBool(db, "Recovery") ? 1 : 0;
        pEDBInfo->llEDBSize = GetSize(db, "DatabaseSize");
    }

    public uint GetEDBCount()
    {
        int iRetVal = 0;
        Collection<PSObject> results = GetServerDatabases(ref iRetVal);
        return (results == null) ? 0u : (uint)results.Count;
    }

    public uint GetAllEDBInfo(ESInfo_T* pESInfo)
    {
        int iRetVal = 0;
        CopyString(m_ServerName, pESInfo->wszServerName, 256);
        Collection<PSObject> results = GetServerDatabases(ref iRetVal);
        if (results == null)
        {
            pESInfo->ulEDBCount = 0u;
            goto Common_Exit;
        }
        if (results.Count < pESInfo->ulEDBCount)
        {
            pESInfo->ulEDBCount = (uint)results.Count;
        }
        for (int i = 0; i < pESInfo->ulEDBCount; i++)
        {
            FillEDBInfo(results[i], pESInfo->pEDBInfo + i);
        }
    Common_Exit:
        return (uint)iRetVal;
    }

    public uint GetEDBInfo(EDBInfo_T* pEDBInfo)
    {
        int iRetVal = 0;
        string dn = new string(pEDBInfo->wszEDBDN);
        Collection<PSObject> results = Invoke("Get-MailboxDatabase -Identity '" + wrapStringParamer(dn) + "' -Status", 3, ref iRetVal);
        if (results == null || results.Count == 0)
        {
            iRetVal = 0;
            results = Invoke("Get-PublicFolderDatabase -Identity '" + wrapStringParamer(dn) + "' -Status", 3, ref iRetVal);
            if (results == null || results.Count == 0)
            {
                return 3u;
            }
            results[0].Properties.Add(new PSNoteProperty("IsPublicFolderDatabase", true), true);
        }
        FillEDBInfo(results[0], pEDBInfo);
        return 0u;
    }

    // the mailbox server entry of the server named, or null
    private PSObject GetMailboxServer(string serverName, ref int iRetVal)
    {
        Collection<PSObject> results = Invoke("Get-MailboxServer", 57, ref iRetVal);
        if (results != null)
        {
            foreach (PSObject result in results)
            {
                if (string.Compare(GetString(result, "Name"), serverName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return result;
                }
            }
        }
        return null;
    }

    public bool IsDAGMemberServer()
    {
        int iRetVal = 0;
        PSObject server = GetMailboxServer(m_ServerName, ref iRetVal);
        return server != null && GetString(server, "DatabaseAvailabilityGroup").Length != 0;
    }

    public uint GetDAGName(char* pwszServerName, char* pwszDAGName)
    {
        int iRetVal = 0;
        PSObject server = GetMailboxServer(new string(pwszServerName), ref iRetVal);
        if (server == null)
        {
            return (iRetVal != 0) ? (uint)iRetVal : 7u;
        }
        CopyString(GetString(server, "DatabaseAvailabilityGroup").ToUpper(), pwszDAGName, MaxPath);
        return 0u;
    }

    private uint RunCommand(char* pwszEDBDN, string cmdFormat, int possibleError)
    {
        int iRetVal = 0;
        if (pwszEDBDN == null || *pwszEDBDN == '\0')
        {
            return 3u;
        }
        Invoke(string.Format(cmdFormat, wrapStringParamer(new string(pwszEDBDN))), possibleError, ref iRetVal);
        return (uint)iRetVal;
    }

    public uint MountEDB(char* pwszEDBDN)
    {
        return RunCommand(pwszEDBDN, "mount-database '{0}'", 31);
    }

    public uint DismountEDB(char* pwszEDBDN)
    {
        return RunCommand(pwszEDBDN, "dismount-database '{0}' -confirm:$false", 32);
    }

    public uint RemoveEDB(char* pwszEDBDN)
    {
        return RunCommand(pwszEDBDN, "remove-mailboxdatabase -confirm:$false '{0}'", 13);
    }

    public uint EnableEDBOverwritten(char* pwszEDBDN)
    {
        return RunCommand(pwszEDBDN, "set-mailboxdatabase -identity '{0}' -AllowFileRestore:$true", 55);
    }

    // dismounts this server's mounted recovery databases
    public uint DismountMountedRDB()
    {
        int iRetVal = 0;
        Collection<PSObject> results = Invoke("Get-MailboxDatabase -Server '" + wrapStringParamer(m_ServerName) + "' -Status", 32, ref iRetVal);
        if (results == null)
        {
            goto Common_Exit;
        }
        foreach (PSObject result in results)
        {
            if (GetBool(result, "Recovery") && GetBool(result, "Mounted"))
            {
                Invoke("dismount-database '" + wrapStringParamer(GetString(result, "Identity")) + "' -confirm:$false", 32, ref iRetVal);
            }
        }
    Common_Exit:
        return (uint)iRetVal;
    }

    public uint CreateRDB(char* RDBName, char* ExchangeServerName, char* EDBFilePath, char* LogFolderPath)
    {
        int iRetVal = 0;
        string cmdString = "new-mailboxdatabase -Recovery -Name '" + wrapStringParamer(new string(RDBName)) + "' -Server '" + wrapStringParamer(new string(ExchangeServerName)) + "'";
        if (EDBFilePath != null && *EDBFilePath != '\0')
        {
            cmdString = cmdString + " -EdbFilePath '" + wrapStringParamer(new string(EDBFilePath)) + "'";
        }
        if (LogFolderPath != null && *LogFolderPath != '\0')
        {
            cmdString = cmdString + " -LogFolderPath '" + wrapStringParamer(new string(LogFolderPath)) + "'";
        }
        Invoke(cmdString, 49, ref iRetVal);
        return (uint)iRetVal;
    }

    // 1 when the copy of the database on the server is healthy or mounted
    public byte GetDBCopyStatus(char* pwszServerName, char* pwszDBName)
    {
        int iRetVal = 0;
        Collection<PSObject> results = Invoke("Get-MailboxDatabaseCopyStatus -Identity '" + wrapStringParamer(new string(pwszDBName) + "\\" + new string(pwszServerName)) + "'", 54, ref iRetVal);
        if (results == null || results.Count == 0)
        {
            return 0;
        }
        string status = GetString(results[0], "Status");
        return (byte)((status == "Healthy" || status == "Mounted") ? 1 : 0);
    }

    // the servers holding a copy of the database, separated by ';'
    public byte GetDBCopyServer(char* pwszDBName, char* pwszServersName)
    {
        int iRetVal = 0;
        string servers = "";
        Collection<PSObject> results = Invoke("Get-MailboxDatabaseCopyStatus -Identity '" + wrapStringParamer(new string(pwszDBName)) + "'", 54, ref iRetVal);
        if (results == null || results.Count == 0)
        {
            return 0;
        }
        foreach (PSObject result in results)
        {
            servers += (servers.Length == 0 ? "" : ";") + GetString(result, "MailboxServer");
        }
        CopyString(servers, pwszServersName, MaxPath);
        return 1;
    }

    // a page of 1000 mailboxes, 30 while more remain; a null database name asks for the next page
    public uint GetMailboxTable(char* pwszEDBDN, CMMailboxList* pMailboxList)
    {
        int iRetVal = 0;
        pMailboxList->imbItemCount = 0;
        if (pwszEDBDN != null && *pwszEDBDN != '\0')
        {
            Collection<PSObject> results = Invoke("get-mailboxstatistics -Database '" + wrapStringParamer(new string(pwszEDBDN)) + "'", 13, ref iRetVal);
            if (results == null)
            {
                goto Common_Exit;
            }
            m_FullMBItems = new PSObject[results.Count];
            results.CopyTo(m_FullMBItems, 0);
            m_iCurrentMBPage = 0;
        }
        else if (m_FullMBItems == null)
        {
            iRetVal = 13;
            goto Common_Exit;
        }
        CMMailboxItem* items = (CMMailboxItem*)pMailboxList->cmmbItem;
        for (int j = m_iCurrentMBPage * MblPageSize; j < m_FullMBItems.Length && pMailboxList->imbItemCount < MblPageSize; j++)
        {
            CMMailboxItem* item = items + pMailboxList->imbItemCount++;
            item->sDisplayName = (char*)Marshal.StringToHGlobalUni(GetString(m_FullMBItems[j], "DisplayName"));
            item->sGuid = (char*)Marshal.StringToHGlobalUni(GetString(m_FullMBItems[j], "MailboxGuid"));
            item->ExtendedSize = GetSize(m_FullMBItems[j], "TotalItemSize");
        }
        m_iCurrentMBPage++;
        if (m_iCurrentMBPage * MblPageSize < m_FullMBItems.Length)
        {
            iRetVal = 30;
        }
    Common_Exit:
        return (uint)iRetVal;
    }

    public void ReleaseMailboxTable(CMMailboxList* pMailboxList)
    {
        CMMailboxItem* items = (CMMailboxItem*)pMailboxList->cmmbItem;
        for (int i = 0; i < pMailboxList->imbItemCount; i++)
        {
            Marshal.FreeHGlobal((IntPtr)items[i].sDisplayName);
            Marshal.FreeHGlobal((IntPtr)items[i].sGuid);
            items[i].sDisplayName = null;
            items[i].sGuid = null;
        }
        pMailboxList->imbItemCount = 0;
    }

    // Exchange 2010: restores the mailbox from the recovery database into the live one
    public uint New_MailboxRestoreRequest(char* pGUIDMailbox, char* pMdbDN, char* pwszParam)
    {
        int iRetVal = 0;
        string guid = wrapStringParamer(new string(pGUIDMailbox));
        Invoke("New-MailboxRestoreRequest -SourceDatabase '" + wrapStringParamer(new string(pMdbDN)) + "' -SourceStoreMailbox '" + guid + "' -TargetMailbox '" + guid + "' " +
            ((pwszParam != null) ? new string(pwszParam) : ""), 53, ref iRetVal);
        return (uint)iRetVal;
    }

    // Exchange 2007: restores the mailbox from the recovery storage group's database
    public uint RestoreMailbox(char* pGUIDMailbox, char* pMdbDN, char* pwszParam)
    {
        int iRetVal = 0;
        string guid = wrapStringParamer(new string(pGUIDMailbox));
        Invoke("restore-mailbox -confirm:$false -identity '" + guid + "' -RSGDatabase '" + wrapStringParamer(new string(pMdbDN)) + "' -RSGMailbox '" + guid + "' " +
            ((pwszParam != null) ? new string(pwszParam) : ""), 53, ref iRetVal);
        return (uint)iRetVal;
    }

    // the size of all this server's databases
    public uint GetAllEDBSize(_LARGE_INTEGER* pSize)
    {
        int iRetVal = 0;
        pSize->QuadPart = 0L;
        Collection<PSObject> results = GetServerDatabases(ref iRetVal);
        if (results != null)
        {
            foreach (PSObject result in results)
            {
                pSize->QuadPart += GetSize(result, "DatabaseSize");
            }
        }
        return (uint)iRetVal;
    }

    // the files a file backup leaves to this agent: each database file and its log folder's files, each ending
    // in '\0' and the list in another; *pulFileNameLen gives the buffer's room in characters and gets the list's length
    public uint GetExcludedFiles(char* pwszFileName, uint* pulFileNameLen)
    {
        int iRetVal = 0;
        string list = "";
        Collection<PSObject> results = GetServerDatabases(ref iRetVal);
        if (results == null)
        {
            goto Common_Exit;
        }
        foreach (PSObject result in results)
        {
            list += GetString(result, "EdbFilePath") + "\0";
            if (GetString(result, "LogFolderPath").Length != 0)
            {
                list += GetString(result, "LogFolderPath").TrimEnd('\\') + "\\*\0";
            }
        }
        list += "\0";
        if (pwszFileName == null || *pulFileNameLen < list.Length)
        {
            iRetVal = 1;
        }
        else
        {
            CopyString(list, pwszFileName, list.Length);
        }
        *pulFileNameLen = (uint)list.Length;
    Common_Exit:
        return (uint)iRetVal;
    }
}
