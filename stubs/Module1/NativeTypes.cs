// Stand-ins for the Windows SDK, MSVC CRT / C++ standard library (Visual C++ 2010, x64), comutil and MAPI
// types that Module1 points at: plain unmanaged declarations with those types' sizes and the fields its code uses.
using System.Runtime.InteropServices;

namespace Native
{
    // std::wstring of Visual C++ 2010: allocator, then the 8-character buffer or the heap pointer, size, capacity
    [StructLayout(LayoutKind.Explicit, Size = 40)]
    internal unsafe struct WideString
    {
        [FieldOffset(8)] public fixed char _Buf[8];
        [FieldOffset(8)] public char* _Ptr;
        [FieldOffset(24)] public ulong _Mysize;
        [FieldOffset(32)] public ulong _Myres;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct WideStringValue { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct WideStringVectorValue { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct IntVectorValue { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct IntVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct WideStringVector { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct PropValueVector { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct WideStringVectorIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct WideStringVectorConstIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IntVectorIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IntVectorConstIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct WideCharAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct WideStringAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct IntAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct PropValueAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct CharTraits { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Scalar_ptr_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Nonscalar_ptr_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Container_base0 { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Iterator_base0 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _Container_base12 { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _Iterator_base12 { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _Exception_ptr { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct exception { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct runtime_error { }
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct system_error { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CodecvtBase { }

    [StructLayout(LayoutKind.Sequential, Size = 72)]
    internal struct ios_base
    {
        [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct failure { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct locale
    {
        [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct facet { }
    }

    // comutil's _bstr_t: a pointer to its shared Data_t (wchar_t* m_wstr, char* m_str, unsigned long m_RefCount)
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct _bstr_t
    {
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal unsafe struct Data_t
        {
            public char* m_wstr;
            public sbyte* m_str;
            public uint m_RefCount;
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct tagVARIANT { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct _variant_t { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct _SPropValue { }

    [StructLayout(LayoutKind.Explicit, Size = 8)]
    internal struct _LARGE_INTEGER
    {
        [FieldOffset(0)] public uint LowPart;
        [FieldOffset(4)] public int HighPart;
        [FieldOffset(0)] public long QuadPart;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _FILETIME { }
    [StructLayout(LayoutKind.Sequential, Size = 36)] internal struct tm { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HKEY__ { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HINSTANCE__ { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct SC_HANDLE__ { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct _SECURITY_ATTRIBUTES { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _GUID { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _ACL { }
    [StructLayout(LayoutKind.Sequential, Size = 6)] internal struct _SID_IDENTIFIER_AUTHORITY { }
    [StructLayout(LayoutKind.Sequential, Size = 48)] internal struct _EXPLICIT_ACCESS_W { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct _SERVICE_STATUS { }
    [StructLayout(LayoutKind.Sequential, Size = 592)] internal struct _WIN32_FIND_DATAW { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _EXCEPTION_POINTERS { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _s__ThrowInfo { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct tagSOLE_AUTHENTICATION_SERVICE { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct hostent { }
    [StructLayout(LayoutKind.Sequential, Size = 408)] internal struct WSAData { }

    internal enum _COMPUTER_NAME_FORMAT
    {
        ComputerNameNetBIOS
    }
}

namespace NativeArrays
{
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct WideCharBuffer8 { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct WideCharBuffer12 { }
    [StructLayout(LayoutKind.Sequential, Size = 4096)] internal struct WideCharBuffer2048 { }
}
