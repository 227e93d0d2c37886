using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using Native;
using Xunit;

namespace Backend.Tests;

// Module1's bridge: each Wrapper* call goes through the GC handle slot to PowerShellWrapper and the Exchange stand-in.
public unsafe class Module1Tests
{
    private static readonly string Me = Environment.MachineName;

    // the sample organisation with EX01 renamed to this computer, database sizes, a DAG and a passive copy
    private static StandInOrg Org(Action<JsonObject> more = null) => new StandInOrg(org =>
    {
        org["Servers"][0]["Name"] = Me;
        org["Servers"][0]["DatabaseAvailabilityGroup"] = "dag01";
        foreach (JsonNode db in org["Databases"].AsArray())
        {
            if ((string)db["Server"] == "EX01") db["Server"] = Me;
            db["DatabaseSize"] = "1.5 MB (1,000 bytes)";
        }
        org["Databases"][3]["Copies"] = new JsonArray(new JsonObject { ["Server"] = Me, ["Status"] = "Failed" });
        more?.Invoke(org);
    });

    // the EDB utility as the agent gets it: ConstructCEDBUtility, its native wrapper reaching a PowerShellWrapper
    private sealed class Bridge : IDisposable
    {
        private IEDBUtility* m_utility;
        public readonly PowerShellNativeWrapper* P;

        public Bridge()
        {
            fixed (IEDBUtility** pp = &m_utility)
            {
                Assert.True(Module1.ConstructCEDBUtility(pp, null, null, null));
            }
            P = ((CEDBUtility*)m_utility)->m_pPowerShell;
        }

        public void Dispose()
        {
            fixed (IEDBUtility** pp = &m_utility)
            {
                Module1.DestructCEDBUtility(pp);
            }
        }
    }

    private static string Str(char* p) => new string(p);

    private static void Put(char* dest, string s)
    {
        s.AsSpan().CopyTo(new Span<char>(dest, s.Length));
        dest[s.Length] = '\0';
    }

    private static JsonNode Db(StandInOrg org, string name) => org.Read()["Databases"].AsArray().FirstOrDefault(d => (string)d["Name"] == name);

    [Fact]
    public void DatabaseInfoCountSizeAndExcludedFiles()
    {
        using StandInOrg org = Org();
        using Bridge b = new Bridge();
        Assert.Equal(3u, Module1.WrapperGetEDBCount(b.P));

        EDBInfo_T* infos = stackalloc EDBInfo_T[4];
        ESInfo_T es = new ESInfo_T { ulEDBCount = 4, pEDBInfo = infos };
        Assert.Equal(0u, Module1.WrapperGetAllEDBInfo(b.P, &es));
        Assert.Equal(Me, Str(es.wszServerName));
        Assert.Equal(3u, es.ulEDBCount);
        Assert.Equal(new[] { "Mailbox Database", "Archive Database", "Public Folder Database" }, Enumerable.Range(0, 3).Select(i => Str(infos[i].wszEDBName)));
        Assert.Equal((1, 0, 1), (infos[0].bMounted, infos[1].bMounted, infos[2].bPublic));

        EDBInfo_T one = default;
        Put(one.wszEDBDN, @"EX01\Second Storage Group\Archive Database");
        Assert.Equal(0u, Module1.WrapperGetEDBInfo(b.P, &one));
        Assert.Equal((@"C:\Exchange\SG2\Archive Database.edb", Me, 1000L), (Str(one.wszEDBFilePath), Str(one.wszServerName), one.llEDBSize));
        Put(one.wszEDBDN, @"EX01\Second Storage Group\Public Folder Database");
        Assert.Equal(0u, Module1.WrapperGetEDBInfo(b.P, &one));
        Assert.Equal((1, @"C:\Exchange\SG2\Public Folder Database.edb"), (one.bPublic, Str(one.wszEDBFilePath)));
        Put(one.wszEDBDN, "No Such Database");
        Assert.Equal(3u, Module1.WrapperGetEDBInfo(b.P, &one));

        _LARGE_INTEGER size;
        Module1.WrapperGetAllEDBSize(b.P, &size);
        Assert.Equal(3000L, size.QuadPart);

        uint length = 0;
        Assert.Equal(1u, Module1.WrapperGetExcludedFiles(b.P, null, &length));
        char* files = stackalloc char[(int)length];
        Assert.Equal(0u, Module1.WrapperGetExcludedFiles(b.P, files, &length));
        Assert.Equal(@"C:\Exchange\SG1\Mailbox Database.edb|C:\Exchange\SG2\Archive Database.edb|C:\Exchange\SG2\Public Folder Database.edb||",
            new string(files, 0, (int)length).Replace('\0', '|'));
    }

