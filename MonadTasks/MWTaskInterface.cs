/*
 * Declares the COM contracts through which clients run mailbox, database and recovery-group tasks
 * and an auto-discovery lookup. Each interface carries a fixed GUID, so clients bind to it by that
 * identity. Strings cross as wide-character pointers and keyword or folder lists as SAFEARRAYs.
 * Most methods report through an int return value, and richer results come back through out or ref
 * structs from the shared types. IMWInvoke2 and IMWAutoDiscovery each take a domain, user name and
 * password for their own start-up.
 */
using System;
using System.Runtime.InteropServices;


namespace MonadTasks
{
    /// <summary>
    /// Changing this GUID breaks every client built against the interface, because COM identifies
    /// the interface by it.
    /// </summary>
    [Guid("6e182ef6-aaa6-4d27-8bb4-1db083d902cd")]
    public interface IMWInvoke
    {
        /// <summary>
        /// Takes the same EXCHTRACELib.ITrace type that TraceLog wraps.
        /// </summary>
        int SetTraceObject(EXCHTRACELib.ITrace iTrace);
        int Init();
        int MountDatabase([MarshalAs(UnmanagedType.LPWStr)] string DatabaseDN, Int32 iTimeout);
        int DismountDatabase([MarshalAs(UnmanagedType.LPWStr)] string DatabaseDN, Int32 iTimeout);
        /// <summary>
        /// MBList comes back with the fixed 1500-entry inline array of CMMailboxList.
        /// </summary>
        int GetMailboxTable([MarshalAs(UnmanagedType.LPWStr)] string DatabaseDN, out CMMailboxList MBList, Int32 iTimeout);

        int GetStorageGroupCopyStatus([MarshalAs(UnmanagedType.LPWStr)] string strStorageGroup, Int32 iTimeout);
        int SetFolderFilters([MarshalAs(UnmanagedType.Bool)] bool bIncludeFolder, [MarshalAs(UnmanagedType.SafeArray)] string[] FolderFiltersArray);
        /// <summary>
        /// The time bounds are declared Int64 but marshaled as unsigned 8-byte values, so the bits
        /// pass unchanged and a negative value reaches the callee as a large unsigned number.
        /// </summary>
        int SetMessageFilters([MarshalAs(UnmanagedType.SafeArray)] string[] SubjectKeywordsArray, [MarshalAs(UnmanagedType.SafeArray)] string[] ContentsKeywordsArray, [MarshalAs(UnmanagedType.SafeArray)] string[] AttachmentsKeywordsArray, [MarshalAs(UnmanagedType.U8)] Int64 llStartTime, [MarshalAs(UnmanagedType.U8)] Int64 llEndTime);
        int SetBasicInfo([MarshalAs(UnmanagedType.LPWStr)] string GlobalCatalogServer, [MarshalAs(UnmanagedType.LPWStr)] string TargetFolder, [MarshalAs(UnmanagedType.LPWStr)] string ReportFile, Int32 nBadItemLimits, int nMaxThread, [MarshalAs(UnmanagedType.Bool)] bool bValidateOnly);
        int RestoreMailbox([MarshalAs(UnmanagedType.LPWStr)] string MailboxGuid, [MarshalAs(UnmanagedType.LPWStr)] string RSGDN, Int32 iTimeout);
        /// <summary>
        /// Returns nothing, so the caller gets no status from a cancel request.
        /// </summary>
        void CancelRestoreMailbox();
        void DisPose();
        /// <summary>
        /// Twelve positional arguments, eleven of them strings, with ResetPasswordOnLogon as the
        /// only BOOL, so the argument order must match the client exactly.
        /// </summary>
        int CreateMailbox([MarshalAs(UnmanagedType.LPWStr)] string Name, [MarshalAs(UnmanagedType.LPWStr)] string Database, [MarshalAs(UnmanagedType.LPWStr)] string OrganizationUnit, [MarshalAs(UnmanagedType.LPWStr)] string password, [MarshalAs(UnmanagedType.LPWStr)] string UserPrincpleName, [MarshalAs(UnmanagedType.LPWStr)] string Alias, [MarshalAs(UnmanagedType.LPWStr)] string DisplayName, [MarshalAs(UnmanagedType.LPWStr)] string LastName, [MarshalAs(UnmanagedType.LPWStr)] string FirstName, [MarshalAs(UnmanagedType.LPWStr)] string Initials, [MarshalAs(UnmanagedType.Bool)] bool ResetPasswordOnLogon, [MarshalAs(UnmanagedType.LPWStr)] string samAccountName);
        int CreateMailUser([MarshalAs(UnmanagedType.LPWStr)] string UserName, [MarshalAs(UnmanagedType.LPWStr)] string FirstName, [MarshalAs(UnmanagedType.LPWStr)] string Password, [MarshalAs(UnmanagedType.LPWStr)] string ExternalEmailAddress, [MarshalAs(UnmanagedType.LPWStr)] string UserPrincpalName, [MarshalAs(UnmanagedType.LPWStr)] string OrganizationalUni, [MarshalAs(UnmanagedType.LPWStr)] string Alias);
        int EnableMailbox([MarshalAs(UnmanagedType.LPWStr)] string Database, [MarshalAs(UnmanagedType.LPWStr)] string UserPrincpleName, [MarshalAs(UnmanagedType.LPWStr)] string UserName, [MarshalAs(UnmanagedType.LPWStr)] string Alias);

