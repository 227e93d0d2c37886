using System.Globalization;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using EXCHTRACELib;
using MonadTasks;
using Xunit;

namespace Backend.Tests;

public class MWInvokeTests
{
    private const string MailboxDb = "EX01\\First Storage Group\\Mailbox Database";
    private const string ArchiveDb = "EX01\\Second Storage Group\\Archive Database";
    private const string AliceGuid = "5f1c2a4e-7d0b-4a41-9f0e-1a2b3c4d5e01";

    private static MWInvoke Start(RecordingTrace trace)
    {
        MWInvoke invoke = new();
        invoke.SetTraceObject(trace);
        Assert.Equal(0, invoke.Init());
        return invoke;
    }

    private static JsonNode Find(JsonObject org, string list, string key, string value) =>
        org[list].AsArray().SingleOrDefault(item => (string)item[key] == value);

    // Also the trace wiring: every call's trace reaches ITrace.Trace, the failed command's error ITrace.OnError.
    [Fact]
    public void MountAndDismountFlipTheDatabase()
    {
        using StandInOrg org = new();
        RecordingTrace trace = new();
        MWInvoke invoke = Start(trace);

        Assert.Equal(0, invoke.MountDatabase(ArchiveDb, 0));
        Assert.True((bool)Find(org.Read(), "Databases", "Identity", ArchiveDb)["Mounted"]);
        Assert.Equal(0, invoke.DismountDatabase(ArchiveDb, 0));
        Assert.False((bool)Find(org.Read(), "Databases", "Identity", ArchiveDb)["Mounted"]);
        Assert.Contains("[MONADTASKS]dismount-database 'EX01\\Second Storage Group\\Archive Database' -confirm:$false", trace.Lines);
        Assert.Contains("[MONADTASKS]MWInvoke::AsyncInvokeRoutine", trace.Lines);
        Assert.Empty(trace.Errors);

        Assert.Equal(1, invoke.MountDatabase("EX01\\No Such Database", 0));
        Assert.Equal(1, invoke.DismountDatabase("EX01\\No Such Database", 0));
        Assert.Equal(2, trace.Errors.Count(e => e.Message.Contains("\"EX01\\No Such Database\" couldn't be found") && e.Code == 1));
        Assert.Equal(3, invoke.MountDatabase("", 0));
        Assert.Equal(3, invoke.DismountDatabase(null, 0));

        invoke.DisPose();
        Assert.Contains("[MONADTASKS][ MonadTasks ] Object destoryed", trace.Lines);
    }

    // Records the password files in the temporary folder as they stand when Init2 is about to run its command.
    private sealed class PasswordFileTrace : RecordingTrace, ITrace
    {
        public string Folder;
        public readonly List<(UnixFileMode Mode, string Text)> Files = new();

        public new void Trace(int nLevel, int nFlag, string message)
        {
            base.Trace(nLevel, nFlag, message);
            if (message.EndsWith("Ready to Init."))
            {
                Files.AddRange(Directory.GetFiles(Folder).Select(f => (File.GetUnixFileMode(f), File.ReadAllText(f))));
            }
        }
    }