    [Fact]
    public void MountDismountOverwriteCreateAndRemoveRecoveryDatabase()
    {
        using StandInOrg org = Org();
        using Bridge b = new Bridge();
        char* dn = stackalloc char[256];
        Put(dn, @"EX01\Second Storage Group\Archive Database");
        Assert.Equal(0u, Module1.WrapperMountEDB(b.P, dn));
        Assert.True((bool)Db(org, "Archive Database")["Mounted"]);
        Assert.Equal(0u, Module1.WrapperEnableEDBOverwritten(b.P, dn));
        Assert.True((bool)Db(org, "Archive Database")["AllowFileRestore"]);
        Assert.Equal(0u, Module1.WrapperDismountEDB(b.P, dn));
        Assert.False((bool)Db(org, "Archive Database")["Mounted"]);
        Assert.Equal(3u, Module1.WrapperMountEDB(b.P, null));
        Put(dn, "No Such Database");
        Assert.Equal(31u, Module1.WrapperMountEDB(b.P, dn));

        char* name = stackalloc char[64], server = stackalloc char[64], edb = stackalloc char[64], logs = stackalloc char[64];
        Put(name, "RDB1");
        Put(server, Me);
        Put(edb, @"D:\RDB1\RDB1.edb");
        Put(logs, @"D:\RDB1");
        Assert.Equal(0u, Module1.WrapperCreateRDB(b.P, name, server, edb, logs));
        Assert.Equal(("RDB1", true, @"D:\RDB1"), ((string)Db(org, "RDB1")["Identity"], (bool)Db(org, "RDB1")["Recovery"], (string)Db(org, "RDB1")["LogFolderPath"]));
        Assert.Equal(0u, Module1.WrapperMountEDB(b.P, name));
        Assert.Equal(0u, Module1.WrapperDismountMountedRDB(b.P));
        Assert.False((bool)Db(org, "RDB1")["Mounted"]);
        Assert.Equal(0u, Module1.WrapperRemoveEDB(b.P, name));
        Assert.Null(Db(org, "RDB1"));
        Put(server, "EX99");
        Assert.Equal(49u, Module1.WrapperCreateRDB(b.P, name, server, edb, logs));
    }

    [Fact]
    public void DagMembershipAndDatabaseCopies()
    {
        using StandInOrg org = Org();
        using Bridge b = new Bridge();
        Assert.True(Module1.WrapperIsDAGMemberServer(b.P));
        char* server = stackalloc char[64], db = stackalloc char[64], result = stackalloc char[260];
        Put(server, "EX02");
        Assert.Equal(0u, Module1.WrapperGetDAGName(b.P, server, result));
        Assert.Equal("DAG01", Str(result));
        Put(server, "EX99");
        Assert.Equal(7u, Module1.WrapperGetDAGName(b.P, server, result));

        Put(db, "DB2010");
        Put(server, "EX02");
        Assert.Equal(1, Module1.WrapperGetDBCopyStatus(b.P, server, db));
        Put(server, Me);
        Assert.Equal(0, Module1.WrapperGetDBCopyStatus(b.P, server, db));
        Assert.Equal(1, Module1.WrapperGetDBCopyServer(b.P, db, result));
        Assert.Equal("EX02;" + Me, Str(result));
        Put(db, "No Such Database");
        Assert.Equal(0, Module1.WrapperGetDBCopyServer(b.P, db, result));
    }

