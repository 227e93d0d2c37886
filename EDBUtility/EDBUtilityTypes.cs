// The EDB utility module's own native types, as its native half lays them out (x64).
using System.Runtime.InteropServices;

// the interface the agent holds: its vtable pointer
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal unsafe struct IEDBUtility
{
    public void* vfptr;
}

[StructLayout(LayoutKind.Explicit, Size = 9112)]
internal unsafe struct CEDBUtility
{
    [FieldOffset(0)] public IEDBUtility baseInterface;
    [FieldOffset(8)] public PowerShellNativeWrapper* m_pPowerShell;
}

// the GC handle of the managed PowerShellWrapper
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal unsafe struct PowerShellHandleSlot
{
    public void* m_handle;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct PowerShellNativeWrapper
{
    public PowerShellHandleSlot m_pPowerShellWrapper;
}

// one database: wszEDBDN names it, the rest is filled in
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct EDBInfo_T
{
    public fixed char wszEDBName[256];
    public fixed char wszEDBDN[512];
    public fixed char wszStorageGroup[256];
    public fixed char wszEDBFilePath[260];
    public fixed char wszLogFolderPath[260];
    public fixed char wszServerName[256];
    public int bMounted;
    public int bPublic;
    public int bRecovery;
    public long llEDBSize;
}

// this Exchange server and its databases: the caller gives pEDBInfo room for ulEDBCount entries
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct ESInfo_T
{
    public fixed char wszServerName[256];
    public uint ulEDBCount;
    public EDBInfo_T* pEDBInfo;
}

// laid out like MonadTasks.CMMailboxList: the count, then 1500 items
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct CMMailboxItem
{
    public char* sDisplayName;
    public char* sGuid;
    public long ExtendedSize;
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct CMMailboxList
{
    public int imbItemCount;
    public fixed byte cmmbItem[1500 * 24];
}
