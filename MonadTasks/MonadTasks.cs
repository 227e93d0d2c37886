/*
 * Runs Exchange management tasks for COM callers by building PowerShell command strings, running
 * them in hosted runspaces and turning each outcome into an integer status code. Init or Init2
 * must run before any other method: they create the trace log and the runspace that most methods
 * invoke through m_ri. Init also opens a second runspace with a custom host, which the mailbox
 * restore uses. SetBasicInfo, SetFolderFilters and the SetMessageFilters methods append restore
 * options to the shared Params string, and RestoreMailbox adds that string to its command and runs
 * it on a worker thread. Passwords reach PowerShell through a temporary file named by a random
 * token, plus a snippet that reads the file back into $a.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using EXCHTRACELib;

namespace MonadTasks
{
    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM clients reach this
    /// object only through IMWInvoke and IMWInvoke2. The fixed Guid is its COM class identity.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("8b3106d5-ddfa-4470-a011-5d6dbecb448c")]
    public class MWInvoke : IMWInvoke, IMWInvoke2
    {
        /// <summary>
        /// Stores the trace sink that Init and Init2 wrap in a new TraceLog. It must be called
        /// before either of them, because the TraceLog is built from whatever m_ITrace holds at
        /// that moment. Always returns 0.
        /// </summary>
        public int SetTraceObject(ITrace iTrace)
        {
            m_ITrace = iTrace;
            return 0;
        }
        /// <summary>
        /// Index of the next page GetMailboxTable hands out from FullMBItems. It is reset to 0 when
        /// a database DN is given and advanced after each page is returned.
        /// </summary>
        private int iCurrentMBPage = 0;
        /// <summary>
        /// Restore options built up by the Set*Filters and SetBasicInfo methods. Those methods only
        /// ever append to it, and RestoreMailbox adds it to the end of the restore-mailbox command.
        /// </summary>
        private string Params = "";
        private TraceLog trc = null;

        /// <summary>
        /// Mailbox rows cached by the last get-mailboxstatistics run, so later GetMailboxTable
        /// calls with no database DN can page through them without running the query again.
        /// </summary>
        private CMMailboxItem[] FullMBItems = null;
        /// <summary>
        /// Main runspace and its configuration. Every command except the restore runs here through
        /// m_ri. Init loads the Exchange snap-in into m_rc, while Init2 leaves m_rc null and
        /// imports a remote session instead.
        /// </summary>
        Runspace m_rspc = null;
        RunspaceConfiguration m_rc = null;
        RunspaceInvoke m_ri = null;
        /// <summary>
        /// These three are used only inside Init, to list the registered snap-ins before the real
        /// configuration is built.
        /// </summary>
        RunspaceInvoke m_riTemp = null;
        RunspaceConfiguration m_rcTemp = null;
        Runspace m_rspcTemp = null;
        /// <summary>
        /// Runspace and invoker that RestoreMailboxRoutine runs restore-mailbox on, opened with the
        /// custom MyHost. Only Init creates them, and CancelRestoreMailbox stops the pipeline
        /// running on m_riRBL.
        /// </summary>
        Runspace m_rspcRBL = null;
        RunspaceInvoke m_riRBL = null;

        /// <summary>
        /// Maximum number of mailboxes GetMailboxTable copies into one CMMailboxList page.
        /// </summary>
        int MblPageSize = 1000;
        /// <summary>
        /// True once a runspace setup has started (Init) or succeeded (Init2). A second Init or
        /// Init2 call then returns 0 without building anything.
        /// </summary>
        private Boolean m_bInit = false;
        /// <summary>
        /// Non-null only while a restore is running, which is how CancelRestoreMailbox knows there
        /// is something to stop.
        /// </summary>
        private Thread m_RestoreMailboxThread = null;
        private string m_restoreMailboxCmd = null;
        /// <summary>
        /// Result that AsyncInvokeRoutine and RestoreMailboxRoutine write on their worker thread.
        /// The waiting caller reads it after Join.
        /// </summary>
        private int m_ErrorCode = 0;
        /// <summary>
        /// Set by SetBasicInfo when a target folder is given. It makes RestoreMailbox add
        /// -RSGMailbox to the command.
        /// </summary>
        private Boolean m_bRestoreToFolder = false;
        private ITrace m_ITrace = null;
        /// <summary>
        /// Custom PowerShell host for the restore runspace. It receives the trace log by reference.
        /// </summary>
        private MyHost m_host = null;
        /// <summary>
        /// Command text handed from MountDatabase or DismountDatabase to AsyncInvokeRoutine on the
        /// worker thread.
        /// </summary>
        private string m_commonCmd = null;
        /// <summary>
        /// Name of the registered snap-in whose description matched the Exchange admin text. It
        /// stays null when no snap-in matched, and then the fixed snap-in name is used in Init and
        /// DisPose.
        /// </summary>
        private String m_ExchangeSnapAdmin = null;

        public MWInvoke()
        {
        }

        /*
            @return  : 0 means success
                       56 means run-space open failed
         */
        public int Init()
        {
            int iRetVal = 0;
            string strFunction = "MWInvoke::Init";
            ICollection<PSObject> results = null;
            
            // Makes repeated Init calls no-ops. The flag is set before the work starts, and is
            // cleared again only when a RuntimeException is caught below, so that a later call can
            // retry.
            if (m_bInit)
                return iRetVal;
            m_bInit = true;
            // The trace log is created here and not in the constructor. Every other method calls
            // trc, so none of them can run before Init or Init2.
            trc = new TraceLog(m_ITrace);
            trc.Trace(5, 258, strFunction);
            try
            {
                // A throwaway runspace with the default configuration, used only to ask PowerShell
                // which snap-ins are registered on this machine.
                m_rcTemp = RunspaceConfiguration.Create();
                PSSnapInException warning;
                m_rspcTemp = RunspaceFactory.CreateRunspace(m_rcTemp);
                m_rspcTemp.Open();
                trc.Trace(4, 2, "[ MonadTasks ] RunspaceFactory Open");
                m_riTemp = new RunspaceInvoke(m_rspcTemp);

                // Each result wraps a PSSnapInInfo. The first one whose Description equals the
                // Exchange admin text supplies the snap-in name. If none matches,
                // m_ExchangeSnapAdmin stays null.
                results = m_riTemp.Invoke("Get-PSSnapin -registered");
                PSSnapInInfo info = null;
                if ((results != null))
                {
                    foreach (PSObject result in results)
                    {
                        if (result.BaseObject is PSSnapInInfo)
                        {
                            info = (PSSnapInInfo)result.BaseObject;
                            if (info.Description.CompareTo("Admin Tasks for the Exchange Server") == 0)
                            {
                                m_ExchangeSnapAdmin = info.Name;
                                break;
                            }
                        }
                    }

                }
                
                // The discovery runspace and its invoker are released before the real runspace is
                // built, so only m_rspc and m_rspcRBL stay open after Init.
                if(m_riTemp != null)
                {
                    m_riTemp.Dispose();
                    m_riTemp = null;
                }

                if(m_rspcTemp != null)
                {
                    m_rspcTemp.Dispose();
                    m_rspcTemp.Close();
                }

                // A fresh configuration that holds only the Exchange snap-in: the discovered name
                // when there is one, otherwise the fixed admin snap-in name. Any warning from
                // AddPSSnapIn lands in warning and is not checked.
                m_rc = RunspaceConfiguration.Create();
                if (m_ExchangeSnapAdmin != null)
                {
                    m_rc.AddPSSnapIn(m_ExchangeSnapAdmin, out warning);
                }
                else
                {
                    m_rc.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out warning);
                }
                m_rspc = RunspaceFactory.CreateRunspace(m_rc);
                m_rspc.Open();
                trc.Trace(4, 2, "[ MonadTasks ] RunspaceFactory Open");
                m_ri = new RunspaceInvoke(m_rspc);
                // m_host is created before the restore runspace so that the restore pipeline's
                // host output goes to MyHost, which holds a reference to the same trace log.
                m_host = new MyHost(ref trc);

                // The restore runspace shares m_rc with m_rspc, so it has the same Exchange
                // snap-in loaded, but it is a separate runspace. A restore that is running
                // therefore does not tie up m_ri.
                m_rspcRBL = RunspaceFactory.CreateRunspace(m_host, m_rc);
                m_rspcRBL.Open();
                m_riRBL = new RunspaceInvoke(m_rspcRBL);
            }
            catch (RuntimeException exp)
            {
                // Only RuntimeException is caught here, so other exception types reach the COM
                // caller. Clearing m_bInit lets the next Init call try again with a new TraceLog.
                iRetVal = 56;
                m_bInit = false;
                trc.Trace(1, 2, exp.Message);
            }
            trc.Trace(5, 4098, strFunction);
            return iRetVal;
        }

        /*
        @return  : 0 means success
                   56 means run-space open failed
*/
        public int Init2([MarshalAs(UnmanagedType.LPWStr)] String DomainName, [MarshalAs(UnmanagedType.LPWStr)] String UserName, [MarshalAs(UnmanagedType.LPWStr)] String UserPass)
        {
            int iRetVal = 0;
            string strFunction = "MWInvoke::Init2";
            string CommandToAdd;
            string strHostName;
            string Logmsg;
            string PSCommandFile = "";

            // Skips setup when Init, or an earlier successful Init2, already ran. In that case trc
            // is the log those calls created.
            if (m_bInit)
            {
                trc.Trace(2, 2, "Skip initialization, it was already initialized.");
                return iRetVal;
            }

            trc = new TraceLog(m_ITrace);
            trc.Trace(5, 258, strFunction);
            
            try
            {
                // A default local runspace with no Exchange snap-in. The Exchange cmdlets become
                // available in it only after Import-PSSession below pulls them in from the remote
                // session.
                m_rspc = RunspaceFactory.CreateRunspace();
                m_rspc.Open();
                m_ri = new RunspaceInvoke(m_rspc);

                strHostName = System.Net.Dns.GetHostName();

                // An empty user name means the remote session is opened as the current process
                // identity, with no explicit credential.
                if (UserName.Length == 0)
                {
                    CommandToAdd = "$Session = New-PSSession -ConfigurationName Microsoft.Exchange -ConnectionUri http://" + strHostName + "/PowerShell/ -Authentication Kerberos;" +
                    "Import-PSSession $Session;";
                }
                else
                {
                    // A fresh random token names the temp password file and is passed to the
                    // snippet that reads the file back, so each call uses its own file.
                    string ott = GenerateOneTimeToken();
                    PSCommandFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), ott);
                    string PSStatement=""; 
                    // When the password file or snippet can't be made, the Password2PSCmd code
                    // (55) is returned at once and the session command is never run. m_bInit stays
                    // false in that case.
                    iRetVal = Password2PSCmd(UserPass, PSCommandFile, ott, out PSStatement);
                    if (iRetVal != 0)
                    {
                        trc.Trace(1, 2, "Failed to build a PS command in Init2");
                        return iRetVal;
                    }

                    CommandToAdd = PSStatement +  
                        " $cred = New-Object -TypeName System.Management.Automation.PSCredential '" + HelpClass.wrapStringParamer(DomainName + "\\" + UserName) + "',$a; " +
                    "$Session = New-PSSession -ConfigurationName Microsoft.Exchange -ConnectionUri http://" + strHostName + "/PowerShell/ -Authentication Kerberos -Credential $cred; " +
                    "Import-PSSession $Session;";
                }
                trc.Trace(4, 2, "[ MonadTasks ] Ready to Init.");

                // With RETRYMAXTIME set to 1 the loop body runs once. The !m_bInit condition would
                // also end the loop as soon as an attempt succeeds.
                const int RETRYMAXTIME = 1;

                for (int i = 0; i < RETRYMAXTIME && !m_bInit; i++)
                {
                    try
                    {
                        Logmsg = String.Format("Initialize Remote Powershell: the {0} time.", (i + 1));
                        trc.Trace(4, 2, Logmsg);

                        IList results = null;

                        try
                        {
                            // A failure to set the execution policy is only logged. The session
                            // import below is attempted anyway.
                            m_ri.Invoke("Set-ExecutionPolicy -ExecutionPolicy RemoteSigned -force");
                        }
                        catch (Exception e)
                        {
                            Logmsg = String.Format("Failed to set  ExecutionPolicy  for Powershell {0}", e.Message);
                            trc.Trace(1, 2, Logmsg);
                        }

                        // The whole script runs as one Invoke call, so the $Session and $cred
                        // variables persist in m_rspc. Any output object is treated as an error:
                        // it is logged and marks the attempt as failed. Only an empty result
                        // counts as success.
                        m_ri.Invoke(CommandToAdd, null, out results);
                        if (results != null && results.Count > 0)
                        {
                            foreach (PSObject item in results)
                            {
                                trc.Trace(1, 2, item.ToString());
                            }
                            m_bInit = false;                            
                        }
                        else
                        {
                            m_bInit = true;
                        }
                    }
                    catch (Exception e)
                    {
                        m_bInit = false;
                        Logmsg = String.Format("Failed to initialize Remote Powershell: the {0} time, Exception:{1}", (i + 1), e.Message);
                        trc.Trace(1, 2, Logmsg);
                    }
                    finally
                    {
                        // Runs after each attempt, whether it succeeded or not, so the temporary
                        // password file is removed once the command has used it. When no
                        // credential was given, PSCommandFile is empty and nothing is deleted.
                        if (System.IO.File.Exists(PSCommandFile))
                        {
                            System.IO.File.Delete(PSCommandFile);
                        }
                    }
                }
                // m_bInit reflects only the last attempt. If it is still false, the method reports
                // 56.
                if (!m_bInit)
                {
                    iRetVal = 56;
                    trc.Trace(1, 2, "Failed to initialize Remote Powershell.");
                }
                else
                {
                    trc.Trace(4, 2, "[ MonadTasks ] Succeed to init RemotePowershell session.");
                }

                try
                {
                    // Asks later directory lookups to search the whole forest. It runs even when
                    // the session failed, and a failure here is only logged and does not change
                    // the return code.
                    m_ri.Invoke("Set-AdServerSettings -ViewEntireForest $True");
                }
                catch (Exception e)
                {
                    Logmsg = String.Format("Failed to set  scope policy  for Powershell {0}", e.Message);
                    trc.Trace(1, 2, Logmsg);
                }
            }
            catch (RuntimeException exp)
            {
                // Catches failures in creating or opening the local runspace. m_bInit keeps its
                // value, so a later Init2 call may retry.
                iRetVal = 56;
                trc.Trace(1, 2, exp.Message);
            }

            trc.Trace(5, 4098, strFunction);

            return iRetVal;
        }

        /// <summary>
        /// Releases the invokers before the runspaces they wrap, closes the restore runspace and
        /// the main runspace, and then removes the snap-in from m_rc using the same name choice
        /// Init made. After Init2, m_rc is null and that step is skipped. The trace log is closed
        /// last so that the final message is still written.
        /// </summary>
        public void DisPose()
        {
            if (m_ri != null)
            {
                m_ri.Dispose();
            }
            if (m_riRBL != null)
            {
                m_riRBL.Dispose();
            }
            if (m_rspcRBL != null)
            {
                m_rspcRBL.Close();
                m_rspcRBL.Dispose();
            }
            if (m_rspc != null)
            {
                m_rspc.Close();
                m_rspc.Dispose();
            }
            if (m_rc != null)
            {
                PSSnapInException warning;
                if (String.IsNullOrEmpty(m_ExchangeSnapAdmin))
                {
                    m_rc.RemovePSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out warning);
                }
                else
                {
                    m_rc.RemovePSSnapIn(m_ExchangeSnapAdmin, out warning);

                }
            }
            if (trc != null)
            {
                trc.Trace(5, 2, "[ MonadTasks ] Object destoryed");
                trc.DisPose();
            }
        }
        /// <summary>
        /// Appends an include or exclude folder list to Params, chosen by bIncludeFolder. A null or
        /// empty array appends nothing, but Params is still traced and 0 is returned. Each
        /// non-empty call appends another switch, so including and then excluding yields both
        /// parameters.
        /// </summary>
        public int SetFolderFilters(
            [MarshalAs(UnmanagedType.Bool)] Boolean bIncludeFolder,
            [MarshalAs(UnmanagedType.SafeArray)] String[] FolderFiltersArray
            )
        {
            string strFunction = "MWInvoke::SetFolderFilters";

            trc.Trace(5, 258, strFunction);

            if (FolderFiltersArray == null || FolderFiltersArray.Length == 0)
            {
            }
            else
            {
                if (bIncludeFolder)
                {
                    Params += " -IncludeFolders ";
                }
                else
                {
                    Params += " -ExcludeFolders ";

                }

                // Every name except the last gets a trailing comma, which forms a PowerShell
                // array. Two folders give " -IncludeFolders  'A', 'B'", where A and B are the
                // names after HelpClass.wrapStringParamer.
                for (int i = 0; i < FolderFiltersArray.Length; i++)
                {
                    if (i == FolderFiltersArray.Length - 1)
                    {
                        Params = Params + " '" + HelpClass.wrapStringParamer(FolderFiltersArray[i]) + "'";
                    }
                    else
                    {
                        Params = Params + " '" + HelpClass.wrapStringParamer(FolderFiltersArray[i]) + "',";
                    }
                }
            }
            trc.Trace(4, 2, Params);
            trc.Trace(5, 4098, strFunction);
            return 0;
        }

        /// <summary>
        /// Adds the date window and any subject, content and attachment keyword lists to Params.
        /// The dates are always added. Each list is added only when it is non-null and non-empty,
        /// using the same comma-separated quoting as the folder filters. Always returns 0.
        /// </summary>
        public int SetMessageFilters(
            [MarshalAs(UnmanagedType.SafeArray)] String[] SubjectKeywordsArray,
            [MarshalAs(UnmanagedType.SafeArray)] String[] ContentsKeywordsArray,
            [MarshalAs(UnmanagedType.SafeArray)] String[] AttachmentsKeywordsArray,
            [MarshalAs(UnmanagedType.U8)] long llStartTime,
            [MarshalAs(UnmanagedType.U8)] long llEndTime
            )
        {
            string strFunction = "MWInvoke::SetMessageFilters";

            trc.Trace(5, 258, strFunction);

            // The long values are Windows FILETIME counts: 100-nanosecond ticks since 1601-01-01
            // UTC. FromFileTime turns them into local DateTime values.
            DateTime dtStartTime = DateTime.FromFileTime(llStartTime);
            DateTime dtEndTime = DateTime.FromFileTime(llEndTime);
            // InvariantCulture formats the dates as MM/dd/yyyy HH:mm:ss whatever the machine
            // locale is, so the cmdlet always receives the same layout, for example '03/05/2021
            // 14:00:00'.
            Params += " -StartDate '" + dtStartTime.ToString(System.Globalization.CultureInfo.InvariantCulture) + "' ";
            Params += " -EndDate '" + dtEndTime.ToString(System.Globalization.CultureInfo.InvariantCulture) + "' ";
            
            if (SubjectKeywordsArray != null && SubjectKeywordsArray.Length != 0)
            {
                Params += " -SubjectKeywords ";

                for (int i = 0; i < SubjectKeywordsArray.Length; i++)
                {
                    if (i == SubjectKeywordsArray.Length - 1)
                    {
                        Params = Params + " '" + HelpClass.wrapStringParamer(SubjectKeywordsArray[i]) + "'";
                    }
                    else
                    {
                        Params = Params + " '" + HelpClass.wrapStringParamer(SubjectKeywordsArray[i]) + "',";
                    }
                }

            }

            if (ContentsKeywordsArray != null && ContentsKeywordsArray.Length != 0)
            {
                Params += " -ContentKeywords ";
                for (int i = 0; i < ContentsKeywordsArray.Length; i++)
                {
                    if (i == ContentsKeywordsArray.Length - 1)
                    {
                        Params = Params + " '" + HelpClass.wrapStringParamer(ContentsKeywordsArray[i]) + "'";
                    }
                    else
                    {
                        Params = Params + " '" + HelpClass.wrapStringParamer(ContentsKeywordsArray[i]) + "',";
                    }
                }
            }

            if (AttachmentsKeywordsArray != null && AttachmentsKeywordsArray.Length != 0)
            {
                Params += " -AttachmentFilenames ";

                for (int i = 0; i < AttachmentsKeywordsArray.Length; i++)
                {
                    if (i == AttachmentsKeywordsArray.Length - 1)
                    {
                        Params = Params + " '" + HelpClass.wrapStringParamer(AttachmentsKeywordsArray[i]) + "'";
                    }
                    else
                    {
                        Params = Params + " '" + HelpClass.wrapStringParamer(AttachmentsKeywordsArray[i]) + "',";
                    }
                }
            }
            trc.Trace(4, 2, Params);

            trc.Trace(5, 4098, strFunction);

            return 0;
        }
        /// <summary>
        /// Extends SetMessageFilters with a locale and an all-content keyword list. The base
        /// filters, including the dates, are appended first through SetMessageFilters, so calling
        /// both methods would add the dates twice.
        /// </summary>
        public int SetMessageFiltersEx(
           [MarshalAs(UnmanagedType.SafeArray)] String[] SubjectKeywordsArray,
           [MarshalAs(UnmanagedType.SafeArray)] String[] ContentsKeywordsArray,
           [MarshalAs(UnmanagedType.SafeArray)] String[] AttachmentsKeywordsArray,
            [MarshalAs(UnmanagedType.SafeArray)] String[] AllContentsArray,
           Int32 LocaleId,
            [MarshalAs(UnmanagedType.U8)] long llStartTime,
            [MarshalAs(UnmanagedType.U8)] long llEndTime
           )
        {
            string strFunction = "MWInvoke::SetMessageFiltersEx";

            trc.Trace(5, 258, strFunction);
            SetMessageFilters(SubjectKeywordsArray, ContentsKeywordsArray, AttachmentsKeywordsArray, llStartTime, llEndTime);
            try
            {
                // The CultureInfo object is built only to check LocaleId. An unknown id throws an
                // ArgumentException (CultureNotFoundException derives from it), so -Locale is left
                // out and the failure is traced.
                System.Globalization.CultureInfo cultInfo = new System.Globalization.CultureInfo(LocaleId);
                Params = Params + " -Locale " + LocaleId +" ";
                    
            }
            catch (ArgumentException)
            {
                trc.Trace(1, 2, "the %d is not a valid Locale Id", LocaleId);
            }
            // The all-content keywords use the same array quoting as the other keyword lists and
            // are skipped when the array is null or empty.
            if(AllContentsArray != null && AllContentsArray.Length != 0)
            {
                Params += " -AllContentKeywords ";

                for (int i = 0; i < AllContentsArray.Length; i++)
                {
                    if (i == AllContentsArray.Length - 1)
                    {
                        Params = Params + " '" + HelpClass.wrapStringParamer(AllContentsArray[i]) + "'";
                    }
                    else
                    {
                        Params = Params + " '" + HelpClass.wrapStringParamer(AllContentsArray[i]) + "',";
                    }
                }

            }

            trc.Trace(4, 2, Params);

            trc.Trace(5, 4098, strFunction);
            return 0;
            
         }
            

        /// <summary>
        /// Appends the general restore options. Each string option is added only when it is
        /// non-null and non-empty, and each number only when it is above 0, so passing 0 leaves the
        /// cmdlet's own default in place. Always returns 0.
        /// </summary>
        public int SetBasicInfo(
            [MarshalAs(UnmanagedType.LPWStr)] String GlobalCatalogServer,
            [MarshalAs(UnmanagedType.LPWStr)] String TargetFolder,
            [MarshalAs(UnmanagedType.LPWStr)] String ReportFile,
            int nBadItemLimits,
            int nMaxThread,
            [MarshalAs(UnmanagedType.Bool)] Boolean bValidateOnly
            )
        {
            string strFunction = "MWInvoke::SetBasicInfo";
            trc.Trace(5, 258, strFunction);
            if ((GlobalCatalogServer != null) && (GlobalCatalogServer != ""))
            {
                Params = Params + " -GlobalCatalog '" + HelpClass.wrapStringParamer(GlobalCatalogServer) + "' ";
            }

            if ((TargetFolder != null) && (TargetFolder != ""))
            {
                Params = Params + " -TargetFolder '" + HelpClass.wrapStringParamer(TargetFolder) + "' ";
                // Remembers that a target folder was requested, so RestoreMailbox also passes
                // -RSGMailbox.
                m_bRestoreToFolder = true;
            }
            if ((ReportFile != null) && (ReportFile != ""))
            {
                Params = Params + " -ReportFile '" + HelpClass.wrapStringParamer(ReportFile) + "' ";
            }

            if (nBadItemLimits > 0)
            {
                Params = Params + " -BadItemLimit " + nBadItemLimits;
            }

            if (nMaxThread > 0)
            {
                Params = Params + " -MaxThreads " + nMaxThread;
            }
            if (bValidateOnly)
            {
                // The explicit :$true form is used so the switch cannot be read as taking the next
                // token as its value.
                Params = Params + " -ValidateOnly:$true ";

            }
            trc.Trace(4, 2, Params);
            
            trc.Trace(5, 4098, strFunction);
            return 0;
        }
        /// <summary>
        /// Turns a PowerShell error list into an exception. ErrorCode is set to possibleError when
        /// the list is non-empty, and then the first error is logged and thrown as a
        /// RuntimeException. The caller's catch block therefore decides the final code:
        /// RemoveRSGGroup, for example, ends with 1 and not 13. An empty list leaves ErrorCode at
        /// 0.
        /// </summary>
        private void CheckErrorList(IList errList, int possibleError, ref int ErrorCode)
        {
            ErrorCode = 0;
            if(errList.Count > 0)
            {
                ErrorCode = possibleError;
            }

            // The loop never gets past its first element, because the throw leaves the method. Any
            // later errors are neither logged nor thrown.
            foreach (PSObject errinfo in errList)
            {
                trc.Trace(1, 2, errinfo.ToString());
                throw new RuntimeException(errinfo.ToString());
            }

        }

        /// <summary>
        /// Mounts the named database by running the command on a worker thread and waiting for it.
        /// The result is 0 on success, 3 when no name is given, and 1 on a command failure or a
        /// timeout.
        /// </summary>
        public int MountDatabase([MarshalAs(UnmanagedType.LPWStr)] String strDatabaseDN,  int iTimeout)
        {
            m_ErrorCode = 0;
            string cmdString;
            string funName = "MWInvoke::MountDatabase";
            trc.Trace(5, 258, funName);
            if ((strDatabaseDN == null) || ("" == strDatabaseDN))
            {
                m_ErrorCode = 3;
                trc.Trace(1, 2, "Database Name not provided");
            }
            else
            {
                cmdString = "mount-database '" + HelpClass.wrapStringParamer(strDatabaseDN) + "'";
                trc.Trace(4, 2, cmdString);
                // The command is passed to AsyncInvokeRoutine through m_commonCmd. It must be set
                // before the thread starts.
                m_commonCmd = cmdString;
                Thread mountThread = new Thread(new ThreadStart(AsyncInvokeRoutine));
                mountThread.Start();
                // Waits up to 300000 ms (five minutes). On timeout m_ri.Stop() stops the pipeline
                // running on the main runspace, so that the worker's Invoke can end, and the
                // method returns 1.
                if (!mountThread.Join(300000))
                {
                    m_ErrorCode = 1;
                    trc.Trace(2, 2, "execute command {0} timeout", m_commonCmd);
                    m_ri.Stop();
                }

            }
            trc.Trace(5, 4098, funName);
            return m_ErrorCode;
        }

        /// <summary>
        /// Same pattern as MountDatabase, but -confirm:$false suppresses the cmdlet's confirmation
        /// prompt. The code is 3 for a missing name, otherwise whatever the worker or the timeout
        /// left in m_ErrorCode.
        /// </summary>
        public int DismountDatabase([MarshalAs(UnmanagedType.LPWStr)] String strDatabaseDN, int iTimeout)
        {
            string cmdString;
            int iRetVal = 0;
            string funName = "MWInvoke::DismountDatabase";
            trc.Trace(5, 258, funName);
            if ((strDatabaseDN == null) || ("" == strDatabaseDN))
            {
                trc.Trace(1, 2, "Database Name not provided");
                iRetVal = 3;
            }
            else
            {
                cmdString = "dismount-database '" + HelpClass.wrapStringParamer(strDatabaseDN) + "' -confirm:$false";
                trc.Trace(4, 2, cmdString);
                m_commonCmd = cmdString;
                Thread mountThread = new Thread(new ThreadStart(AsyncInvokeRoutine));
                mountThread.Start();
                // This wait is 30000 ms (30 seconds), a tenth of the mount wait.
                if (!mountThread.Join(30000))
                {
                    m_ErrorCode = 1;
                    trc.Trace(2, 2, "execute command {0} timeout", m_commonCmd);
                    m_ri.Stop();
                }
            }
            trc.Trace(5, 4098, funName);
            // A validation code takes priority. Otherwise the worker's result is returned, which
            // AsyncInvokeRoutine resets to 0 at its start.
            return (iRetVal != 0) ? iRetVal : m_ErrorCode;
        }
        
        /// <summary>
        /// Returns mailboxes in pages of MblPageSize. A call with a database DN runs the query,
        /// caches every row and returns page 0. Calls with an empty DN return the next cached page.
        /// The result is 30 while more pages remain, 0 after the last page, and 13 on a query
        /// failure or when nothing is cached.
        /// </summary>
        public int GetMailboxTable([MarshalAs(UnmanagedType.LPWStr)] String strMDBDN, out CMMailboxList MBList, int iTimeout)
        {
            string cmdString;
            int iRetVal = 0, ErrorCode = 0;
            string funName = "MWInvoke::GetMailboxTable";
            trc.Trace(5, 258, funName);

            // The list is allocated with room for 1500 items, which covers a full page of 1000.
            MBList = new CMMailboxList(1500);
            MBList.imbItemCount = 0;

            // A non-empty DN starts a fresh query and restarts paging. An empty DN jumps straight
            // to Send_Result when a cache exists, and returns 13 when there is none.
            if ((strMDBDN != null) && ("" != strMDBDN))
            {
                cmdString = "get-mailboxstatistics -Database '" + HelpClass.wrapStringParamer(strMDBDN) + "'";
                iCurrentMBPage = 0;
            }
            else if (FullMBItems == null)
            {
                iRetVal = 13;
                trc.Trace(1, 2, "FullMBItems is NULL");
                goto Common_Exit;
            }
            else
            {
                goto Send_Result;
            }

            trc.Trace(4, 2, cmdString);

            ICollection<PSObject> results = null;
            try
            {
                IList errResults;
                results = m_ri.Invoke(cmdString, null, out errResults);
                CheckErrorList(errResults, 13, ref ErrorCode);
            }
            catch (RuntimeException exp)
            {
                iRetVal = 13;
                trc.Trace(1, 2, exp.Message);
                goto Common_Exit;
            }
            // The cache is replaced on each query. Rows whose DisplayName is null are skipped and
            // don't advance iMBCount.
            FullMBItems = new CMMailboxItem[results.Count];

            int iMBCount = 0;
            foreach (PSObject result in results)
            {
                if (result.Members["DisplayName"].Value != null)
                {
                    FullMBItems[iMBCount].sDisplayName = (result.Members["DisplayName"].Value).ToString();
                    FullMBItems[iMBCount].sGuid = result.Members["MailboxGuid"].Value.ToString();
                    // TotalItemSize is read as text and passed to HelpClass.StringToInt64 with 10
                    // as its second argument.
                    FullMBItems[iMBCount].ExtendedSize = HelpClass.StringToInt64(result.Members["TotalItemSize"].Value.ToString(), 10);

                    iMBCount++;
                }
            }
        Send_Result:
            if (FullMBItems == null)
            {
                iRetVal = 13;
                trc.Trace(1, 2, "FullMBItems is NULL");
                goto Common_Exit;
            }

            // Items left is the cache length minus the items already handed out, capped at the
            // page size. With 2500 cached rows, page 0 gets 1000, page 1 gets 1000 and page 2 gets
            // 2500 - 2000 = 500.
            MBList.imbItemCount = ((FullMBItems.GetLength(0) - (iCurrentMBPage * MblPageSize)) > MblPageSize) ? MblPageSize : (FullMBItems.GetLength(0) - (iCurrentMBPage * MblPageSize));
            trc.Trace(5, 2, "MBList.imbItemCount = {0}", MBList.imbItemCount);

            // j walks the cache from the page start, while k fills the output list from index 0.
            for (int j = iCurrentMBPage * MblPageSize, k = 0; j < iCurrentMBPage * MblPageSize + MBList.imbItemCount; j++, k++)
            {
                MBList.cmmbItem[k].sDisplayName = FullMBItems[j].sDisplayName;
                MBList.cmmbItem[k].sGuid = FullMBItems[j].sGuid;
                MBList.cmmbItem[k].ExtendedSize = FullMBItems[j].ExtendedSize;
            }

            // A return of 30 tells the caller to call again with an empty DN. In the 2500-row
            // example, pages 0 and 1 return 30, and page 2 returns 0 because 2000 + 500 is not
            // below 2500.
            if ((iCurrentMBPage * MblPageSize + MBList.imbItemCount) < FullMBItems.GetLength(0))
            {
                iRetVal = 30;
            }
            // The page index advances after each successful page, so the next empty-DN call
            // continues where this one stopped.
            iCurrentMBPage++;

            Common_Exit:
            trc.Trace(5, 4098, funName);
            return iRetVal;
        }
        /// <summary>
        /// Creates a recovery storage group on the given server. A null group name returns 5 and a
        /// null server returns 7. The log and system folder paths are added only when they are
        /// non-empty. A command failure returns 13.
        /// </summary>
        public int CreateRSGGroup([MarshalAs(UnmanagedType.LPWStr)] String strRSGName,
            [MarshalAs(UnmanagedType.LPWStr)] String strServer,
            [MarshalAs(UnmanagedType.LPWStr)] String strLogFolder,
            [MarshalAs(UnmanagedType.LPWStr)] String strSystemFolder,
            int iTimeout)
        {
            string cmdString;
            int iRetVal = 0;
            string funName = "MWInvoke::CreateRSGGroup";
            trc.Trace(5, 258, funName);
            if (strRSGName == null)
            {
                iRetVal = 5;
            }
            else if (strServer == null)
            {
                iRetVal = 7;
            }
            else
            {
                cmdString = "new-storagegroup -Recovery:$true -server '" + HelpClass.wrapStringParamer(strServer) + "' -Name '" + HelpClass.wrapStringParamer(strRSGName) + "'";
                if ((strLogFolder != null) && ("" != strLogFolder))
                    cmdString = cmdString + " -LogFolder '" + HelpClass.wrapStringParamer(strLogFolder) + "' ";
                if ((strSystemFolder != null) && ("" != strSystemFolder))
                    cmdString = cmdString + " -SystemFolderPath '" + HelpClass.wrapStringParamer(strSystemFolder) + "' ";

                trc.Trace(4, 2, cmdString);

                ICollection<PSObject> results = null;
                try
                {
                    IList errResults;
                    results = m_ri.Invoke(cmdString, null, out errResults);
                    CheckErrorList(errResults, 13, ref iRetVal);
                }
                catch (RuntimeException exp)
                {
                    iRetVal = 13;
                    trc.Trace(1, 2, exp.Message);
                }
            }
            trc.Trace(5, 4098, funName);
            return iRetVal;
        }

        /// <summary>
        /// Removes a mailbox database without a confirmation prompt. A null DN returns 5, and a
        /// command failure returns 13.
        /// </summary>
        public int RemoveDatabase([MarshalAs(UnmanagedType.LPWStr)] String strDBDN, int iTimeout)
        {
            string cmdString;
            int iRetVal = 0;
            string funName = "MWInvoke::RemoveDatabase";
            trc.Trace(5, 258, funName);
            if (strDBDN == null)
            {
                iRetVal = 5;
            }
            else
            {
                cmdString = "remove-mailboxdatabase -confirm:$false '" + HelpClass.wrapStringParamer(strDBDN) + "' ";

                trc.Trace(4, 2, cmdString);

                ICollection<PSObject> results = null;
                try
                {
                    IList errResults;
                    results = m_ri.Invoke(cmdString, null, out errResults);
                    CheckErrorList(errResults, 13, ref iRetVal);
                }
                catch (RuntimeException exp)
                {
                    iRetVal = 13;
                    trc.Trace(1, 2, exp.Message);
                }
            }
            trc.Trace(5, 4098, funName);
            return iRetVal;
        }
        
        /// <summary>
        /// Creates a recovery database in the given storage group for the database being recovered.
        /// Any of the three required names being null returns 3. The EDB path is optional, and a
        /// command failure returns 13.
        /// </summary>
        public int CreateRSGDB([MarshalAs(UnmanagedType.LPWStr)] String strRSGDBName,
            [MarshalAs(UnmanagedType.LPWStr)] String strDBDNtoRecover,
            [MarshalAs(UnmanagedType.LPWStr)] String strRSGGroupDN,
            [MarshalAs(UnmanagedType.LPWStr)] String strEDBPath,
            int iTimeout)
        {
            string cmdString;
            int iRetVal = 0;
            string funName = "MWInvoke::CreateRSGDB";
            trc.Trace(5, 258, funName);
            if ((strDBDNtoRecover == null) || (strRSGDBName == null) || (strRSGGroupDN == null))
            {
                iRetVal = 3;
            }
            else
            {
                cmdString = "new-mailboxdatabase -Name '" + HelpClass.wrapStringParamer(strRSGDBName) + "' -MailboxDatabaseToRecover '" + HelpClass.wrapStringParamer(strDBDNtoRecover) + "'  -StorageGroup '" + HelpClass.wrapStringParamer(strRSGGroupDN) + "' ";
                if ((strEDBPath != null) && ("" != strEDBPath))
                    cmdString = cmdString + " -EDBFilePath '" + HelpClass.wrapStringParamer(strEDBPath) + "'";

                trc.Trace(4, 2, cmdString);

                ICollection<PSObject> results = null;
                try
                {
                    IList errResults;
                    results = m_ri.Invoke(cmdString, null, out errResults);
                    CheckErrorList(errResults, 13, ref iRetVal);
                }
                catch (RuntimeException exp)
                {
                    iRetVal = 13;
                    trc.Trace(1, 2, exp.Message);
                }
            }
            trc.Trace(5, 4098, funName);
            return iRetVal;
        }

        /// <summary>
        /// Removes a storage group without a confirmation prompt. A null DN returns 3.
        /// </summary>
        public int RemoveRSGGroup([MarshalAs(UnmanagedType.LPWStr)] String RSGDN)
        {
            string cmdString;
            int iRetVal = 0;
            string funName = "MWInvoke::RemoveRSGGroup";
            trc.Trace(5, 258, funName);
            if (RSGDN == null)
            {
                iRetVal = 3;
            }
            else
            {
                cmdString = "remove-storagegroup -confirm:$false -identity '" + HelpClass.wrapStringParamer(RSGDN) + "' ";
                trc.Trace(4, 2, cmdString);

                ICollection<PSObject> results = null;
                try
                {
                    IList errResults;
                    results = m_ri.Invoke(cmdString, null, out errResults);
                    CheckErrorList(errResults, 13, ref iRetVal);
                }
                catch (RuntimeException exp)
                {
                    // Because CheckErrorList throws after setting 13, both a thrown exception and
                    // a non-empty error list end here, so this method reports 1 for every command
                    // failure.
                    iRetVal = 1;
                    trc.Trace(1, 2, exp.Message);
                }
            }
            trc.Trace(5, 4098, funName);
            return iRetVal;
        }

        /// <summary>
        /// Meant to be called from another thread while RestoreMailbox is blocked in Join. Stop
        /// ends the pipeline running on the restore runspace. If that makes Invoke throw a
        /// RuntimeException, RestoreMailboxRoutine records 53.
        /// </summary>
        public void CancelRestoreMailbox()
        {
            if (m_RestoreMailboxThread != null)
            {
                m_riRBL.Stop();
            }
        }
        /// <summary>
        /// Worker-thread body for mount and dismount. It runs m_commonCmd on m_ri and stores 0 or 1
        /// in m_ErrorCode for the waiting caller. m_ErrorCode is reset at the start, so an earlier
        /// failure can't leak into this result.
        /// </summary>
        private void AsyncInvokeRoutine()
        {
            int err;
            string funName = "MWInvoke::AsyncInvokeRoutine";
            trc.Trace(5, 258, funName);
            err = 0;
            m_ErrorCode = 0;

            ICollection<PSObject> results = null;
            try
            {
                IList errResults;
                results = m_ri.Invoke(m_commonCmd, null, out errResults);
                // An error list makes CheckErrorList throw, and that lands in the RuntimeException
                // handler below, so both kinds of failure end as 1.
                CheckErrorList(errResults, 1, ref err);
            }
            catch (RuntimeException exp)
            {
                err = 1;
                trc.Trace(1, 2, exp.Message);
                // Besides the trace line, the error is passed to the trace object's OnError with
                // code 1.
                trc.OnError(0, "", exp.Message, err);

            }
            catch (ThreadAbortException exp)
            {
                err = 1;
                trc.Trace(2, 2, " caught ThreadAbortException ");
                trc.Trace(2, 2, exp.Message);

            }
            m_ErrorCode = err;

            trc.Trace(5, 4098, funName);

        }
        /// <summary>
        /// Worker-thread body for RestoreMailbox. It runs the prepared command on the restore
        /// runspace. Failures end as 53 in m_ErrorCode: an error list makes CheckErrorList set 13
        /// and throw, and the handler below then overwrites that with 53.
        /// </summary>
        private void RestoreMailboxRoutine()
        {
            int err;
            string funName = "MWInvoke::RestoreMailboxRoutine";
            trc.Trace(5, 258, funName);
            err = 0;
            m_ErrorCode = 0;

            ICollection<PSObject> results = null;
            try
            {
                IList errResults;
                results = m_riRBL.Invoke(m_restoreMailboxCmd, null, out errResults);
                CheckErrorList(errResults, 13, ref err);
            }
            catch (RuntimeException exp)
            {
                err = 53;
                trc.Trace(1, 2, exp.Message);
                trc.OnError(0, "", exp.Message, err);

            }
            catch (ThreadAbortException exp)
            {
                err = 53;
                trc.Trace(2, 2, " caught ThreadAbortException ");
                trc.Trace(2, 2, exp.Message);
                trc.OnError(0, "", exp.Message, err);

            }
            m_ErrorCode = err;

            trc.Trace(5, 4098, funName);

        }

        /// <summary>
        /// Builds the restore-mailbox command, runs it on a worker thread and blocks until that
        /// thread finishes, with no time limit. It returns 4 for an empty mailbox id, otherwise 0
        /// or 53 from RestoreMailboxRoutine. The worker thread exists so that CancelRestoreMailbox,
        /// called from another thread, can see m_RestoreMailboxThread set and stop the restore.
        /// </summary>
        public int RestoreMailbox([MarshalAs(UnmanagedType.LPWStr)] String strMailboxGuid, [MarshalAs(UnmanagedType.LPWStr)] String strRSGDN, int iTimeout)
        {

            string funName = "MWInvoke::RestoreMailbox";

            trc.Trace(5, 258, funName);

            if ((strMailboxGuid == null) || ("" == strMailboxGuid))
            {
                trc.Trace(1, 2, "MailboxName is empty");
                return 4;
            }

            // The mailbox and recovery database names are quoted through
            // HelpClass.wrapStringParamer, like every other value placed in a command string.
            m_restoreMailboxCmd = "restore-mailbox -confirm:$false -identity '" + HelpClass.wrapStringParamer(strMailboxGuid) + "' -RSGDatabase '" + HelpClass.wrapStringParamer(strRSGDN) + "'";

            // With a target folder set, the same mailbox id is also given as the source mailbox in
            // the recovery database.
            if (m_bRestoreToFolder)
                m_restoreMailboxCmd +=      " -RSGMailbox '" + HelpClass.wrapStringParamer(strMailboxGuid) + "' ";
            // Params is not cleared here, so filters and options set once apply to every later
            // restore made by this object. They must be set before this call.
            m_restoreMailboxCmd += Params;

            trc.Trace(4, 2, m_restoreMailboxCmd);
            m_RestoreMailboxThread = new Thread(new ThreadStart(RestoreMailboxRoutine));
            m_RestoreMailboxThread.Start();
            m_RestoreMailboxThread.Join();

            // Cleared after Join, so a CancelRestoreMailbox call that comes later does nothing.
            m_RestoreMailboxThread = null;

            trc.Trace(5, 4098, funName);

            return m_ErrorCode;
        }

        /// <summary>
        /// Reads the copy status of a storage group. A null name returns 28, and a query failure
        /// returns 28. Otherwise the result is 0 when SummaryCopyStatus is Healthy and 1 for any
        /// other status.
        /// </summary>
        public int GetStorageGroupCopyStatus([MarshalAs(UnmanagedType.LPWStr)] String StorageGroupDN, int iTimeout)
        {
            string cmdString;
            int iRetVal = 0;
            string funName = "MWInvoke::GetStorageGroupCopyStatus";
            trc.Trace(5, 258, funName);
            if (StorageGroupDN == null)
            {
                iRetVal = 28;
                trc.Trace(1, 2, "Storage Group name or DN not provided");
            }
            else
            {
                cmdString = "get-storagegroupcopystatus '" + HelpClass.wrapStringParamer(StorageGroupDN) + "'";

                trc.Trace(4, 2, cmdString);
                ICollection<PSObject> results = null;
                try
                {
                    IList errResults;
                    results = m_ri.Invoke(cmdString, null, out errResults);
                    CheckErrorList(errResults, 28, ref iRetVal);    
                }
                catch (RuntimeException exp)
                {
                    iRetVal = 28;
                    trc.Trace(1, 2, exp.Message);
                }

                // Every result overwrites iRetVal, so with several copies the last one returned
                // decides the outcome.
                if (results != null)
                {
                    foreach (PSObject result in results)
                    {
                        trc.Trace(4, 2, result.Members["SummaryCopyStatus"].Value.ToString());
                        if (result.Members["SummaryCopyStatus"].Value.ToString() == "Healthy")
                        {
                            iRetVal = 0;
                        }
                        else
                        {
                            iRetVal = 1;
                        }
                    }
                }

            }
            trc.Trace(5, 4098, funName);
            return iRetVal;
        }

        /// <summary>
        /// Fills ExchInfo.sDomain from the server's Domain property. An empty name returns 3 and a
        /// query failure returns 1, and in both cases ExchInfo stays a freshly constructed object.
        /// </summary>
        public int GetExchangeServerInfo([MarshalAs(UnmanagedType.LPWStr)] String ServerName, out CExchangeServerInfo ExchInfo)
        {
            string cmdString;
            int iRetVal = 0;
            ExchInfo = new CExchangeServerInfo();
            string funName = "MWInvoke::GetExchangeServerInfo";
            trc.Trace(5, 258, funName);
            if ((ServerName == null) || ("" == ServerName))
            {
                iRetVal = 3;

            }
            else
            {
                cmdString = "get-ExchangeServer -identity '" + HelpClass.wrapStringParamer(ServerName) + "'";
                trc.Trace(4, 2, cmdString);
                ICollection<PSObject> results = null;
                try
                {
                    IList errResults;
                    results = m_ri.Invoke(cmdString, null, out errResults);
                    CheckErrorList(errResults, 1, ref iRetVal);
                }
                catch (RuntimeException exp)
                {
                    iRetVal = 1;
                    trc.Trace(1, 2, exp.Message);
                    goto ExitGetExchangeServerInfo;
                }
                // When several objects come back, the last one's Domain wins.
                foreach (PSObject result in results)
                {

                    ExchInfo.sDomain = result.Members["Domain"].Value.ToString();

                }


            }ExitGetExchangeServerInfo:
            trc.Trace(5, 4098, funName);
            return iRetVal;

        }
        /// <summary>
        /// Looks up a user mailbox and copies its Database and DisplayName into mailboxInfo. An
        /// empty identity returns 3, and a query failure returns 1. When several mailboxes match,
        /// the last one's values remain.
        /// </summary>
        public int GetUserMailboxInfo([MarshalAs(UnmanagedType.LPWStr)] String userLegacy, out CMailboxInfo mailboxInfo)
        {
            string cmdString;
            int iRetVal = 0;
            mailboxInfo = new CMailboxInfo();
            string funName = "MWInvoke::GetUserMailboxInfo";
            trc.Trace(5, 258, funName);
            if ((userLegacy == null) || ("" == userLegacy))
            {
                iRetVal = 3;

            }
            else
            {
                cmdString = "get-Mailbox -identity '" + HelpClass.wrapStringParamer(userLegacy) + "'-RecipientType UserMailbox";
                trc.Trace(4, 2, cmdString);
                ICollection<PSObject> results = null;
                try
                {
                    IList errResults;
                    results = m_ri.Invoke(cmdString, null, out errResults);
                    CheckErrorList(errResults, 1, ref iRetVal);
                }
                catch (RuntimeException exp)
                {
                    iRetVal = 1;
                    trc.Trace(1, 2, exp.Message);
                    goto ExitGetUserMailboxInfo;
                }
                foreach (PSObject result in results)
                {

                    mailboxInfo.sMDBname = result.Members["Database"].Value.ToString();
                    mailboxInfo.sDisplayName = result.Members["DisplayName"].Value.ToString();


                }


            }
            ExitGetUserMailboxInfo:
            trc.Trace(5, 4098, funName);
            return iRetVal;

        }
        
        /// <summary>
        /// Maps a public folder identity to its content mailbox name. It returns 3 for an empty
        /// identity and 1 on failure, and publicMailboxName is then left as the empty string.
        /// </summary>
        int GetMailBoxNameFromPublicFolderName(string userLegacy, out string publicMailboxName)
        {
            string cmdString;
            int iRetVal = 0;
            string funName = "MWInvoke::GetMailBoxNameFromPublicFolderName";
            trc.Trace(5, 258, funName);
            publicMailboxName = "";
            if ((userLegacy == null) || ("" == userLegacy))
            {
                iRetVal = 3;

            }
            else
            {
                cmdString = "Get-PublicFolder  -Identity '" + HelpClass.wrapStringParamer(userLegacy) + "'";
                trc.Trace(4, 2, cmdString);
                ICollection<PSObject> results = null;
                try
                {
                    IList errResults;
                    results = m_ri.Invoke(cmdString, null, out errResults);
                    CheckErrorList(errResults, 1, ref iRetVal);
                }
                catch (RuntimeException exp)
                {
                    iRetVal = 1;
                    trc.Trace(1, 2, exp.Message);
                    goto Try_GetMailBoxNameFromPublicFolderName;
                }
                // When several folders match, the last one's ContentMailBoxName is kept.
                foreach (PSObject result in results)
                {
                    publicMailboxName = result.Members["ContentMailBoxName"].Value.ToString();
                }


            }
            Try_GetMailBoxNameFromPublicFolderName:
            trc.Trace(5, 4098, funName);
            return iRetVal;

        }

        /// <summary>
        /// Two lookups run in sequence: first the public folder's content mailbox name, then that
        /// public mailbox's database, display name, Exchange GUID and server. A non-zero code from
        /// the first step is returned unchanged and the second step is skipped.
        /// </summary>
        public int GetPublicMailBoxInfo([MarshalAs(UnmanagedType.LPWStr)] String userLegacy, out CPublicMailBoxInfo publicMailboxInfo)
        {
            string cmdString;
            int iRetVal = 0;
            publicMailboxInfo = new CPublicMailBoxInfo();
            string funName = "MWInvoke::CPublicMailBoxInfo";
            trc.Trace(5, 258, funName);
            if ((userLegacy == null) || ("" == userLegacy))
            {
                iRetVal = 3;

            }
            else
            {

                string tempMailboxName = "";
                // The first lookup's code becomes this method's result when it fails (3 or 1), so
                // the caller can't tell which step failed.
                iRetVal = GetMailBoxNameFromPublicFolderName(userLegacy, out tempMailboxName);
                if (iRetVal != 0)
                {
                    goto Try_GetPublicMailBoxInfo;
                }

                cmdString = "Get-Mailbox -public -identity '" + HelpClass.wrapStringParamer(tempMailboxName) + "'";
                trc.Trace(4, 2, cmdString);
                ICollection<PSObject> results = null;
                try
                {
                    IList errResults;
                    results = m_ri.Invoke(cmdString, null, out errResults);
                    CheckErrorList(errResults, 1, ref iRetVal);
                }
                catch (RuntimeException exp)
                {
                    iRetVal = 1;
                    trc.Trace(1, 2, exp.Message);
                    goto Try_GetPublicMailBoxInfo;
                }
                foreach (PSObject result in results)
                {

                    publicMailboxInfo.sMDBname = result.Members["Database"].Value.ToString();
                    publicMailboxInfo.sDisplayName = result.Members["DisplayName"].Value.ToString();
                    publicMailboxInfo.sGuid = result.Members["ExchangeGuid"].Value.ToString();
                    publicMailboxInfo.sServerName = result.Members["ServerName"].Value.ToString();

                }


            }
            Try_GetPublicMailBoxInfo:
            trc.Trace(5, 4098, funName);
            return iRetVal;

        }

        /// <summary>
        /// Creates a user with a mailbox. The password never appears in the command text: it is
        /// written to a temp file, read back into $a by a snippet, and passed as -password $a. It
        /// returns 3 when a required field is empty, 55 when the password file fails, and 50 when
        /// the cmdlet fails.
        /// </summary>
        public int CreateMailbox( [MarshalAs(UnmanagedType.LPWStr)]String Name,
              [MarshalAs(UnmanagedType.LPWStr)]String Database,
              [MarshalAs(UnmanagedType.LPWStr)]String OrganizationUnit,
              [MarshalAs(UnmanagedType.LPWStr)]String password,
              [MarshalAs(UnmanagedType.LPWStr)]String UserPrincpleName,
              [MarshalAs(UnmanagedType.LPWStr)]String Alias,
              [MarshalAs(UnmanagedType.LPWStr)]String DisplayName,
              [MarshalAs(UnmanagedType.LPWStr)]String LastName,
              [MarshalAs(UnmanagedType.LPWStr)]String FirstName,
              [MarshalAs(UnmanagedType.LPWStr)]String Initials,
              [MarshalAs(UnmanagedType.Bool)]Boolean ResetPasswordOnLogon,
              [MarshalAs(UnmanagedType.LPWStr)]String samAccountName
            )
        { 
            string cmdString;
            int iRetVal = 0;
            string pwdFile="";
            string preCommand;

            string funName = "MWInvoke::CreateMailbox";
            trc.Trace(5, 258, funName);
            // Name, Database, OrganizationUnit, password and UserPrincpleName are required. The
            // remaining fields are added to the command only when they are non-empty.
            if ((Name == null || "" == Name) ||
                (Database == null || "" == Database) ||
                (OrganizationUnit == null || "" == OrganizationUnit) ||
                (password == null || "" == password) ||
                (UserPrincpleName == null || "" == UserPrincpleName))
            {
                
                trc.Trace(1, 2, "Madatory fileds can't be empty");
                return 3;
            }

            
            SecureString sPass = new SecureString();
            foreach (char item in password.ToCharArray()) 
            {
                sPass.AppendChar(item);
            }
            
            // The token doubles as the temp file name and as the argument the snippet passes to
            // gpott. It must be the same value in both places, or the snippet won't find the file.
            string ott = GenerateOneTimeToken();
            pwdFile= System.IO.Path.Combine(System.IO.Path.GetTempPath(), ott);

            // On failure the method jumps to the exit label, which still deletes the file in case
            // part of it was written.
            iRetVal = Password2PSCmd(password, pwdFile, ott, out preCommand);

            if (iRetVal != 0)
            {
                trc.Trace(1, 2, "Failed to build a PS command in CreateMailbox");
                goto ExitCreateMailbox;
            }


            // $a is set in this runspace by preCommand before this command runs, so the password
            // is passed by variable and not as literal text.
            cmdString = "New-Mailbox -Name '" + HelpClass.wrapStringParamer(Name) + "' -UserPrincipalName '" + HelpClass.wrapStringParamer(UserPrincpleName) + "' -OrganizationalUnit '" + HelpClass.wrapStringParamer(OrganizationUnit) + "' -Database '" + HelpClass.wrapStringParamer(Database) + "' -password $a";
            if ((Alias != null) && ("" != Alias))
            {
                cmdString = cmdString + " -alias '" + HelpClass.wrapStringParamer(Alias) + "' ";
            }
            if ((DisplayName != null) && ("" != DisplayName))
            {
                cmdString = cmdString + " -DisplayName '" + HelpClass.wrapStringParamer(DisplayName) + "' ";
            }
            if ((LastName != null) && ("" != LastName))
            {
                cmdString = cmdString + " -LastName '" + HelpClass.wrapStringParamer(LastName) + "' ";
            }
            if ((FirstName != null) && ("" != FirstName))
            {
                cmdString = cmdString + " -FirstName '" + HelpClass.wrapStringParamer(FirstName) + "' ";
            }
            if ((Initials != null) && ("" != Initials))
            {
                cmdString = cmdString + " -Initials '" + HelpClass.wrapStringParamer(Initials) + "' ";
            }
            // The switch is always passed with an explicit $true or $false value, so the cmdlet's
            // default never applies.
            if (ResetPasswordOnLogon)
            {
                cmdString = cmdString + " -ResetPasswordOnNextLogon $true";
            }
            else
            {
                cmdString = cmdString + " -ResetPasswordOnNextLogon $false";
            }
            
            if ((samAccountName != null) && ("" != samAccountName))
            {
                cmdString = cmdString + " -samAccountName '" + HelpClass.wrapStringParamer(samAccountName) + "' ";
            }
            trc.Trace(4, 2, cmdString);
            ICollection<PSObject> results = null;
            try
            {
                IList errfResults;
                // Both commands run on m_ri, so $a set by the first one is still defined for the
                // second. errfResults is overwritten by the second Invoke, so only New-Mailbox
                // errors reach CheckErrorList.
                m_ri.Invoke(preCommand, null, out errfResults);
                results = m_ri.Invoke(cmdString, null, out errfResults);
                CheckErrorList(errfResults, 50, ref iRetVal);
            }
            catch (RuntimeException exp)
            {
                trc.Trace(1, 2, exp.Message);
                iRetVal = 50;
            }
        // Deletes the temp password file on every path past the token step, including failures.
        // The File.Exists check skips the delete when the file was never created.
        ExitCreateMailbox:
            if (System.IO.File.Exists(pwdFile))
            {
                System.IO.File.Delete(pwdFile);
            }
            trc.Trace(5, 4098, funName);
            
            return iRetVal;
        }

       /// <summary>
       /// Creates a mail user, but only when Get-User finds no user with that UPN. An existing user
       /// ends the call with 0 and no change. It returns 3 for missing required fields, 1 when the
       /// lookup throws, 55 when the password file fails and 51 when creation fails.
       /// </summary>
       public int CreateMailUser([MarshalAs(UnmanagedType.LPWStr)]String UserName,
         [MarshalAs(UnmanagedType.LPWStr)]String FirstName,
         [MarshalAs(UnmanagedType.LPWStr)]String Password,
         [MarshalAs(UnmanagedType.LPWStr)]String ExternalEmailAddress,
         [MarshalAs(UnmanagedType.LPWStr)]String UserPrincpalName,
         [MarshalAs(UnmanagedType.LPWStr)]String OrganizationalUni,
         [MarshalAs(UnmanagedType.LPWStr)]String Alias
       )
       {
           string cmdString;
           int iRetVal = 0;
           string PSCommandFile = "";
           string funName = "MWInvoke::CreateMailUser";
           trc.Trace(5, 258, funName);
           if ((UserName == null || "" == UserName) ||
               (Password == null || "" == Password) ||
               (ExternalEmailAddress == null || "" == ExternalEmailAddress) ||
               (UserPrincpalName == null || "" == UserPrincpalName) ||
               (OrganizationalUni == null || "" == OrganizationalUni))
           {
               trc.Trace(1, 2, "Madatory fields can't be empty");
               return 3;
           }

           // Errors reported by Get-User through errResults are not checked. Only a thrown
           // RuntimeException counts as a lookup failure.
           cmdString = "Get-User -Identity '"+HelpClass.wrapStringParamer(UserPrincpalName) + "'";
           trc.Trace(4, 2, cmdString);
           
           ICollection<PSObject> results = null;
           try
           {
               IList errResults;
               results = m_ri.Invoke(cmdString, null, out errResults);

           }
           catch (RuntimeException exp)
           {
               iRetVal = 1;
               trc.Trace(1, 2, exp.Message);
               goto ExitCreateMailUser;
           }
           

           String PSWriteReplaceCmd;
           String CreateCmd;

           // An empty result means no such user, so creation goes ahead. Any match jumps to the
           // exit with iRetVal still 0.
           if (results.Count.Equals(0))
           {
               trc.Trace(1, 2, "User doesn't exist. Creating MailUser..");
           }
           else
           {
               trc.Trace(1, 2, "User exists.");
               goto ExitCreateMailUser;
           }


           // Same temp-file password hand-off as in CreateMailbox. The file is deleted at
           // ExitCreateMailUser.
           string ott = GenerateOneTimeToken();
           PSCommandFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), ott);
           iRetVal = Password2PSCmd(Password, PSCommandFile, ott, out PSWriteReplaceCmd);
           if (iRetVal != 0)
           {
               trc.Trace(1, 2, "Failed to build a PS command in CreateMailUser");
               goto ExitCreateMailUser;
           }

           CreateCmd = "New-MailUser -Name '" + HelpClass.wrapStringParamer(UserName) + "' -ExternalEmailAddress '" + HelpClass.wrapStringParamer(ExternalEmailAddress) + "' -UserPrincipalName '" + HelpClass.wrapStringParamer(UserPrincpalName) + "' -OrganizationalUnit '" + HelpClass.wrapStringParamer(OrganizationalUni) + "' -Password $a";
           if ((Alias != null) && ("" != Alias))
           {
               CreateCmd = CreateCmd + " -alias '" + HelpClass.wrapStringParamer(Alias) + "' ";
           }
           // FirstName is passed as the mail user's -DisplayName.
           if ((FirstName != null) && ("" != FirstName))
           {
               CreateCmd = CreateCmd + " -DisplayName '" + HelpClass.wrapStringParamer(FirstName) + "' ";
           }
           

           trc.Trace(4, 2, CreateCmd);

           try
           {
               IList errResults;
               // The password snippet must run before CreateCmd in the same runspace so that
               // -Password $a is defined. Only the second command's error list is checked.
               m_ri.Invoke(PSWriteReplaceCmd, null, out errResults);
               m_ri.Invoke(CreateCmd, null, out errResults);
               CheckErrorList(errResults, 51, ref iRetVal);
           }
           catch (RuntimeException exp)
           {
               trc.Trace(1, 2, exp.Message);
               iRetVal = 51;
           }

           ExitCreateMailUser:
           if (System.IO.File.Exists(PSCommandFile))
           {
               System.IO.File.Delete(PSCommandFile);
           }
           trc.Trace(5, 4098, funName);
           
           return iRetVal;
       }

       /// <summary>
       /// Disables the mail user by UserName, then enables a mailbox for the UPN in the given
       /// database. It returns 3 when a required field is empty and 52 when either step throws or
       /// Enable-Mailbox reports errors.
       /// </summary>
       public int EnableMailbox([MarshalAs(UnmanagedType.LPWStr)]String Database,
         [MarshalAs(UnmanagedType.LPWStr)]String UserPrincpleName,
         [MarshalAs(UnmanagedType.LPWStr)]String UserName,
         [MarshalAs(UnmanagedType.LPWStr)]String Alias
       )
       {
           string cmdString;
           string EnableCmdString;
           int iRetVal = 0;
           string funName = "MWInvoke::EnableMailbox";
           trc.Trace(5, 258, funName);
           if ((Database == null || "" == Database) ||
               (UserPrincpleName == null || "" == UserPrincpleName) ||
               (UserName == null || "" == UserName) )
           {
               trc.Trace(1, 2, "Madatory fields can't be empty");
               return 3;
           }

           // Disable-MailUser runs first and without a prompt. Its error list is overwritten by
           // the Enable-Mailbox call, so only a thrown exception from it stops the sequence before
           // Enable-Mailbox runs.
           cmdString = "Disable-MailUser -Identity '" + HelpClass.wrapStringParamer(UserName) + "' -confirm:$false";
           trc.Trace(4, 2, cmdString);

           EnableCmdString = "Enable-Mailbox -Identity '" + HelpClass.wrapStringParamer(UserPrincpleName) + "' -Database '" + HelpClass.wrapStringParamer(Database) + "'";
           if ((Alias != null) && ("" != Alias))
           {
               EnableCmdString = EnableCmdString + " -alias '" + HelpClass.wrapStringParamer(Alias) + "' ";
           }

           trc.Trace(4, 2, EnableCmdString);
           ICollection<PSObject> results = null;
           try
           {
               IList errResults;
               m_ri.Invoke(cmdString, null, out errResults);
               results = m_ri.Invoke(EnableCmdString, null, out errResults);
               CheckErrorList(errResults, 52, ref iRetVal);
           }
           catch (RuntimeException exp)
           {
               trc.Trace(1, 2, exp.Message);
               iRetVal = 52;
           }
           trc.Trace(5, 4098, funName);
           return iRetVal;
       }

        /// <summary>
        /// Reads mounted state, backup-in-progress and the last full and incremental backup times
        /// for a mailbox or public folder database. The times are returned as FILETIME values. It
        /// returns 3 for an empty DN and 1 when the query or any conversion fails.
        /// </summary>
        public int GetDatabaseStatus([MarshalAs(UnmanagedType.LPWStr)] String strDBDN, [MarshalAs(UnmanagedType.Bool)] Boolean bPublicDatabase, out DatabaseStatus DBStatus)
        {
            string cmdString;
            int iRetVal = 0;
            // Defaults are set first so that the out struct is fully assigned on every return
            // path, including the early 3.
            DBStatus = default(DatabaseStatus);
            DBStatus.BackupInProgress = DBStatus.Mounted = false;
            DBStatus.LastFullBackupTime = DBStatus.LastIncrBackupTime = 0;
            string funName = "MWInvoke::GetDatabaseStatus";

            trc.Trace(5, 258, funName);
            if ((strDBDN == null) || ("" == strDBDN))
            {
                iRetVal = 3;
            }
           else
           {
               // The public flag picks the cmdlet. Both cmdlets take the same -identity and
               // -status arguments.
               if (bPublicDatabase)
               {
                   cmdString = "get-publicFolderDatabase ";
               }
               else
               {
                   cmdString = "get-MailboxDatabase ";
               }
                cmdString = cmdString + " -identity '" + HelpClass.wrapStringParamer(strDBDN) + "' -status ";
                trc.Trace(4, 2, cmdString);
                ICollection<PSObject> results = null;
                try
                {
                    IList errResults;
                    results = m_ri.Invoke(cmdString, null, out errResults);
                    CheckErrorList(errResults, 1, ref iRetVal);
                }
                catch (RuntimeException exp)
                {
                    iRetVal = 1;
                    trc.Trace(1, 2, exp.Message);
                    goto Exit_GetDatabaseStatus;
                }

                // Only the first result is read: the break at the end of the body leaves the loop
                // after one pass.
                foreach (PSObject result in results)
                {
                    try
                    {
                        trc.Trace(4, 2, "mounted:{0}", result.Members["mounted"].Value.ToString());
                        // The property text is converted with Convert.ToBoolean, so "True" gives
                        // true. A null Value throws on ToString, and that lands in the catch
                        // below.
                        if (result.Members["mounted"].Value.ToString() != null && result.Members["mounted"].Value.ToString() != "")
                        {
                            DBStatus.Mounted = Convert.ToBoolean(result.Members["mounted"].Value.ToString());
                        }
                        trc.Trace(4, 2, "backupinprogress:{0}", result.Members["backupinprogress"].Value.ToString());
                        if (result.Members["backupinprogress"].Value.ToString() != null && result.Members["backupinprogress"].Value.ToString() != "")
                        {
                            DBStatus.BackupInProgress = Convert.ToBoolean(result.Members["backupinprogress"].Value.ToString());

                        }
                        if (result.Members["lastfullbackup"] != null && result.Members["lastfullbackup"].Value != null)
                        {
                            trc.Trace(4, 2, "lastfullbackup:{0}", result.Members["lastfullbackup"].Value.ToString());
                            if (result.Members["lastfullbackup"].Value.ToString() != "")
                            {
                                // The text is parsed with the current culture, and ToFileTime
                                // converts the local time to a UTC FILETIME tick count. Backups
                                // that are missing or empty keep the 0 set at the top.
                                DateTime dt = Convert.ToDateTime(result.Members["lastfullbackup"].Value.ToString());
                                DBStatus.LastFullBackupTime = dt.ToFileTime();
                            }
                        }
                        if (result.Members["lastincrementalbackup"] != null && result.Members["lastincrementalbackup"].Value != null)
                        {
                            trc.Trace(4, 2, "lastincrmentalbackup:{0}", result.Members["lastincrementalbackup"].Value.ToString());
                            if (result.Members["lastincrementalbackup"].Value.ToString() != "")
                            {

                                DateTime dtLastincre = Convert.ToDateTime(result.Members["lastincrementalbackup"].Value.ToString());
                                DBStatus.LastIncrBackupTime = dtLastincre.ToFileTime();
                            }
                        }
                        
                    }
                    catch (Exception)
                    {
                        iRetVal = 1;
                    }

                    break;

                }


            }
            Exit_GetDatabaseStatus:
            trc.Trace(5, 4098, funName);
            return iRetVal;

        }

        /// <summary>
        /// Runs Test-MAPIConnectivity against the named mailbox. It returns 56 for an empty name, a
        /// thrown error or a non-empty error list, and 0 otherwise. No entry or exit trace is
        /// written.
        /// </summary>
        public int InitNewCreateMailbox([MarshalAs(UnmanagedType.LPWStr)]String MailboxName)
        {
            string cmdString;
            ICollection<PSObject> results = null;
            int iRetVal = 0;
            cmdString = "Test-MAPIConnectivity";
            if (MailboxName.Length == 0)
            {
                trc.Trace(1, 2, "Madatory Mailbox Name fields can't be empty");
                iRetVal = 56;
                return iRetVal;
            }

            cmdString = cmdString + " ";
            cmdString = cmdString + "'" + HelpClass.wrapStringParamer(MailboxName) + "'";

            try
            {
                IList errResults;
                results = m_ri.Invoke(cmdString, null, out errResults);
                CheckErrorList(errResults, 56, ref iRetVal);
            }
            catch (RuntimeException exp)
            {
                trc.Trace(1, 2, exp.Message);
                iRetVal = 56;
            }

            return iRetVal;
        }
        /// <summary>
        /// Returns the AutoDiscover internal URI, but only when exactly one client access server
        /// exists. Any exception, or a non-empty error list, gives 57 with DiscoveryUri null.
        /// </summary>
        public int GetExchangeDiscoveryURI(out string DiscoveryUri)
        {
            string cmdString;
            int iRetVal = 0;
            Collection<PSObject> ClientAccessServers=null;
            cmdString = "Get-ClientAccessServer";
            DiscoveryUri = null;
            try
            {
                IList errResults;
                ClientAccessServers = m_ri.Invoke(cmdString, null, out errResults);
                CheckErrorList(errResults, 57, ref iRetVal);
            }
            catch (Exception)
            {
                iRetVal = 57;
                goto ExitDiscoveryURIPoint;
            }

            // With zero servers, or with more than one, DiscoveryUri stays null and the method
            // still returns 0. The trace message is written in both cases.
            if (ClientAccessServers.Count == 1)
            {
                foreach (PSObject result in ClientAccessServers)
                {
                    if (result.Members["AutoDiscoverServiceInternalUri"].Value != null)
                    {
                        DiscoveryUri = result.Members["AutoDiscoverServiceInternalUri"].Value.ToString();
                    }

                }
            }
            else
            {
                trc.Trace(1, 2, "More than one CAS server found Please configure AutoDiscovery.xml with appropriate URL");
                
            }
            ExitDiscoveryURIPoint:
            return iRetVal;

        }

        /// <summary>
        /// Finds the named server among the mailbox servers and reports whether it was found and
        /// the name of its availability group. Any query failure returns 57 with
        /// IsMemberServerOfDAG left at 0.
        /// </summary>
        public int GetDatabaseAvailabilityGroup(out DAGInfo CurrentDAGInfo, [MarshalAs(UnmanagedType.LPWStr)]String ExchangeServerName)
        {
            string cmdString;
            int iRetVal = 0;
            String ExchangeServerName2;
            Collection<PSObject> MailboxServer = null;
            cmdString = "Get-MailboxServer";
            CurrentDAGInfo = new DAGInfo();
            CurrentDAGInfo.IsMemberServerOfDAG = 0;
            try
            {
                IList errResults;
                MailboxServer = m_ri.Invoke(cmdString, null, out errResults);
                CheckErrorList(errResults, 57, ref iRetVal);
            }
            catch (Exception)
            {
                iRetVal = 57;
                goto ExitGetDAGInfoPoint;
            }

            foreach (PSObject result in MailboxServer)
            {
                if (result.Members["name"].Value != null)
                {
                    ExchangeServerName2 = result.Members["name"].Value.ToString();
                    ExchangeServerName2 = ExchangeServerName2.ToUpper();
                    // Both names are upper-cased before comparing, so the match ignores case:
                    // "mbx01" matches "MBX01".
                    if (ExchangeServerName2.CompareTo(ExchangeServerName.ToUpper()) == 0)
                    {
                        // The flag is set as soon as the name matches, even when the
                        // DatabaseAvailabilityGroup value is null and sDAGName stays unset. The
                        // group name is stored upper-cased.
                        CurrentDAGInfo.IsMemberServerOfDAG = 1;
                        if (result.Members["DatabaseAvailabilityGroup"].Value != null)
                        {
                            CurrentDAGInfo.sDAGName = result.Members["DatabaseAvailabilityGroup"].Value.ToString().ToUpper();

                        }

                        break;
                    }

                }

            }
            ExitGetDAGInfoPoint:
            return iRetVal;

        }
        /// <summary>
        /// Writes the password to a new file at tmpPath that only the current user can access. It
        /// returns, in PSCommand, a snippet that loads MonadTasks.dll from the agent directory and
        /// assigns the result of [MonadTasks.ASBU]::gpott(ott) to $a, which callers' later commands
        /// use as the password. It returns 0 on success and 55 on any exception.
        /// </summary>
        private int Password2PSCmd(
            [MarshalAs(UnmanagedType.LPWStr)] String password,
            string tmpPath,
            string ott,
            out string PSCommand
            )
        {

            int iRetVal = 0;
            PSCommand = "";

            System.IO.StreamWriter pwdfile = null;
            try
            {
                System.IO.FileStream pwdStream;
                // The protection is applied while the file is being created, so it is never
                // visible with looser permissions.
                if (OperatingSystem.IsWindows())
                {
                    FileSecurity fileSecurity = new FileSecurity();
                    // SetAccessRuleProtection(true, false) blocks inherited rules and discards
                    // them, so the single rule added next, full control for the current user, is
                    // the only access entry.
                    fileSecurity.SetAccessRuleProtection(true, false);
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, AccessControlType.Allow));
                    // FileMode.CreateNew throws if the file already exists, which the catch turns
                    // into 55. No existing file is ever opened or overwritten.
                    pwdStream = System.IO.FileSystemAclExtensions.Create(new System.IO.FileInfo(tmpPath), System.IO.FileMode.CreateNew, FileSystemRights.Write, System.IO.FileShare.None, 4096, System.IO.FileOptions.None, fileSecurity);
                }
                else
                {
                    // On other platforms UnixCreateMode gives the new file owner read and write
                    // only (mode 0600). CreateNew applies here too.
                    pwdStream = new System.IO.FileStream(tmpPath, new System.IO.FileStreamOptions { Mode = System.IO.FileMode.CreateNew, Access = System.IO.FileAccess.Write, Share = System.IO.FileShare.None, UnixCreateMode = System.IO.UnixFileMode.UserRead | System.IO.UnixFileMode.UserWrite });
                }
                pwdfile = new System.IO.StreamWriter(pwdStream);

                // Characters are written one at a time, with no newline. The writer is flushed and
                // closed in the finally block.
                for (int i = 0; i < password.Length; i++)
                {
                    pwdfile.Write(password[i]);
                }
                // The directory returned by GetAgentDirectory is joined directly to
                // "MonadTasks.dll", so it must end with a path separator. The token goes in the
                // command text, and the password stays in the file.
                PSCommand = "Add-Type -Path \"" + GetAgentDirectory() + "MonadTasks.dll\"; $a=[MonadTasks.ASBU]::gpott(\"" + ott + "\");";

            }
            catch (Exception )
            {
                iRetVal = 55;
            }

            finally
            {
                // Closing the StreamWriter also closes pwdStream. This runs on success and on
                // failure, so the file is released before the snippet reads it.
                if (pwdfile != null)
                    pwdfile.Close();
            }
            return iRetVal;
        }
        /// <summary>
        /// Returns 32 lowercase hex characters made from 16 bytes of cryptographic randomness. The
        /// same value serves as a temp file name and as the key passed to gpott.
        /// </summary>
        private string GenerateOneTimeToken()
        {
            byte[] varBytes = new byte[16];
            RNGCryptoServiceProvider rngServiceProvider = new RNGCryptoServiceProvider();
            rngServiceProvider.GetBytes(varBytes);

            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < varBytes.Length; i++)
            {
                // Each byte becomes exactly two hex digits ("x2" pads with zeros), so 0x0A gives
                // "0a" and the length is always 2 × 16 = 32.
                stringBuilder.AppendFormat("{0:x2}", varBytes[i]);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Finds the folder that holds MonadTasks.dll for the Add-Type command. The result is
        /// always either the registry value as stored or a path ending in a separator.
        /// </summary>
        private string GetAgentDirectory()
        {
            if (!OperatingSystem.IsWindows())
            {
                // Off Windows, the directory of this assembly is used, with a separator appended
                // so that Password2PSCmd can add the file name directly.
                return System.IO.Path.GetDirectoryName(typeof(MWInvoke).Assembly.Location) + System.IO.Path.DirectorySeparatorChar;
            }
            // On Windows the folder comes from the DetachedDir value under a fixed key in
            // HKEY_LOCAL_MACHINE.
            RegistryKey buagentKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvbeRex\\CA PellaRa Backup\\ExchangeDBAgent\\Parameters");
            if (buagentKey == null)
            {
                // When the key is missing, an empty string is returned. The Add-Type path then
                // becomes the bare "MonadTasks.dll", which is resolved against PowerShell's
                // current location.
                return "";
            }

            // The value is used exactly as stored, so it must already end with a separator for the
            // joined path to be valid.
            string detachedDir = buagentKey.GetValue("DetachedDir").ToString();
            buagentKey.Close();
            return detachedDir;

        }
    }
}