    [Fact]
    public void MailboxTableInPagesAndRelease()
    {
        using StandInOrg org = Org(o =>
        {
            for (int i = 0; i < 1000; i++)
                o["Mailboxes"].AsArray().Add(new JsonObject { ["DisplayName"] = "User " + i, ["MailboxGuid"] = Guid.NewGuid().ToString(), ["Database"] = "DB2010", ["TotalItemSize"] = i });
        });
        using Bridge b = new Bridge();
        CMMailboxList* list = (CMMailboxList*)Marshal.AllocHGlobal(sizeof(CMMailboxList));
        CMMailboxItem* items = (CMMailboxItem*)list->cmmbItem;
        char* dn = stackalloc char[64];
        Put(dn, @"EX01\First Storage Group\Mailbox Database");
        Assert.Equal(0u, Module1.WrapperGetMailboxTable(b.P, dn, list));
        Assert.Equal(2, list->imbItemCount);
        Assert.Equal(("Alice Archer", "5f1c2a4e-7d0b-4a41-9f0e-1a2b3c4d5e01", 73400320L), (Str(items[0].sDisplayName), Str(items[0].sGuid), items[0].ExtendedSize));
        Module1.WrapperReleaseMailboxTable(b.P, list);
        Assert.True(list->imbItemCount == 0 && items[0].sDisplayName == null);

        Put(dn, "DB2010");
        Assert.Equal(30u, Module1.WrapperGetMailboxTable(b.P, dn, list));
        Assert.Equal(1000, list->imbItemCount);
        Module1.WrapperReleaseMailboxTable(b.P, list);
        Assert.Equal(0u, Module1.WrapperGetMailboxTable(b.P, null, list));
        Assert.Equal((2, "User 999"), (list->imbItemCount, Str(items[1].sDisplayName)));
        Module1.WrapperReleaseMailboxTable(b.P, list);
        Marshal.FreeHGlobal((IntPtr)list);
    }

    [Fact]
    public void RestoreRequestAndRestoreMailbox()
    {
        using StandInOrg org = Org(o => o["Databases"].AsArray().Add(new JsonObject { ["Name"] = "RDB", ["Identity"] = "RDB", ["Server"] = Me, ["Recovery"] = true, ["Public"] = false, ["Mounted"] = true }));
        using Bridge b = new Bridge();
        char* guid = stackalloc char[64], rdb = stackalloc char[64], param = stackalloc char[64];
        Put(guid, "5f1c2a4e-7d0b-4a41-9f0e-1a2b3c4d5e03");
        Put(rdb, "RDB");
        Put(param, "-AllowLegacyDNMismatch");
        Assert.Equal(0u, Module1.WrapperNewMailboxRestoreRequest(b.P, guid, rdb, param));
        JsonNode request = org.Read()["MailboxRestoreRequests"][0];
        Assert.Equal(("RDB", "5f1c2a4e-7d0b-4a41-9f0e-1a2b3c4d5e03", true), ((string)request["SourceDatabase"], (string)request["TargetMailbox"], (bool)request["AllowLegacyDNMismatch"]));

        Assert.Equal(0u, Module1.WrapperRestoreMailbox(b.P, guid, rdb, null));
        Assert.Equal("RDB", (string)org.Read()["RestoreRequests"][0]["RSGDatabase"]);
        Put(guid, "00000000-0000-0000-0000-000000000000");
        Assert.Equal(53u, Module1.WrapperNewMailboxRestoreRequest(b.P, guid, rdb, null));
        Assert.Equal(53u, Module1.WrapperRestoreMailbox(b.P, guid, rdb, null));
    }

    [Fact]
    public void CheckedArithmeticAndIntSort()
    {
        uint r;
        Assert.Equal((0, 7u), (Module1.AddUInt32Checked(3, 4, &r), r));
        Assert.Equal(-2147024362, Module1.AddUInt32Checked(uint.MaxValue, 1, &r));
        Assert.Equal((0, 4000000000u), (Module1.MultiplyUInt32Checked(2, 2000000000, &r), r));
        Assert.Equal(-2147024362, Module1.MultiplyUInt32Checked(65536, 65536, &r));

        Random random = new Random(5);
        foreach (int[] values in new[] { Enumerable.Range(0, 1000).Select(_ => random.Next(100)).ToArray(), Enumerable.Range(0, 500).Reverse().ToArray(), new[] { 3, 1, 2 } })
        {
            int[] expected = values.OrderBy(v => v).ToArray();
            fixed (int* p = values)
            {
                Module1.SortInts(p, p + values.Length);
            }
            Assert.Equal(expected, values);
        }
    }
}
