using Native;
using NativeArrays;
using Xunit;

namespace Backend.Tests;

// Module1's calls that reach Windows and MSVC functions, run here on the native stand-in.
public unsafe class NativeStandInTests
{
    private static bool s_exitCalled;

    private static void OnExit() => s_exitCalled = true;

    [Fact]
    public void ConstructWithCredentialsReportsTheSessionFailureAndDestructClearsThePointer()
    {
        using StandInOrg org = new();
        IEDBUtility* utility = null;
        System.Management.Automation.RuntimeException failure = null;
        fixed (char* domain = "CONTOSO", user = "backupop", password = "p@ss'word")
        {
            try
            {
                Module1.ConstructCEDBUtility(&utility, domain, user, password);
            }
            catch (System.Management.Automation.RuntimeException e)
            {
                failure = e;
            }
        }
        // the remote session cannot be opened here: the agent gets that failure, and no utility
        Assert.Contains("WSMan", failure.Message);
        Assert.True(utility == null);

        Assert.True(Module1.ConstructCEDBUtility(&utility, null, null, null));
        Assert.NotNull(Module1.GetPowerShellWrapper((PowerShellHandleSlot*)((CEDBUtility*)utility)->m_pPowerShell));
        Assert.True(Module1.DestructCEDBUtility(&utility));
        Assert.True(utility == null);
    }

    [Fact]
    public void ModuleExitListsAreEncodedAndWalkedOnUnloadUnderTheLock()
    {
        Assert.Equal(1, Module1.UnloadEnabled);
        Assert.True(Module1.TryEnterLock());
        Assert.True(Module1.TryExitLock());

        delegate*<void>* begin = (delegate*<void>*)Module1.DecodePointer(Module1.OnExitBegin);
        Assert.True(begin != null && Module1.OnExitBegin != begin);
        Assert.Equal(32uL, Module1.ExitListSize);
        *begin = (delegate*<void>)Module1.EncodePointer((void*)(delegate*<void>)&OnExit);
        Module1.OnExitEnd = (delegate*<void>*)Module1.EncodePointer(begin + 1);

        Module1.OnDomainUnload(null, EventArgs.Empty);

        Assert.True(s_exitCalled);
        Assert.True(Module1.OnExitBegin == Module1._encoded_null());
        Assert.True(Module1.__onexitbegin_app_domain == Module1._encoded_null());
        Assert.False(Module1.NativeInitialized);
    }

    [Fact]
    public void BstrVariantAndWideStringHelpers()
    {
        _bstr_t a = Bstr("Mailbox "), b = Bstr("Database");
        Module1.AssignBstr(&a, &b);
        _bstr_t.Data_t* joined = *(_bstr_t.Data_t**)&a;
        Assert.Equal("Mailbox Database", new string(joined->m_wstr));
        Assert.Equal(16u, Module1.BstrLength(joined));

        long* variant = stackalloc long[3] { 8, (long)joined->m_wstr, 0 };
        long* copy = stackalloc long[3];
        Module1.CopyVariant((_variant_t*)copy, (_variant_t*)variant);
        Assert.Equal(8, (short)copy[0]);
        Assert.True(copy[1] != variant[1]);
        Assert.Equal("Mailbox Database", new string((char*)copy[1]));
        Module1.SysFreeString((char*)copy[1]);

        Module1.ClearBstr(&a);
        Module1.FreeBstr(&b);
        Assert.Equal(0L, *(long*)&a);
        Assert.Equal(0L, *(long*)&b);

        WideString s = Wide("Storage"), t = Wide(" Group"), u = Wide("First ");
        Module1.AppendWideString(&s, &t);
        Module1.InsertWideString(&s, 0uL, &u);
        Assert.Equal("First Storage Group", new string(s._Ptr, 0, (int)s._Mysize));
        Module1.AssignWideString(&t, &s);
        Assert.Equal("First Storage Group", new string(t._Ptr, 0, (int)t._Mysize));

        // the CRT's wide-character functions at MSVC's 2-byte wchar_t
        fixed (char* dn = @"First Storage Group\Mailbox Database", slashes = @"\/", mailbox = "Mailbox", group = " Group")
        {
            Assert.Equal((6L, 33L, 19L, 20L), (Module1.wcschr(dn, 'S') - dn, Module1.wcsrchr(dn, 'a') - dn, Module1.wcspbrk(dn, slashes) - dn, Module1.wcsstr(dn, mailbox) - dn));
            WideCharBuffer12 number;
            Assert.Equal(0, Module1.FormatInt12(-1234567890, &number, 10));
            Assert.Equal("-1234567890", new string((char*)&number));
            WideCharBuffer2048 path = default;
            "Mailbox".CopyTo(new Span<char>(&path, 2048));
            Assert.Equal(0, Module1.AppendWide2048(&path, group));
            Assert.Equal("Mailbox Group", new string((char*)&path));
        }
        long fileTime = new DateTime(2026, 12, 11, 6, 53, 10, DateTimeKind.Utc).ToFileTimeUtc();
        Assert.Equal(0x5D8B36A5u, Module1.FileTimeToPacked(null, (_FILETIME*)&fileTime));
    }

    private static _bstr_t Bstr(string text)
    {
        _bstr_t.Data_t* data = (_bstr_t.Data_t*)Module1.@new(24uL);
        fixed (char* p = text)
        {
            data->m_wstr = Module1.SysAllocString(p);
        }
        data->m_str = null;
        data->m_RefCount = 1u;
        _bstr_t b;
        *(_bstr_t.Data_t**)&b = data;
        return b;
    }

    private static WideString Wide(string text)
    {
        WideString s = default;
        s._Myres = 7uL;
        fixed (char* p = text)
        {
            WideString source = default;
            source._Ptr = p;
            source._Mysize = (ulong)text.Length;
            source._Myres = (ulong)text.Length | 8uL;
            Module1.AssignWideString(&s, &source);
        }
        return s;
    }
}