        int GetExchangeServerInfo([MarshalAs(UnmanagedType.LPWStr)] string ServerName, out CExchangeServerInfo ExchInfo); 
        int GetUserMailboxInfo([MarshalAs(UnmanagedType.LPWStr)] string userLegacy, out CMailboxInfo mailboxInfo);

        int CreateRSGGroup([MarshalAs(UnmanagedType.LPWStr)] string strRSGName, [MarshalAs(UnmanagedType.LPWStr)] string strServer, [MarshalAs(UnmanagedType.LPWStr)] string strLogFolder, [MarshalAs(UnmanagedType.LPWStr)] string strSystemFolder, int iTimeout);
        int RemoveDatabase([MarshalAs(UnmanagedType.LPWStr)] string strDBDN, int iTimeout);
        int CreateRSGDB([MarshalAs(UnmanagedType.LPWStr)] string strRSGDBName, [MarshalAs(UnmanagedType.LPWStr)] string strDBDNtoRecover, [MarshalAs(UnmanagedType.LPWStr)] string strRSGGroupDN, [MarshalAs(UnmanagedType.LPWStr)] string strEDBPath, int iTimeout);
        int RemoveRSGGroup([MarshalAs(UnmanagedType.LPWStr)] string RSGDN);

        /// <summary>
        /// The database state comes back through the DatabaseStatus out struct, while the int is
        /// the call's own result.
        /// </summary>
        int GetDatabaseStatus([MarshalAs(UnmanagedType.LPWStr)] string strDBDN, [MarshalAs(UnmanagedType.Bool)] bool bPublicDatabase, out DatabaseStatus DBStatus); 

        /// <summary>
        /// Extends SetMessageFilters with a fourth keyword array and a locale id, and uses the same
        /// unsigned 8-byte marshaling for the time bounds.
        /// </summary>
        int SetMessageFiltersEx([MarshalAs(UnmanagedType.SafeArray)] string[] SubjectKeywordsArray, [MarshalAs(UnmanagedType.SafeArray)] string[] ContentsKeywordsArray, [MarshalAs(UnmanagedType.SafeArray)] string[] AttachmentsKeywordsArray, [MarshalAs(UnmanagedType.SafeArray)] string[] AllContentsArray, int LocaleId, [MarshalAs(UnmanagedType.U8)] Int64 llStartTime, [MarshalAs(UnmanagedType.U8)] Int64 llEndTime);
        int InitNewCreateMailbox([MarshalAs(UnmanagedType.LPWStr)] string MailboxName);

        /// <summary>
        /// Unlike the other getters, the out struct comes first here and the server name second.
        /// </summary>
        int GetDatabaseAvailabilityGroup(out DAGInfo CurrentDAGInfo, [MarshalAs(UnmanagedType.LPWStr)] string ExchangeServerName);

        //For EX2010 public folder support
        int GetPublicMailBoxInfo([MarshalAs(UnmanagedType.LPWStr)] string userLegacy, out CPublicMailBoxInfo publicMailboxInfo);

    }

    [Guid("1018a3be-a224-4430-877b-17bc8a3512b8")]
    public interface IMWInvoke2
    {
        int Init2([MarshalAs(UnmanagedType.LPWStr)] string DomainName, [MarshalAs(UnmanagedType.LPWStr)] string UserName, [MarshalAs(UnmanagedType.LPWStr)] string UserPass);
    }

    [Guid("DA9A41E6-7888-435A-B9AB-DF4B6CDB3B7D")]
    public interface IMWAutoDiscovery
    {
        int AutoDiscoveryInit([MarshalAs(UnmanagedType.LPWStr)] String DomainName, [MarshalAs(UnmanagedType.LPWStr)] string UserName, [MarshalAs(UnmanagedType.LPWStr)] string UserPass);
        int SetTraceObject(EXCHTRACELib.ITrace iTrace);
        /// <summary>
        /// DiscoveryData is ref rather than out, so the caller's struct, strings included, is
        /// marshaled in as well as back out.
        /// </summary>
        int GetExchangeServerSetting([MarshalAs(UnmanagedType.LPWStr)] string CASServerName, ref CExchangeDiscoveryInfo DiscoveryData);
        void AutoDiscoveryDispose();
    }

}
