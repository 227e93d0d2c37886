using CrtImplementationDetails;
using Native;
using NativeArrays;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
    [FixedAddressValueType]
    internal static Progress.State StartupProgress;

    [FixedAddressValueType]
    internal static bool IsRegistered;

    [FixedAddressValueType]
    internal static Progress.State ShutdownProgress;

    [FixedAddressValueType]
    internal static Progress.State LoadProgress;

    [FixedAddressValueType]
    internal static int UnloadGuard;

    [FixedAddressValueType]
    internal static int UnloadEnabled;

    [FixedAddressValueType]
    internal static Progress.State UnloadProgress;

    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    [FixedAddressValueType]
    internal static int ReferenceCount;

    [FixedAddressValueType]
    internal static unsafe void* LockHandle;

    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* DecodePointer(void* Ptr);

    [DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encoded_null();

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* EncodePointer(void* Ptr);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _itow_s(int p0, char* p1, ulong p2, int p3);

    [DllImport("MSVCP100.dll", EntryPoint = "?_Orphan_all@_Container_base0@std@@QEAAXXZ", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void OrphanAllIterators(_Container_base0* p0);

    [DllImport("ole32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CoInitializeSecurity(void* p0, int p1, tagSOLE_AUTHENTICATION_SERVICE* p2, void* p3, uint p4, uint p5, void* p6, uint p7, void* p8);

    [DllImport("ole32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CoInitializeEx(void* p0, uint p1);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ReleaseMutex(void* p0);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint WaitForSingleObject(void* p0, uint p1);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _wtoi(char* p0);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void srand(uint p0);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* FreeSid(void* p0);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint SetEntriesInAclW(uint p0, _EXPLICIT_ACCESS_W* p1, _ACL* p2, _ACL** p3);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AllocateAndInitializeSid(_SID_IDENTIFIER_AUTHORITY* p0, byte p1, uint p2, uint p3, uint p4, uint p5, uint p6, uint p7, uint p8, uint p9, void** p10);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FreeLibrary(HINSTANCE__* p0);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* LoadLibraryW(char* p0);

    [DllImport("activeds.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FreeADsMem(void* p0);

    [DllImport("MSVCR100.dll", EntryPoint = "wcspbrk", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* WcspbrkNative(char* p0, char* p1);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ulong wcsftime(char* p0, ulong p1, char* p2, tm* p3);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tm* _localtime64(long* p0);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long _time64(long* p0);

    [DllImport("NETAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint NetApiBufferFree(void* p0);

    [DllImport("NETAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint DsGetSiteNameW(char* p0, char** p1);

    [DllImport("ole32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void CoUninitialize();

    [DllImport("ole32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CoInitialize(void* p0);

    [DllImport("activeds.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ADsOpenObject(char* p0, char* p1, char* p2, uint p3, _GUID* p4, void** p5);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* lstrcatW(char* p0, char* p1);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* lstrcatA(sbyte* p0, sbyte* p1);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetFileSizeEx(void* p0, _LARGE_INTEGER* p1);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CreateFileW(char* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FindClose(void* p0);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FindNextFileW(void* p0, _WIN32_FIND_DATAW* p1);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DeleteFileW(char* p0);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _wcsicmp(char* p0, char* p1);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* FindFirstFileW(char* p0, _WIN32_FIND_DATAW* p1);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcscat_s(char* p0, ulong p1, char* p2);

    [DllImport("MSVCP100.dll", EntryPoint = "?_Xlength_error@std@@YAXPEBD@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowLengthError(sbyte* p0);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, ulong p2);

    [DllImport("MSVCP100.dll", EntryPoint = "?_Xout_of_range@std@@YAXPEBD@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowOutOfRange(sbyte* p0);

    [DllImport("MSVCR100.dll", EntryPoint = "??0exception@std@@QEAA@AEBQEBD@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe exception* ConstructException(exception* p0, sbyte** p1);

    [DllImport("MSVCR100.dll", EntryPoint = "??1exception@std@@UEAA@XZ", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyException(exception* p0);

    [DllImport("MSVCR100.dll", EntryPoint = "??0exception@std@@QEAA@AEBV01@@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe exception* ConstructException(exception* p0, exception* p1);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("MSVCR100.dll", EntryPoint = "wcsrchr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* WcsrchrNative(char* p0, [MarshalAs(UnmanagedType.U2)] char p1);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CreateDirectoryW(char* p0, _SECURITY_ATTRIBUTES* p1);

    [DllImport("SelvenoUtil.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint FileTimeToPackedTime(_FILETIME* p0);

    [DllImport("WS2_32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int WSACleanup();

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);

    [DllImport("WS2_32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe hostent* gethostbyaddr(sbyte* p0, int p1, int p2);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [DllImport("WS2_32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WSAStartup(ushort p0, WSAData* p1);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcscpy_s(char* p0, ulong p1, char* p2);

    [DllImport("MSVCR100.dll", EntryPoint = "wcsstr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* WcsstrNative(char* p0, char* p1);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CloseServiceHandle(SC_HANDLE__* p0);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int QueryServiceStatus(SC_HANDLE__* p0, _SERVICE_STATUS* p1);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe SC_HANDLE__* OpenServiceW(SC_HANDLE__* p0, char* p1, uint p2);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetLastError();

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe SC_HANDLE__* OpenSCManagerW(char* p0, char* p1, uint p2);

    [DllImport("MSVCR100.dll", EntryPoint = "??_U@YAPEAX_K@Z", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* NewArray(ulong p0);

    [DllImport("activeds.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ADsGetObject(char* p0, _GUID* p1, void** p2);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int rand();

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegSetValueExW(HKEY__* p0, char* p1, uint p2, uint p3, byte* p4, uint p5);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegCloseKey(HKEY__* p0);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegQueryValueExW(HKEY__* p0, char* p1, uint* p2, uint* p3, byte* p4, uint* p5);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegOpenKeyExW(HKEY__* p0, char* p1, uint p2, uint p3, HKEY__** p4);

    [DllImport("SelvenoUtil.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort SelvenoGetRegRootStringW(char* p0, ushort p1);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint FormatMessageW(uint p0, void* p1, uint p2, uint p3, char* p4, uint p5, sbyte** p6);

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int LoadStringW(HINSTANCE__* p0, uint p1, char* p2, int p3);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CloseHandle(void* p0);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CreateMutexW(_SECURITY_ATTRIBUTES* p0, int p1, char* p2);

    [DllImport("OLEAUT32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VariantClear(tagVARIANT* p0);

    [DllImport("OLEAUT32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int VariantCopy(tagVARIANT* p0, tagVARIANT* p1);

    [DllImport("OLEAUT32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void VariantInit(tagVARIANT* p0);

    [DllImport("OLEAUT32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SysFreeString(char* p0);

    [DllImport("MSVCR100.dll", EntryPoint = "??2@YAPEAX_K@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(ulong p0);

    [DllImport("OLEAUT32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint SysStringLen(char* p0);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int memcpy_s(void* p0, ulong p1, void* p2, ulong p3);

    [DllImport("OLEAUT32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* SysAllocStringByteLen(sbyte* p0, uint p1);

    [DllImport("OLEAUT32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* SysAllocString(char* p0);

    [DllImport("comsuppw.dll", EntryPoint = "?ConvertStringToBSTR@_com_util@@YAPEA_WPEBD@Z", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* ConvertStringToBstr(sbyte* p0);

    [DllImport("comsuppw.dll", EntryPoint = "?_com_issue_error@@YAXJ@Z", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _com_issue_error(int p0);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* wcstok_s(char* p0, char* p1, char** p2);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcsncat_s(char* p0, ulong p1, char* p2, ulong p3);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcsncpy_s(char* p0, ulong p1, char* p2, ulong p3);

    [DllImport("MSVCR100.dll", EntryPoint = "??_V@YAXPEAX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteArray(void* p0);

    [DllImport("MSVCR100.dll", EntryPoint = "??3@YAXPEAX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _wcsupr_s(char* p0, ulong p1);

    [DllImport("MSVCR100.dll", EntryPoint = "wcschr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* WcschrNative(char* p0, [MarshalAs(UnmanagedType.U2)] char p1);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetComputerNameW(char* p0, uint* p1);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegOpenKeyW(HKEY__* p0, char* p1, HKEY__** p2);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetComputerNameExW(_COMPUTER_NAME_FORMAT p0, char* p1, uint* p2);

    [DllImport("MSVCP100.dll", EntryPoint = "?_Incref@facet@locale@std@@QEAAXXZ", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void AddFacetReference(locale.facet* p0);

    [DllImport("MSVCP100.dll", EntryPoint = "?__ExceptionPtrCopy@@YAXPEAXPEBX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

    [DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);

    [DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("MSVCR100.dll", EntryPoint = "?terminate@@YAXXZ", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    internal static void ThrowIfFailed(int hr)
    {
        if (hr < 0)
        {
            _com_issue_error(hr);
        }
    }

    internal static unsafe int AddUInt32Checked(uint uAugend, uint uAddend, uint* puResult)
    {
        uint num = uAugend + uAddend;
        if (num < uAddend)
        {
            return -2147024362;
        }
        *puResult = num;
        return 0;
    }

    internal static unsafe int MultiplyUInt32Checked(uint uMultiplicand, uint uMultiplier, uint* puResult)
    {
        ulong num = (ulong)uMultiplicand * uMultiplier;
        if (num <= 4294967295uL)
        {
            *puResult = (uint)num;
            return 0;
        }
        return -2147024362;
    }

    internal static unsafe void FreeBstr(_bstr_t* s)
    {
        ulong num = (ulong)(*(long*)s);
        if (num != 0L)
        {
            ReleaseBstrData((_bstr_t.Data_t*)num);
            *(long*)s = 0L;
        }
    }

    internal static unsafe _bstr_t* AssignBstr(_bstr_t* t, _bstr_t* s)
    {
        _bstr_t.Data_t* ptr;
        _bstr_t.Data_t* ptr2 = (_bstr_t.Data_t*)@new((ulong)sizeof(_bstr_t.Data_t));
        bool flag = false;
        try
        {
            if (ptr2 != null)
            {
                ptr = ConcatBstrData(ptr2, t, s);
                flag = true;
            }
            else
            {
                ptr = null;
                flag = true;
            }
        }
        finally
        {
            if (!flag)
            {
                delete(ptr2);
            }
        }
        if (ptr == null)
        {
            _com_issue_error(-2147024882);
        }
        ulong num = (ulong)(*(long*)t);
        if (num != 0L)
        {
            ReleaseBstrData((_bstr_t.Data_t*)num);
            *(long*)t = 0L;
        }
        *(long*)t = (long)ptr;
        return t;
    }

    internal static unsafe void ClearBstr(_bstr_t* s)
    {
        ulong num = (ulong)(*(long*)s);
        if (num != 0L)
        {
            ReleaseBstrData((_bstr_t.Data_t*)num);
            *(long*)s = 0L;
        }
    }

    internal static unsafe char** AsCharPtrPtr(_bstr_t.Data_t* s)
    {
        return (char**)s;
    }

    internal static unsafe uint BstrLength(_bstr_t.Data_t* s)
    {
        ulong num = (ulong)(*(long*)s);
        uint result;
        if (num != 0L)
        {
            result = SysStringLen((char*)num);
        }
        else
        {
            result = 0U;
        }
        return result;
    }

    internal static unsafe void* AllocateMemory(ulong sz)
    {
        return @new(sz);
    }

    [SpecialName]
    internal static unsafe _variant_t* CopyVariant(_variant_t* s, _variant_t* varSrc)
    {
        VariantInit((tagVARIANT*)s);
        int num = VariantCopy((tagVARIANT*)s, (tagVARIANT*)varSrc);
        if (num < 0)
        {
            _com_issue_error(num);
        }
        return s;
    }

    internal static unsafe void* ReleasePowerShellNative(PowerShellNativeWrapper* s, uint t)
    {
        DestroyPowerShellNative(s);
        if ((t & 1u) != 0u)
        {
            delete(s);
        }
        return s;
    }

    internal static unsafe uint NextRandomTime(CEDBUtility* s, uint x)
    {
        return (uint)((float)rand() / 32767.0 * (float)x) + 1u;
    }

    internal static unsafe uint FileTimeToPacked(CEDBUtility* s, _FILETIME* pftTime)
    {
        return FileTimeToPackedTime(pftTime);
    }

    internal static unsafe uint AlwaysOne(CEDBUtility* s)
    {
        return 1u;
    }

    internal static unsafe void SeedRandom(CEDBUtility* s)
    {
        srand((uint)_time64(null));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ConstructCEDBUtility(IEDBUtility** ppEDBUtility, char* pwszDomainName, char* pwszUserName, char* pwszPassword)
    {
        int num = CoInitializeEx(null, 2u);
        if (num >= 0 || num == -2147417850)
        {
            if (num == -2147417850)
            {
                ComModeChanged = true;
            }
            num = CoInitializeSecurity(null, -1, null, null, 2u, 3u, null, 0u, null);
            if (num >= 0 || num == -2147417831)
            {
                if (pwszDomainName != null && pwszUserName != null && pwszPassword != null)
                {
                    CEDBUtility* ptr = (CEDBUtility*)@new((ulong)sizeof(CEDBUtility));
                    bool flag = false;
                    CEDBUtility* ptr2;
                    try
                    {
                        if (ptr != null)
                        {
                            ptr2 = InitializeCEDBUtility(ptr, pwszDomainName, pwszUserName, pwszPassword);
                            flag = true;
                        }
                        else
                        {
                            ptr2 = null;
                            flag = true;
                        }
                    }
                    finally
                    {
                        if (!flag)
                        {
                            delete(ptr);
                        }
                    }
                    *(long*)ppEDBUtility = (long)ptr2;
                }
                else
                {
                    CEDBUtility* ptr3 = (CEDBUtility*)@new((ulong)sizeof(CEDBUtility));
                    bool flag2 = false;
                    CEDBUtility* ptr4;
                    try
                    {
                        if (ptr3 != null)
                        {
                            ptr4 = InitializeCEDBUtility(ptr3);
                            flag2 = true;
                        }
                        else
                        {
                            ptr4 = null;
                            flag2 = true;
                        }
                    }
                    finally
                    {
                        if (!flag2)
                        {
                            delete(ptr3);
                        }
                    }
                    *(long*)ppEDBUtility = (long)ptr4;
                }
            }
        }
        return *(long*)ppEDBUtility != 0L;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DestructCEDBUtility(IEDBUtility** ppEDBUtility)
    {
        ulong num = (ulong)(*(long*)ppEDBUtility);
        CEDBUtility* ptr;
        if (num != 0L)
        {
            ptr = (CEDBUtility*)num;
            DestroyCEDBUtility(ptr);
            delete(ptr);
            *(long*)ppEDBUtility = 0L;
        }
        if (!ComModeChanged)
        {
            CoUninitialize();
        }
        return true;
    }

    internal static unsafe void* ReleaseCEDBUtility(CEDBUtility* s, uint t)
    {
        DestroyCEDBUtility(s);
        if ((t & 1u) != 0u)
        {
            delete(s);
        }
        return s;
    }

    internal static unsafe WideString* WideStringAt(WideStringVector* s, ulong _Pos)
    {
        return (WideString*)(*(long*)s + (long)(_Pos * 40uL));
    }

    internal static unsafe IntVectorIterator* IntVectorBegin(IntVector* s, IntVectorIterator* t)
    {
        *(long*)t = *(long*)s;
        return t;
    }

    internal static unsafe int* IntAt(IntVector* s, ulong _Pos)
    {
        return (int*)(*(long*)s + (long)(_Pos * 4uL));
    }

    internal static unsafe WideStringVectorIterator* WideStringVectorBegin(WideStringVector* s, WideStringVectorIterator* t)
    {
        *(long*)t = *(long*)s;
        return t;
    }

    internal static unsafe void DestroyWideStrings(WideStringVector* s, WideString* t, WideString* x)
    {
    }

    internal static unsafe void DestroyWideStringVectorValue(WideStringVectorValue* s)
    {
    }

    internal static unsafe WideStringAllocator* InitWideStringAllocator(WideStringAllocator* s)
    {
        return s;
    }

    [SpecialName]
    internal static unsafe WideStringAllocator* InitWideStringAllocator(WideStringAllocator* s, WideStringAllocator* t)
    {
        return s;
    }

    internal static unsafe void DestroyInts(IntVector* s, int* t, int* x)
    {
    }

    internal static unsafe void DestroyIntVectorValue(IntVectorValue* s)
    {
    }

    internal static unsafe IntAllocator* InitIntAllocator(IntAllocator* s)
    {
        return s;
    }

    [SpecialName]
    internal static unsafe IntAllocator* InitIntAllocator(IntAllocator* s, IntAllocator* t)
    {
        return s;
    }

    internal static unsafe IntVectorIterator* InitIntVectorIterator(IntVectorIterator* s, int* _Parg, _Container_base0* _Pvector)
    {
        *(long*)s = (long)_Parg;
        return s;
    }

    internal static unsafe void DestroyPropValues(PropValueVector* s, _SPropValue** t, _SPropValue** x)
    {
    }

    internal static unsafe ulong WideStringVectorMaxSize(WideStringVector* s)
    {
        return 461168601842738790uL;
    }

    internal static unsafe void DeallocateWideStrings(WideStringAllocator* s, WideString* _Ptr, ulong param1)
    {
        delete(_Ptr);
    }

    internal static unsafe ulong IntVectorMaxSize(IntVector* s)
    {
        return 4611686018427387903uL;
    }

    internal static unsafe void DestroyIntRange(IntVector* s, int* _First, int* _Last)
    {
    }

    internal static unsafe void DeallocateInts(IntAllocator* s, int* _Ptr, ulong param1)
    {
        delete(_Ptr);
    }

    internal static unsafe IntVectorConstIterator* InitIntVectorConstIterator(IntVectorConstIterator* s, int* _Parg, _Container_base0* _Pvector)
    {
        *(long*)s = (long)_Parg;
        return s;
    }

    internal static unsafe ulong PropValueVectorMaxSize(PropValueVector* s)
    {
        return 2305843009213693951uL;
    }

    internal static unsafe WideStringVectorIterator* InitWideStringVectorIterator(WideStringVectorIterator* s, WideString* _Parg, _Container_base0* _Pvector)
    {
        *(long*)s = (long)_Parg;
        return s;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WideStringIteratorsDiffer(WideStringVectorConstIterator* s, WideStringVectorConstIterator* _Right)
    {
        return *(long*)s != *(long*)_Right;
    }

    internal static unsafe ulong WideStringAllocatorMaxSize(WideStringAllocator* s)
    {
        return 461168601842738790uL;
    }

    internal static unsafe ulong IntAllocatorMaxSize(IntAllocator* s)
    {
        return 4611686018427387903uL;
    }

    internal static unsafe void DestroyPropValueRange(PropValueVector* s, _SPropValue** _First, _SPropValue** _Last)
    {
    }

    internal static unsafe void DeallocatePropValues(PropValueAllocator* s, _SPropValue** _Ptr, ulong param1)
    {
        delete(_Ptr);
    }

    internal static unsafe ulong PropValueAllocatorMaxSize(PropValueAllocator* s)
    {
        return 2305843009213693951uL;
    }

    internal static unsafe WideStringVectorConstIterator* InitWideStringVectorConstIterator(WideStringVectorConstIterator* s, WideString* _Parg, _Container_base0* _Pvector)
    {
        *(long*)s = (long)_Parg;
        return s;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WideStringIteratorsEqual(WideStringVectorConstIterator* s, WideStringVectorConstIterator* _Right)
    {
        return *(long*)s == *(long*)_Right;
    }

    internal static unsafe void CheckWideStringIteratorCompat(WideStringVectorConstIterator* s, WideStringVectorConstIterator* t)
    {
    }

    internal static unsafe int FormatInt12(int _Value, WideCharBuffer12* _Dest, int _Radix)
    {
        return _itow_s(_Value, (char*)_Dest, 12uL, _Radix);
    }

    internal static unsafe int AppendWide2048(WideCharBuffer2048* _Dest, char* _Source)
    {
        return wcscat_s((char*)_Dest, 2048uL, _Source);
    }

    internal static unsafe int FormatInt8(int _Value, WideCharBuffer8* _Dest, int _Radix)
    {
        return _itow_s(_Value, (char*)_Dest, 8uL, _Radix);
    }

    internal static unsafe WideString* ForwardWideString(WideString* _Val)
    {
        return _Val;
    }

    internal static unsafe int* ForwardInt(int* _Val)
    {
        return _Val;
    }

    internal static unsafe void ConstructInt(IntAllocator* _Alval, int* _Pdest, int* _Src)
    {
        int* ptr = _Pdest;
        bool flag = false;
        try
        {
            if (_Pdest != null)
            {
                *_Pdest = *_Src;
                flag = true;
            }
            else
            {
                flag = true;
            }
        }
        finally
        {
            if (!flag)
            {
                delete(ptr, _Pdest);
            }
        }
    }

    internal static unsafe void ConstructIntCopy(IntAllocator* _Alval, int* _Pdest, int* _Src)
    {
        int* ptr = _Pdest;
        int* ptr2 = _Pdest;
        bool flag = false;
        try
        {
            if (_Pdest != null)
            {
                *_Pdest = *_Src;
                flag = true;
            }
            else
            {
                flag = true;
            }
        }
        finally
        {
            if (!flag)
            {
                delete(ptr, ptr2);
            }
        }
    }

    internal static unsafe _SPropValue** ForwardPropValue(_SPropValue** _Val)
    {
        return _Val;
    }

    internal static unsafe void ConstructPropValue(PropValueAllocator* _Alval, _SPropValue** _Pdest, _SPropValue** _Src)
    {
        _SPropValue** ptr = _Pdest;
        bool flag = false;
        try
        {
            if (_Pdest != null)
            {
                *(long*)_Pdest = *(long*)_Src;
                flag = true;
            }
            else
            {
                flag = true;
            }
        }
        finally
        {
            if (!flag)
            {
                delete(ptr, _Pdest);
            }
        }
    }

    internal static unsafe void ConstructPropValueCopy(PropValueAllocator* _Alval, _SPropValue** _Pdest, _SPropValue** _Src)
    {
        _SPropValue** ptr = _Pdest;
        _SPropValue** ptr2 = _Pdest;
        bool flag = false;
        try
        {
            if (_Pdest != null)
            {
                *(long*)_Pdest = *(long*)_Src;
                flag = true;
            }
            else
            {
                flag = true;
            }
        }
        finally
        {
            if (!flag)
            {
                delete(ptr, ptr2);
            }
        }
    }

    internal static unsafe void DestroyIntElements(int* _First, int* _Last, IntAllocator* _Al)
    {
    }

    internal static unsafe void DestroyPropValueElements(_SPropValue** _First, _SPropValue** _Last, PropValueAllocator* _Al)
    {
    }

    internal static unsafe void AllocatorConstructInt(IntAllocator* s, int* _Ptr, int* _Val)
    {
        int* ptr = _Ptr;
        int* ptr2 = _Ptr;
        bool flag = false;
        try
        {
            if (_Ptr != null)
            {
                *_Ptr = *_Val;
                flag = true;
            }
            else
            {
                flag = true;
            }
        }
        finally
        {
            if (!flag)
            {
                delete(ptr, ptr2);
            }
        }
    }

    internal static unsafe long IntIteratorDifference(IntVectorIterator* s, IntVectorConstIterator* _Right)
    {
        return (*(long*)s - *(long*)_Right) >> 2;
    }

    internal static unsafe void AllocatorConstructPropValue(PropValueAllocator* s, _SPropValue** _Ptr, _SPropValue** _Val)
    {
        _SPropValue** ptr = _Ptr;
        _SPropValue** ptr2 = _Ptr;
        bool flag = false;
        try
        {
            if (_Ptr != null)
            {
                *(long*)_Ptr = *(long*)_Val;
                flag = true;
            }
            else
            {
                flag = true;
            }
        }
        finally
        {
            if (!flag)
            {
                delete(ptr, ptr2);
            }
        }
    }

    internal static unsafe long IntConstIteratorDifference(IntVectorConstIterator* s, IntVectorConstIterator* _Right)
    {
        return (*(long*)s - *(long*)_Right) >> 2;
    }

    internal static unsafe void CheckIntIteratorCompat(IntVectorConstIterator* s, IntVectorConstIterator* t)
    {
    }

    internal static unsafe WideString* CheckedWideString(WideString* _Arg)
    {
        return _Arg;
    }

    internal static unsafe WideString* UncheckedWideString(WideString* _Arg)
    {
        return _Arg;
    }

    internal static unsafe int* CheckedInt(int* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void ConstructIntAt(IntAllocator* s, int* _Ptr, int* _Val)
    {
        int* ptr = _Ptr;
        bool flag = false;
        try
        {
            if (_Ptr != null)
            {
                *_Ptr = *_Val;
                flag = true;
            }
            else
            {
                flag = true;
            }
        }
        finally
        {
            if (!flag)
            {
                delete(ptr, _Ptr);
            }
        }
    }

    internal static unsafe int* UncheckedInt(int* _Arg)
    {
        return _Arg;
    }

    internal static unsafe _SPropValue** CheckedPropValue(_SPropValue** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void ConstructPropValueAt(PropValueAllocator* s, _SPropValue** _Ptr, _SPropValue** _Val)
    {
        _SPropValue** ptr = _Ptr;
        bool flag = false;
        try
        {
            if (_Ptr != null)
            {
                *(long*)_Ptr = *(long*)_Val;
                flag = true;
            }
            else
            {
                flag = true;
            }
        }
        finally
        {
            if (!flag)
            {
                delete(ptr, _Ptr);
            }
        }
    }

    internal static unsafe _SPropValue** UncheckedPropValue(_SPropValue** _Arg)
    {
        return _Arg;
    }

    internal static unsafe _Nonscalar_ptr_iterator_tag WideStringPointerCategory(WideString* s, WideString* t)
    {
        return default(_Nonscalar_ptr_iterator_tag);
    }

    internal static unsafe WideString* UninitializedCopyWideStrings(WideString* _First, WideString* _Last, WideString* _Dest, WideStringAllocator* _Al)
    {
        _Nonscalar_ptr_iterator_tag _Itag = default(_Nonscalar_ptr_iterator_tag);
        return UninitializedCopyWideStringsTagged(_First, _Last, _Dest, _Al, null, _Itag);
    }

    internal static unsafe _Scalar_ptr_iterator_tag IntPointerCategory(int* s, int* t)
    {
        return default(_Scalar_ptr_iterator_tag);
    }

    internal static unsafe void DestroyIntElements(int* _First, int* _Last, IntAllocator* _Al, _Scalar_ptr_iterator_tag param3)
    {
    }

    internal static unsafe _Scalar_ptr_iterator_tag PropValuePointerCategory(_SPropValue** s, _SPropValue** t)
    {
        return default(_Scalar_ptr_iterator_tag);
    }

    internal static unsafe void DestroyPropValueElements(_SPropValue** _First, _SPropValue** _Last, PropValueAllocator* _Al, _Scalar_ptr_iterator_tag param3)
    {
    }

    internal static unsafe void ConstructIntInPlace(int* _Ptr, int* _Val)
    {
        int* ptr = _Ptr;
        int* ptr2 = _Ptr;
        bool flag = false;
        try
        {
            if (_Ptr != null)
            {
                *_Ptr = *_Val;
                flag = true;
            }
            else
            {
                flag = true;
            }
        }
        finally
        {
            if (!flag)
            {
                delete(ptr, ptr2);
            }
        }
    }

    internal static unsafe void ConstructPropValueInPlace(_SPropValue** _Ptr, _SPropValue** _Val)
    {
        _SPropValue** ptr = _Ptr;
        _SPropValue** ptr2 = _Ptr;
        bool flag = false;
        try
        {
            if (_Ptr != null)
            {
                *(long*)_Ptr = *(long*)_Val;
                flag = true;
            }
            else
            {
                flag = true;
            }
        }
        finally
        {
            if (!flag)
            {
                delete(ptr, ptr2);
            }
        }
    }

    internal static unsafe WideString* CopyAssignWideString(WideString* s, WideString* _Right)
    {
        return AssignWideStringCore(s, _Right);
    }

    internal static unsafe int* IntIteratorPointer(IntVectorIterator* s)
    {
        return (int*)*(long*)s;
    }

    internal static unsafe void SortInts(int* _First, int* _Last)
    {
        SortIntsCore(_First, _Last);
    }

    internal static unsafe void SortIntsUnchecked(int* _First, int* _Last)
    {
        SortIntsUncheckedCore(_First, _Last, null);
    }

    internal static unsafe WideString* RewrapWideString(WideString* _Arg)
    {
        return _Arg;
    }

    internal static unsafe WideString* WideStringValueType(WideString* s)
    {
        return null;
    }

    internal static unsafe int* IntValueType(int* s)
    {
        return null;
    }

    internal static unsafe _SPropValue** PropValueValueType(_SPropValue** s)
    {
        return null;
    }

    internal static unsafe void SwapInts(int* _Left, int* _Right)
    {
        int num = *_Left;
        *_Left = *_Right;
        *_Right = num;
    }

    internal static unsafe int* IntSource(int* _Src)
    {
        return _Src;
    }

    internal static unsafe long* IntDifferenceType(int* s)
    {
        return null;
    }

    internal static unsafe void MedianOfThree(int* _First, int* _Mid, int* _Last)
    {
        int mid = *_Mid;
        int first = *_First;
        if (mid < first)
        {
            *_Mid = first;
            *_First = mid;
        }
        int last = *_Last;
        mid = *_Mid;
        if (last < mid)
        {
            *_Last = mid;
            *_Mid = last;
        }
        mid = *_Mid;
        first = *_First;
        if (mid < first)
        {
            *_Mid = first;
            *_First = mid;
        }
    }

    internal static unsafe int** ForwardIntPointer(int** _Arg)
    {
        return _Arg;
    }

    internal static unsafe WideCharAllocator* ForwardWideCharAllocator(WideCharAllocator* _Arg)
    {
        return _Arg;
    }

    internal static unsafe int* MoveInt(int* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void SwapIntValues(int* _Left, int* _Right)
    {
        int num = *_Left;
        *_Left = *_Right;
        *_Right = num;
    }

    internal static unsafe WideString* MoveWideString(WideString* _Arg)
    {
        return _Arg;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WideCharAllocatorsEqual(WideCharAllocator* s, WideCharAllocator* t)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WideCharAllocatorsDiffer(WideCharAllocator* _Left, WideCharAllocator* _Right)
    {
        return false;
    }

    internal static unsafe WideCharAllocator* GetWideStringAllocator(WideString* s, WideCharAllocator* t)
    {
        return t;
    }

    internal static unsafe WideString* AssignWideString(WideString* s, WideString* _Right)
    {
        return AssignWideString(s, _Right, 0uL, ulong.MaxValue);
    }

    internal static unsafe WideString* CopyWideString(WideString* s, WideString* _Right)
    {
        return AssignWideString(s, _Right, 0uL, ulong.MaxValue);
    }

    internal static unsafe void delete(void* s, void* t)
    {
    }

    internal static unsafe void* @new(ulong param0, void* _Where)
    {
        return _Where;
    }

    internal static unsafe void AdoptIteratorBase(_Iterator_base0* s, void* t)
    {
    }

    internal static unsafe char* wcspbrk(char* _Str, char* _Control)
    {
        return WcspbrkNative(_Str, _Control);
    }

    internal static unsafe tm* LocalTime64(long* _Time)
    {
        return _localtime64(_Time);
    }

    internal static unsafe long Time64(long* _Time)
    {
        return _time64(_Time);
    }

    internal static unsafe int DeleteFile(char* lpFileName)
    {
        return DeleteFileW(lpFileName);
    }

    internal static unsafe char* wmemmove(char* _S1, char* _S2, ulong _N)
    {
        return (char*)memmove(_S1, _S2, _N * 2uL);
    }

    internal static unsafe char* MoveWideChars(char* _First1, char* _First2, ulong _Count)
    {
        return (char*)memmove(_First1, _First2, _Count * 2uL);
    }

    internal static unsafe ulong WideCharAllocatorMaxSize(WideCharAllocator* s)
    {
        return 9223372036854775807uL;
    }

    internal static unsafe ulong WideStringMaxSize(WideString* s)
    {
        return 9223372036854775806uL;
    }

    internal static unsafe char* wcsrchr(char* _Str, [MarshalAs(UnmanagedType.U2)] char _Ch)
    {
        return WcsrchrNative(_Str, _Ch);
    }

    internal static unsafe int CreateDirectory(char* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes)
    {
        return CreateDirectoryW(lpPathName, lpSecurityAttributes);
    }

    internal static unsafe char* wcsstr(char* _Str, char* _SubStr)
    {
        return WcsstrNative(_Str, _SubStr);
    }

    internal static unsafe uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, char* lpBuffer, uint nSize, sbyte** Arguments)
    {
        return FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
    }

    [SpecialName]
    internal static unsafe WideCharAllocator* InitWideCharAllocator(WideCharAllocator* s, WideCharAllocator* t)
    {
        return s;
    }

    internal static unsafe WideStringValue* InitWideStringValue(WideStringValue* s, WideCharAllocator* _Al)
    {
        return s;
    }

    internal static unsafe WideCharAllocator* InitWideCharAllocator(WideCharAllocator* s)
    {
        return s;
    }

    internal static unsafe void DestroyWideStringValue(WideStringValue* s)
    {
    }

    internal static unsafe void DeallocateWideChars(WideCharAllocator* s, char* _Ptr, ulong param1)
    {
        delete(_Ptr);
    }

    internal static unsafe void AssignWideChar(char* _Left, char* _Right)
    {
        *(ushort*)_Left = *(ushort*)_Right;
    }

    internal static unsafe uint WrapperGetAllEDBInfo(PowerShellNativeWrapper* s, ESInfo_T* pESInfo)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).GetAllEDBInfo(pESInfo);
    }

    internal static unsafe uint WrapperGetEDBCount(PowerShellNativeWrapper* s)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).GetEDBCount();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WrapperIsDAGMemberServer(PowerShellNativeWrapper* s)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).IsDAGMemberServer();
    }

    internal static unsafe uint WrapperGetDAGName(PowerShellNativeWrapper* s, char* pwszServerName, char* pwszDAGName)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).GetDAGName(pwszServerName, pwszDAGName);
    }

    internal static unsafe uint WrapperGetEDBInfo(PowerShellNativeWrapper* s, EDBInfo_T* pEDBInfo)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).GetEDBInfo(pEDBInfo);
    }

    internal static unsafe uint WrapperMountEDB(PowerShellNativeWrapper* s, char* pwszEDBDN)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).MountEDB(pwszEDBDN);
    }

    internal static unsafe uint WrapperDismountMountedRDB(PowerShellNativeWrapper* s)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).DismountMountedRDB();
    }

    internal static unsafe uint WrapperDismountEDB(PowerShellNativeWrapper* s, char* pwszEDBDN)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).DismountEDB(pwszEDBDN);
    }

    internal static unsafe uint WrapperRemoveEDB(PowerShellNativeWrapper* s, char* pwszEDBDN)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).RemoveEDB(pwszEDBDN);
    }

    internal static unsafe uint WrapperEnableEDBOverwritten(PowerShellNativeWrapper* s, char* pwszEDBDN)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).EnableEDBOverwritten(pwszEDBDN);
    }

    internal static unsafe uint WrapperCreateRDB(PowerShellNativeWrapper* s, char* RDBName, char* ExchangeServerName, char* EDBFilePath, char* LogFolderPath)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).CreateRDB(RDBName, ExchangeServerName, EDBFilePath, LogFolderPath);
    }

    internal static unsafe byte WrapperGetDBCopyStatus(PowerShellNativeWrapper* s, char* pwszServerName, char* pwszDBName)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).GetDBCopyStatus(pwszServerName, pwszDBName);
    }

    internal static unsafe byte WrapperGetDBCopyServer(PowerShellNativeWrapper* s, char* pwszDBName, char* pwszServersName)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).GetDBCopyServer(pwszDBName, pwszServersName);
    }

    internal static unsafe uint WrapperGetMailboxTable(PowerShellNativeWrapper* s, char* pwszEDBDN, CMMailboxList* pMailboxList)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).GetMailboxTable(pwszEDBDN, pMailboxList);
    }

    internal static unsafe void WrapperReleaseMailboxTable(PowerShellNativeWrapper* s, CMMailboxList* pMailboxList)
    {
        GetPowerShellWrapper((PowerShellHandleSlot*)s).ReleaseMailboxTable(pMailboxList);
    }

    internal static unsafe uint WrapperNewMailboxRestoreRequest(PowerShellNativeWrapper* s, char* pGUIDMailbox, char* pMdbDN, char* pwszParam)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).New_MailboxRestoreRequest(pGUIDMailbox, pMdbDN, pwszParam);
    }

    internal static unsafe uint WrapperRestoreMailbox(PowerShellNativeWrapper* s, char* pGUIDMailbox, char* pMdbDN, char* pwszParam)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).RestoreMailbox(pGUIDMailbox, pMdbDN, pwszParam);
    }

    internal static unsafe _LARGE_INTEGER* WrapperGetAllEDBSize(PowerShellNativeWrapper* s, _LARGE_INTEGER* t)
    {
        GetPowerShellWrapper((PowerShellHandleSlot*)s).GetAllEDBSize(t);
        return t;
    }

    internal static unsafe uint WrapperGetExcludedFiles(PowerShellNativeWrapper* s, char* pwszFileName, uint* pulFileNameLen)
    {
        return GetPowerShellWrapper((PowerShellHandleSlot*)s).GetExcludedFiles(pwszFileName, pulFileNameLen);
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe PowerShellHandleSlot* InitPowerShellSlot(PowerShellHandleSlot* s)
    {
        *(long*)s = (long)GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return s;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreePowerShellSlot(PowerShellHandleSlot* s)
    {
        GCHandle.FromIntPtr(new IntPtr(*(long*)s)).Free();
        *(long*)s = 0L;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe PowerShellHandleSlot* SetPowerShellWrapper(PowerShellHandleSlot* s, PowerShellWrapper t)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)s));
        gCHandle.Target = t;
        return s;
    }

    [SecuritySafeCritical]
    internal static unsafe PowerShellWrapper ToPowerShellWrapper(PowerShellHandleSlot* s)
    {
        return (PowerShellWrapper)GCHandle.FromIntPtr(new IntPtr(*(long*)s)).Target;
    }

    [SecuritySafeCritical]
    internal static unsafe PowerShellWrapper GetPowerShellWrapper(PowerShellHandleSlot* s)
    {
        return (PowerShellWrapper)GCHandle.FromIntPtr(new IntPtr(*(long*)s)).Target;
    }

    internal static unsafe WideString* InsertWideString(WideString* s, ulong _Off, WideString* _Right)
    {
        return InsertWideString(s, _Off, _Right, 0uL, ulong.MaxValue);
    }

    internal static unsafe WideString* AppendWideString(WideString* s, WideString* _Right)
    {
        return AppendWideString(s, _Right, 0uL, ulong.MaxValue);
    }

    internal static unsafe char* wcschr(char* _Str, [MarshalAs(UnmanagedType.U2)] char _Ch)
    {
        return WcschrNative(_Str, _Ch);
    }

    [SpecialName]
    internal static unsafe _Exception_ptr* AssignExceptionPtr(_Exception_ptr* s, _Exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy(s, _Rhs);
        return s;
    }

    internal static unsafe void AdoptIteratorParent(_Iterator_base12* s, _Container_base12* _Parent)
    {
        if (_Parent != null)
        {
            *(long*)s = *(long*)_Parent;
        }
    }

    [SpecialName]
    internal static unsafe CharTraits* AssignCharTraits(CharTraits* s, CharTraits* t)
    {
        return s;
    }

    internal static unsafe void DestroyRuntimeError(runtime_error* s)
    {
        DestroyException((exception*)s);
    }

    [SpecialName]
    internal static unsafe locale* AssignLocale(locale* s, locale* _Right)
    {
        long num = *(long*)_Right;
        *(long*)s = num;
        AddFacetReference((locale.facet*)num);
        return s;
    }

    internal static unsafe void DestroySystemError(system_error* s)
    {
        DestroyException((exception*)s);
    }

    internal static unsafe void DestroyIosFailure(ios_base.failure* s)
    {
        DestroyException((exception*)s);
    }

    [SpecialName]
    internal static unsafe CodecvtBase* AssignCodecvtBase(CodecvtBase* s, CodecvtBase* t)
    {
        return s;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainReasonSet()
    {
        return __native_dllmain_reason != uint.MaxValue;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainAttached()
    {
        return __native_dllmain_reason == 1u;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainDetached()
    {
        return __native_dllmain_reason == 0u;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsVcclritReasonSet()
    {
        return __native_vcclrit_reason != uint.MaxValue;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CanRunOutsideLoaderLock()
    {
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }
        if (__native_vcclrit_reason != uint.MaxValue)
        {
            return true;
        }
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }

    internal static void ThrowNestedException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterUnloadHandler(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCookie(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldRunInitialization()
    {
        if ((ShouldInitializeVtables() && !VtablesInitialized) || (ShouldInitializeNative() && !NativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized))
        {
            return true;
        }
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsAppDomainActive()
    {
        return AppDomainActive;
    }

    internal static void ClearUnloadEnabled()
    {
        UnloadEnabled = 0;
    }

    internal static void ClearUnloadGuard()
    {
        UnloadGuard = 0;
    }

    internal static void ClearRegistered()
    {
        IsRegistered = false;
    }

    internal static void ResetStartupProgress()
    {
        StartupProgress = Progress.State.Invalid;
    }

    internal static void ResetLoadProgress()
    {
        LoadProgress = Progress.State.Invalid;
    }

    internal static void ResetUnloadProgress()
    {
        UnloadProgress = Progress.State.Invalid;
    }

    internal static void ResetShutdownProgress()
    {
        ShutdownProgress = Progress.State.Invalid;
    }

    [SecurityCritical]
    internal static unsafe void InitializeAppDomain(LanguageSupport* s)
    {
        SetSlotMessage((GcHandleSlot*)s, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultAppDomain();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void RegisterUnloadEvents(LanguageSupport* s)
    {
        SetSlotMessage((GcHandleSlot*)s, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUnloadHandler(new EventHandler(OnDomainUnload));
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    [SecurityCritical]
    internal static unsafe int RunExitCallbacks(void* cookie)
    {
        _exit_callback();
        VtablesInitialized = false;
        if (NativeInitializedFromCctor)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            NativeInitializedFromCctor = false;
        }
        NativeInitialized = false;
        return 0;
    }

    [SecurityCritical]
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void OnDomainUnload(object source, EventArgs arguments)
    {
        if (UnloadEnabled != 0 && Interlocked.Exchange(ref UnloadGuard, 1) == 0)
        {
            bool flag = Interlocked.Decrement(ref DomainCount) == 0;
            RunAppExitCallback();
            if (flag)
            {
                RunProcessShutdown();
            }
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void CleanUpAfterLoadFailure(LanguageSupport* s, Exception innerException)
    {
        try
        {
            bool flag = Interlocked.Decrement(ref DomainCount) == 0;
            RunAppExitCallback();
            if (flag)
            {
                RunProcessShutdown();
            }
        }
        catch (Exception nestedException)
        {
            ThrowNestedException(innerException, nestedException);
        }
        catch
        {
            ThrowNestedException(innerException, null);
        }
    }

    [SecurityCritical]
    internal static unsafe LanguageSupport* CreateGcHandleSlot(LanguageSupport* s)
    {
        AllocSlot((GcHandleSlot*)s);
        return s;
    }

    [SecurityCritical]
    internal static unsafe void FreeGcHandleSlot(LanguageSupport* s)
    {
        FreeSlot((GcHandleSlot*)s);
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void InitializeNativeModule(LanguageSupport* s)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetSlotMessage((GcHandleSlot*)s, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref DomainCount);
                flag = true;
            }
            InitializeDomain(s);
        }
        catch (Exception innerException)
        {
            if (flag)
            {
                CleanUpAfterLoadFailure(s, innerException);
            }
            ThrowModuleLoadException(GetSlotMessage((GcHandleSlot*)s), innerException);
        }
        catch
        {
            if (flag)
            {
                CleanUpAfterLoadFailure(s, null);
            }
            ThrowModuleLoadException(GetSlotMessage((GcHandleSlot*)s), null);
        }
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe GcHandleSlot* AllocSlot(GcHandleSlot* s)
    {
        *(long*)s = (long)GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return s;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeSlot(GcHandleSlot* s)
    {
        GCHandle.FromIntPtr(new IntPtr(*(long*)s)).Free();
        *(long*)s = 0L;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe GcHandleSlot* SetSlotMessage(GcHandleSlot* s, string t)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)s));
        gCHandle.Target = t;
        return s;
    }

    [SecuritySafeCritical]
    internal static unsafe string GetSlotMessage(GcHandleSlot* s)
    {
        return (string)GCHandle.FromIntPtr(new IntPtr(*(long*)s)).Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ValueType GetLockHandle()
    {
        if (LockHandle != null)
        {
            return GCHandle.FromIntPtr(new IntPtr(LockHandle));
        }
        return null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void SetLockObject(object value)
    {
        LockHandle = null;
        AllocLockHandle(value);
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasLockObject()
    {
        return GetLockObject() != null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void IncrementRefCount()
    {
        if (!HasLockObject())
        {
            SetLockObject(new object());
            ReferenceCount = 0;
        }
        ReferenceCount++;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void DecrementRefCount()
    {
        ReferenceCount--;
        if (ReferenceCount == 0)
        {
            ReleaseLockObject();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        Monitor.Enter(GetLockObject());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock()
    {
        Monitor.Exit(GetLockObject());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool result = false;
        if (HasLockObject())
        {
            EnterLock();
            result = true;
        }
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool result = false;
        if (HasLockObject())
        {
            ExitLock();
            result = true;
        }
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IncrementAndCheck()
    {
        IncrementRefCount();
        return HasLockObject();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void DecrementRef()
    {
        DecrementRefCount();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        int num = 0;
        if (IncrementAndCheck())
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            OnExitBegin = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            OnExitEnd = OnExitBegin;
            ExitListSize = 32uL;
            num = 1;
        }
        return num;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        if (IncrementAndCheck())
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        RuntimeMethodHandle methodHandle = GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken);
        IntPtr functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