    [Fact]
    public void Init2HandsThePasswordToPowerShellThenCannotOpenTheRemoteSession()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        string saved = Environment.GetEnvironmentVariable("TMPDIR");
        Environment.SetEnvironmentVariable("TMPDIR", folder);
        try
        {
            PasswordFileTrace trace = new() { Folder = folder };
            MWInvoke withUser = new();
            withUser.SetTraceObject(trace);
            Assert.Equal(56, withUser.Init2("CONTOSO", "backupop", "Se'c\"r$e`t1"));
            Assert.Equal([(UnixFileMode.UserRead | UnixFileMode.UserWrite, "Se'c\"r$e`t1")], trace.Files);
            Assert.Empty(Directory.GetFiles(folder));
            Assert.Contains(trace.Lines, l => l.StartsWith("[MONADTASKS]Failed to initialize Remote Powershell: the 1 time, Exception:") && l.Contains("WSMan"));
            Assert.Contains("[MONADTASKS]Failed to initialize Remote Powershell.", trace.Lines);
            // the credential built for the session from ASBU.gpott's SecureString
            RunspaceInvoke ri = (RunspaceInvoke)typeof(MWInvoke).GetField("m_ri", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(withUser);
            Assert.Equal("CONTOSO\\backupop Se'c\"r$e`t1", ri.Invoke("$cred.UserName + ' ' + $cred.GetNetworkCredential().Password")[0].ToString());

            trace.Files.Clear();
            MWInvoke kerberos = new();
            kerberos.SetTraceObject(trace);
            Assert.Equal(56, kerberos.Init2("CONTOSO", "", ""));
            Assert.Empty(trace.Files);
            Assert.Equal(2, trace.Lines.Count(l => l == "[MONADTASKS]Failed to initialize Remote Powershell."));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TMPDIR", saved);
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void GetMailboxTableGivesALargeDatabaseAThousandMailboxesAPage()
    {
        using StandInOrg org = new(o =>
        {
            for (int i = 0; i < 2500; i++)
            {
                // User 0's size is not known: printed "B"
                o["Mailboxes"].AsArray().Add(new JsonObject { ["DisplayName"] = "User " + i, ["Alias"] = "user" + i, ["MailboxGuid"] = new Guid(i, 0, 0, new byte[8]).ToString(),
                    ["Database"] = ArchiveDb, ["ServerName"] = "EX01", ["TotalItemSize"] = i == 0 ? null : 1024L * i, ["Public"] = false });
            }
        });
        MWInvoke invoke = Start(new RecordingTrace());

        Assert.Equal(30, invoke.GetMailboxTable(ArchiveDb, out MonadTasks.CMMailboxList page, 0));
        Assert.Equal((1000, 0L), (page.imbItemCount, page.cmmbItem[0].ExtendedSize));
        Assert.Equal(("User 999", new Guid(999, 0, 0, new byte[8]).ToString(), 1024L * 999), (page.cmmbItem[999].sDisplayName, page.cmmbItem[999].sGuid, page.cmmbItem[999].ExtendedSize));
        Assert.Equal(30, invoke.GetMailboxTable("", out page, 0));
        Assert.Equal((1000, "User 1000"), (page.imbItemCount, page.cmmbItem[0].sDisplayName));
        Assert.Equal(0, invoke.GetMailboxTable(null, out page, 0));
        Assert.Equal((500, "User 2499", 1024L * 2499), (page.imbItemCount, page.cmmbItem[499].sDisplayName, page.cmmbItem[499].ExtendedSize));
    }

    [Fact]
    public void RecoveryStorageGroupAndDatabaseComeAndGo()
    {
        using StandInOrg org = new();
        MWInvoke invoke = Start(new RecordingTrace());

        Assert.Equal(0, invoke.CreateRSGGroup("RSG", "EX01", "C:\\RSG\\Logs", "C:\\RSG", 0));
        Assert.Equal(0, invoke.CreateRSGDB("RDB", MailboxDb, "EX01\\RSG", "C:\\RSG\\RDB.edb", 0));
        JsonObject state = org.Read();
        JsonNode sg = Find(state, "StorageGroups", "Identity", "EX01\\RSG");
        JsonNode db = Find(state, "Databases", "Identity", "EX01\\RSG\\RDB");
        Assert.Equal((true, "C:\\RSG\\Logs", "C:\\RSG"), ((bool)sg["Recovery"], (string)sg["LogFolderPath"], (string)sg["SystemFolderPath"]));
        Assert.Equal((true, "C:\\RSG\\RDB.edb", MailboxDb), ((bool)db["Recovery"], (string)db["EdbFilePath"], (string)db["MailboxDatabaseToRecover"]));

        Assert.Equal(1, invoke.RemoveRSGGroup("EX01\\RSG"));
        Assert.Equal(0, invoke.RemoveDatabase("EX01\\RSG\\RDB", 0));
        Assert.Equal(0, invoke.RemoveRSGGroup("EX01\\RSG"));
        state = org.Read();
        Assert.Null(Find(state, "StorageGroups", "Identity", "EX01\\RSG"));
        Assert.Null(Find(state, "Databases", "Identity", "EX01\\RSG\\RDB"));

        Assert.Equal(13, invoke.CreateRSGDB("RDB", MailboxDb, "EX01\\RSG", null, 0));
        Assert.Equal(5, invoke.CreateRSGGroup(null, "EX01", null, null, 0));
        Assert.Equal(7, invoke.CreateRSGGroup("RSG", null, null, null, 0));
        Assert.Equal(3, invoke.CreateRSGDB("RDB", null, "EX01\\RSG", null, 0));
        Assert.Equal(5, invoke.RemoveDatabase(null, 0));
        Assert.Equal(3, invoke.RemoveRSGGroup(null));
    }

    [Fact]
    public async Task RestoreMailboxSendsTheFiltersReportsProgressAndIsCancelled()
    {
        using StandInOrg org = new();
        RecordingTrace trace = new();
        MWInvoke invoke = Start(trace);
        Assert.Equal(0, invoke.CreateRSGGroup("RSG", "EX01", null, null, 0));
        Assert.Equal(0, invoke.CreateRSGDB("RDB", MailboxDb, "EX01\\RSG", null, 0));

        invoke.SetFolderFilters(false, ["Deleted Items"]);
        // a day-first culture: the dates still reach PowerShell as it reads them
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("en-GB");
        invoke.SetMessageFiltersEx(["Budget", "Q4's plan"], ["invoice"], ["report.xlsx"], ["contract"], 1033,
            new DateTime(2026, 12, 1).ToFileTime(), new DateTime(2026, 12, 8, 18, 30, 0).ToFileTime());
        CultureInfo.CurrentCulture = culture;
        invoke.SetBasicInfo("gc01.contoso.local", "Recovered", "/tmp/restore.log", 10, 4, true);
        Assert.Equal(0, invoke.RestoreMailbox(AliceGuid, "EX01\\RSG\\RDB", 0));

        JsonNode expected = JsonNode.Parse($$"""
            { "Identity": "{{AliceGuid}}", "RSGDatabase": "EX01\\RSG\\RDB", "RSGMailbox": "{{AliceGuid}}", "ExcludeFolders": ["Deleted Items"],
              "StartDate": "2026-12-01T00:00:00", "EndDate": "2026-12-08T18:30:00", "SubjectKeywords": ["Budget", "Q4's plan"],
              "ContentKeywords": ["invoice"], "AttachmentFilenames": ["report.xlsx"], "Locale": "en-US", "AllContentKeywords": ["contract"],
              "GlobalCatalog": "gc01.contoso.local", "TargetFolder": "Recovered", "ReportFile": "/tmp/restore.log",
              "BadItemLimit": 10, "MaxThreads": 4, "ValidateOnly": true }
            """);
        Assert.Equal(expected.ToJsonString(), org.Read()["RestoreRequests"][0].ToJsonString());
        Assert.Equal([25, 50, 75, 100], trace.Progress.Where(p => p.Mailbox == "Restoring mailbox Alice Archer").Select(p => p.Progress));

        Task<int> restore = Task.Run(() => invoke.RestoreMailbox("bob", "EX01\\RSG\\RDB", 0));
        Assert.True(SpinWait.SpinUntil(() => trace.Progress.Any(p => p.Mailbox == "Restoring mailbox Bob Baker"), 10000));
        invoke.CancelRestoreMailbox();
        Assert.Equal(53, await restore);
        Assert.Contains(trace.Errors, e => e.Code == 53);
        Assert.Single(org.Read()["RestoreRequests"].AsArray());
    }

    [Fact]
    public void GetStorageGroupCopyStatusIsZeroOnlyWhenHealthy()
    {
        using StandInOrg org = new();
        MWInvoke invoke = Start(new RecordingTrace());

        Assert.Equal(0, invoke.GetStorageGroupCopyStatus("EX01\\First Storage Group", 0));
        Assert.Equal(1, invoke.GetStorageGroupCopyStatus("EX01\\Second Storage Group", 0));
        Assert.Equal(28, invoke.GetStorageGroupCopyStatus("EX01\\No Such Group", 0));
    }

    [Fact]
    public void LookUpsFillTheirStructuresFromTheOrganisation()
    {
        using StandInOrg org = new();
        RecordingTrace trace = new();
        MWInvoke invoke = Start(trace);

        Assert.Equal(0, invoke.GetExchangeServerInfo("EX01", out CExchangeServerInfo server));
        Assert.Equal("contoso.local", server.sDomain);
        Assert.Equal(0, invoke.GetUserMailboxInfo("alice@contoso.local", out CMailboxInfo mailbox));
        Assert.Equal(("Alice Archer", MailboxDb), (mailbox.sDisplayName, mailbox.sMDBname));
        Assert.Equal(0, invoke.GetPublicMailBoxInfo("\\Projects", out CPublicMailBoxInfo publicMailbox));
        Assert.Equal(("Public Folder Mailbox", "DB2010", "5f1c2a4e-7d0b-4a41-9f0e-1a2b3c4d5e10", "EX02"),
            (publicMailbox.sDisplayName, publicMailbox.sMDBname, publicMailbox.sGuid, publicMailbox.sServerName));
        Assert.Equal(0, invoke.GetDatabaseStatus(MailboxDb, false, out DatabaseStatus status));
        Assert.Equal((true, false, new DateTime(2026, 12, 6, 22, 0, 0).ToFileTime(), new DateTime(2026, 12, 9, 22, 0, 0).ToFileTime()),
            (status.Mounted, status.BackupInProgress, status.LastFullBackupTime, status.LastIncrBackupTime));
        Assert.Equal(0, invoke.GetDatabaseStatus("EX01\\Second Storage Group\\Public Folder Database", true, out status));
        Assert.Equal((true, true, 0L), (status.Mounted, status.BackupInProgress, status.LastIncrBackupTime));
        Assert.Equal(0, invoke.GetDatabaseAvailabilityGroup(out DAGInfo dag, "ex02"));
        Assert.Equal((1L, "DAG01"), (dag.IsMemberServerOfDAG, dag.sDAGName));

        Assert.Equal(0, invoke.GetExchangeDiscoveryURI(out string uri));
        Assert.Equal("https://ex01.contoso.local/Autodiscover/Autodiscover.xml", uri);
        JsonObject state = org.Read();
        state["Servers"][1]["ServerRole"] = "Mailbox, ClientAccess";
        File.WriteAllText(org.Path, state.ToJsonString());
        Assert.Equal(0, invoke.GetExchangeDiscoveryURI(out uri));
        Assert.Null(uri);
        Assert.Contains(trace.Lines, l => l.Contains("More than one CAS server found"));

        Assert.Equal(1, invoke.GetUserMailboxInfo("nobody@contoso.local", out mailbox));
        Assert.Equal(1, invoke.GetDatabaseStatus("EX01\\No Such Database", false, out status));
        Assert.Equal(3, invoke.GetExchangeServerInfo("", out server));
    }

    [Fact]
    public void ProvisioningCreatesUsersAndMailboxes()
    {
        using StandInOrg org = new();
        MWInvoke invoke = Start(new RecordingTrace());
        const string password = "Pa$$ 'w`rd\" 1";

        Assert.Equal(0, invoke.CreateMailbox("Dan Dale", MailboxDb, "contoso.local/Users", password, "dan@contoso.local", "dan", "Dan Dale", "Dale", "Dan", "D", true, "dan"));
        Assert.Equal(0, invoke.CreateMailUser("Eve Evans", "Eve", "Secret1", "eve@fabrikam.com", "eve@contoso.local", "contoso.local/Users", "eve"));
        Assert.Equal(0, invoke.CreateMailUser("Eve Other", "Eve", "Secret2", "other@fabrikam.com", "eve@contoso.local", "contoso.local/Users", "other"));
        JsonObject state = org.Read();
        Assert.Equal(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password))), (string)Find(state, "Users", "UserPrincipalName", "dan@contoso.local")["PasswordHash"]);
        Assert.Equal(MailboxDb, (string)Find(state, "Mailboxes", "Alias", "dan")["Database"]);
        Assert.Equal(("MailUser", "eve@fabrikam.com"), ((string)Find(state, "Users", "UserPrincipalName", "eve@contoso.local")["RecipientType"],
            (string)Find(state, "Users", "UserPrincipalName", "eve@contoso.local")["ExternalEmailAddress"]));

        Assert.Equal(0, invoke.EnableMailbox(ArchiveDb, "eve@contoso.local", "Eve Evans", "eve"));
        Assert.Equal(0, invoke.MountDatabase(ArchiveDb, 0));
        Assert.Equal(0, invoke.InitNewCreateMailbox("eve"));
        state = org.Read();
        Assert.Equal("UserMailbox", (string)Find(state, "Users", "UserPrincipalName", "eve@contoso.local")["RecipientType"]);
        Assert.Equal(ArchiveDb, (string)Find(state, "Mailboxes", "Alias", "eve")["Database"]);
        Assert.NotNull(Find(state, "Mailboxes", "Alias", "eve")["LastLogonTime"]);

        Assert.Equal(3, invoke.CreateMailbox("Fay", MailboxDb, "contoso.local/Users", "", "fay@contoso.local", null, null, null, null, null, false, null));
        Assert.Equal(3, invoke.CreateMailUser("Fay", null, "Secret3", "fay@fabrikam.com", "", "contoso.local/Users", null));
        Assert.Equal(3, invoke.EnableMailbox(MailboxDb, "fay@contoso.local", "", null));
        Assert.Equal(56, invoke.InitNewCreateMailbox(""));
    }
}
