// The native agent's side of the EDB utility module: ExampleHost --edb [domain user password]
// constructs the utility as the agent does, lists this server's databases through the Wrapper* bridge,
// joins two BSTRs with the module's helper, then destructs the utility.
using Native;

static unsafe class EdbUtility
{
    public static void Run(string[] args)
    {
        Console.WriteLine($"module loaded: unload enabled {Module1.UnloadEnabled}, exit list of {Module1.ExitListSize} at encoded {(ulong)Module1.OnExitBegin:x}, decoded {(ulong)Module1.DecodePointer(Module1.OnExitBegin):x}");

        IEDBUtility* utility = null;
        bool constructed;
        fixed (char* domain = args.Length == 3 ? args[0] : null, user = args.Length == 3 ? args[1] : null, password = args.Length == 3 ? args[2] : null)
        {
            try
            {
                constructed = Module1.ConstructCEDBUtility(&utility, domain, user, password);
            }
            catch (System.Management.Automation.RuntimeException e)
            {
                Console.WriteLine($"ConstructCEDBUtility threw {e.GetType().Name}: {e.Message}");
                return;
            }
        }
        Console.WriteLine($"ConstructCEDBUtility returned {constructed}");
        PowerShellNativeWrapper* native = ((CEDBUtility*)utility)->m_pPowerShell;
        Console.WriteLine($"WrapperGetEDBCount returned {Module1.WrapperGetEDBCount(native)}");
        EDBInfo_T* infos = stackalloc EDBInfo_T[16];
        ESInfo_T es = new ESInfo_T { ulEDBCount = 16, pEDBInfo = infos };
        Console.WriteLine($"WrapperGetAllEDBInfo returned {Module1.WrapperGetAllEDBInfo(native, &es)}: server {new string(es.wszServerName)}, {es.ulEDBCount} databases");
        for (int i = 0; i < es.ulEDBCount; i++)
        {
            Console.WriteLine($"  {new string(infos[i].wszEDBName)}: mounted {infos[i].bMounted}, public {infos[i].bPublic}, {new string(infos[i].wszEDBFilePath)}");
        }

        _bstr_t first = Bstr("Mailbox "), second = Bstr("Database");
        Module1.AssignBstr(&first, &second);
        Console.WriteLine($"AssignBstr: \"{new string((*(_bstr_t.Data_t**)&first)->m_wstr)}\", length {Module1.BstrLength(*(_bstr_t.Data_t**)&first)}");
        Module1.FreeBstr(&first);
        Module1.FreeBstr(&second);

        Console.WriteLine($"DestructCEDBUtility returned {Module1.DestructCEDBUtility(&utility)}, pointer now {(ulong)utility:x}");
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
}
