/*
 * Declares the value types and numeric error codes that the COM interfaces pass across, with
 * strings marshaled as wide-character pointers, plus a trace wrapper. TraceLog keeps the single
 * EXCHTRACELib.ITrace given to its constructor and forwards trace messages, progress reports,
 * error reports and callback setup to it. When that object is null, each forwarding method does
 * nothing. Trace text gets a bracketed prefix before it is passed on, so every forwarded message
 * carries the same tag.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;


namespace MonadTasks
{
    public struct CMMailboxItem
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sDisplayName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sGuid;
        public Int64 ExtendedSize;
    }

    /// <summary>
    /// The array is marshaled inline as a fixed block of 1500 CMMailboxItem entries, so the struct
    /// has a fixed native size no matter how many mailboxes are reported.
    /// </summary>
    public struct CMMailboxList
    {
        public Int32 imbItemCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1500)]
        public CMMailboxItem[] cmmbItem;

        /// <summary>
        /// Starts the count at zero and allocates num default items; nothing here ties imbItemCount
        /// to the array length, so callers set the count themselves.
        /// </summary>
        public CMMailboxList(Int32 num)
        {
            imbItemCount = 0;
            cmmbItem = new CMMailboxItem[num];
           
        }
    }

    public struct CPublicMailBoxInfo
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sDisplayName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sMDBname;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sGuid;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sServerName;
    }

    public struct CMailboxInfo
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sDisplayName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sMDBname;
    }

    /// <summary>
    /// Both times travel as 64-bit integers, and the two flags are marshaled as 4-byte Win32 BOOL
    /// values rather than 1-byte bools.
    /// </summary>
    public struct DatabaseStatus
    {
        public Int64 LastFullBackupTime;
        public Int64 LastIncrBackupTime;
        [MarshalAs(UnmanagedType.Bool)]
        public bool Mounted;
        [MarshalAs(UnmanagedType.Bool)]
        public bool BackupInProgress;
    }

    public struct DAGInfo
    {
        /// <summary>
        /// Membership is carried as a 64-bit integer, not as a marshaled bool like the flags in
        /// DatabaseStatus.
        /// </summary>
        public Int64 IsMemberServerOfDAG;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sDAGName;
    }

    public struct CExchangeServerInfo
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sDomain;
    }

    public struct CExchangeDiscoveryInfo
    {
        // Mailbox's Display Name
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sDisplayName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string sMailBoxGuid;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string RpcProxyServerName;

        public Int64 RpcProxyServerFlags;

        public Int64 RpcProxyAuthFlags;

        public Int64 RpcAuthFlags;
    }

    /// <summary>
    /// Values follow declaration order starting at 0, as the trailing comments number them;
    /// inserting or reordering a member shifts the numeric value of every member after it.
    /// </summary>
    public enum CM_Error_Codes
    {
        CM_SUCCESS,    // 0
        CM_UNKNOWNERROR, // 1
        CM_USER_UNKNOWN,   // 2
        CM_DB_UNKNOWN,   // 3
        CM_MB_UNKNOWN,   // 4
        CM_SG_UNKNOWN,   // 5
        CM_EDB_UNKNOWN,  // 6
        CM_SERVER_UNKNOWN,   // 7
        CM_MOUNT_FAIL,   // 8
        CM_DISMOUNT_FAIL,    // 9
        CM_MOVEMAILBOX_FAIL, // 10
        CM_SETWRITEOPTION_FAIL,  // 11
        CM_GETMAILBOXLIST_FAIL,  // 12
        CM_GETMAILBOXTABLE_FAIL, // 13
        CM_DATABASELIST_FAIL,    // 14
        CM_STORAGEGROUPLIST_FAIL,    // 15
        CM_TARGETDB_UNKNOWN, // 16
        CM_TARGETSG_UNKNOWN, // 17
        CM_TARGETSERVER_UNKNOWN, //  18
        CM_ENABLEDATABASECOPY_FAIL, // 19
        CM_ENABLESGCOPY_FAIL,    // 20
        CM_SUSPENDSGCOPY_FAIL,   // 21
        CM_RESUMESGCOPY_FAIL,    // 22
        CM_CREATERSGGROUP_FAIL,  // 23
        CM_CREATERSGDBGROUP_FAIL,    // 24
        CM_GETRSGGROUP_FAIL, // 25 
        CM_CREATERSGDB_FAIL, // 26
        CM_MONADCOMMAND_FAIL,    // 27
        CM_COPYSTATUS_FAIL,  // 28
        CM_RESTOREMAILBOX_FAIL,  // 29
        CM_MOREMAILBOXES,    // 30
        CM_MONAD_MOUNT_FAIL, // 31
        CM_MONAD_DISMOUNT_FAIL,  // 32
        CM_MONAD_MOVEMAILBOX_FAIL,   // 33
        CM_MONAD_SETWRITEOPTION_FAIL, // 34
        CM_MONAD_GETMAILBOXLIST_FAIL,    // 35   
        CM_MONAD_GETMAILBOXTABLE_FAIL,   // 36
        CM_MONAD_DATABASELIST_FAIL,  // 37
        CM_MONAD_STORAGEGROUPLIST_FAIL,  // 38
        CM_MONAD_TARGETDB_UNKNOWN,   // 39
        CM_MONAD_TARGETSG_UNKNOWN,   // 40
        CM_MONAD_TARGETSERVER_UNKNOWN,   // 41
        CM_MONAD_ENABLEDATABASECOPY_FAIL, // 42
        CM_MONAD_ENABLESGCOPY_FAIL,  // 43
        CM_MONAD_SUSPENDSGCOPY_FAIL, // 44
        CM_MONAD_RESUMESGCOPY_FAIL,  // 45
        CM_MONAD_CREATERSGGROUP_FAIL,    // 46
        CM_MONAD_CREATERSGDBGROUP_FAIL,  // 47
        CM_MONAD_GETRSGGROUP_FAIL,   // 48
        CM_MONAD_CREATERSGDB_FAIL,   // 49
        CM_MONAD_CREATEMAILBOX_FAIL, //50
        CM_MONAD_CREATEMAILUSER_FAIL,//51
        CM_MONAD_ENABLEMAILBOX_FAIL, //52
        CM_MONAD_RESTOREMAILBOX_FAIL, //53
        CM_MONAD_COPYSTATUS_FAIL, // 54
        CM_MONAD_MONADCOMMAND_FAIL, //55
        CM_MONAD_INIT_FAIL,        //56
        CM_MONAD_GET_DAG_FAIL,    //57
        CM_MOAD_GET_DISOCVERYSETTINGS_FAIL  //58
    };

    /// <summary>
    /// Hidden from COM; it offers one overload for finished text and one that builds the text from
    /// a format string and arguments.
    /// </summary>
    [ComVisible(false)]
    public interface ITraceLog
    {
        void Trace(int nLevel, int nFlag, string message);
        void Trace(int nLevel, int nFlag, string format, params object[] Params);
    }

    [ComVisible(false)]
    public class TraceLog : ITraceLog
    {
        /// <summary>
        /// The trace object may be null, and every forwarding method below checks for that before
        /// calling it.
        /// </summary>
        public TraceLog(EXCHTRACELib.ITrace iTrace)
        {
            m_ITrace = iTrace;
        }

        public void DisPose()
        {
        }

        public void UpDateProgress(int taskId, string MailboxName, Int64 mailboxSize, string statusMessage, int Progress, int statusCode)
        {
            if (m_ITrace != null)
            {
                m_ITrace.OnProgress(taskId, MailboxName, mailboxSize, statusMessage, Progress, statusCode);
            }
        }

        public void OnError(int taskId, string MailboxName, string ErrorMessage, int statusCode)
        {
            if (m_ITrace != null)
            {
                m_ITrace.OnError(taskId, MailboxName, ErrorMessage, statusCode);
            }
        }

        /// <summary>
        /// The three values are passed through by reference, so the trace object can write back
        /// into them; when it is null they stay as the caller set them.
        /// </summary>
        public void SetRestoreMailboxCallBack(ref int pThis, ref int pOnProgressCallBack, ref int pOnErrorCallBack)
        {
            if (m_ITrace != null)
            {
                m_ITrace.SetCallBackupInfo(ref pThis, ref pOnProgressCallBack, ref pOnErrorCallBack);
            }

        }
        /// <summary>
        /// Appends one line to a fixed file path, creating the file if it is absent, and closes it
        /// after each message.
        /// </summary>
        private void TraceInternal(string message)
        {
            StreamWriter wr = new StreamWriter("C:\\jtest.txt", true);
            wr.WriteLine(message);
            wr.Flush();
            wr.Dispose();
            wr.Close();
        }

        /// <summary>
        /// The flag is ignored, so every message gets the same prefix.
        /// </summary>
        private string GetPrefixString(int flag)
        {
            string txt = "MONADTASKS";
            return txt;
        }
        public virtual void Trace(int nLevel, int nFlag, string message)
        {
            if (m_ITrace != null)
            {
                // Example: message "x" becomes "[MONADTASKS]x" and is passed on with the caller's
                // level and flag unchanged.
                string buffer = string.Format("[{0}]{1}", GetPrefixString(nFlag), message);
                m_ITrace.Trace(nLevel, nFlag, buffer);

            }
        }
        public virtual void Trace(int nLevel, int nFlag, string format, params object[] Params)
        {
            // Returning before formatting means a malformed format string throws only when a trace
            // object is present.
            if (m_ITrace == null)
                return;
            string msg = string.Format(format, Params);
            // Formatting happens in two steps, so braces that come out of the caller's arguments
            // are not parsed again when the prefix is added.
            string buffer = string.Format("[{0}]{1}", GetPrefixString(nFlag), msg);
            m_ITrace.Trace(nLevel, nFlag, buffer);
        }

        private EXCHTRACELib.ITrace m_ITrace = null;
    };

}
