// Stand-in for the parts of Module1 that the C++/CLI and MSVC runtimes compiled into the module
// (msvcm's module start-up state and exit lists, the at-exit lock object, std::wstring of Visual C++ 2010,
// std::sort for int, comutil's _bstr_t::Data_t): small managed implementations written from their callers.
using CrtImplementationDetails;
using Native;
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    internal static bool AppDomainActive;
    internal static int DomainCount;
    internal static bool VtablesInitialized;
    internal static bool NativeInitialized;
    internal static bool NativeInitializedFromCctor;
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static uint __native_vcclrit_reason = uint.MaxValue;
    internal static __enative_startup_state __native_startup_state;
    internal static unsafe delegate*<void>* OnExitBegin;
    internal static unsafe delegate*<void>* OnExitEnd;
    internal static ulong ExitListSize;

    internal static bool ShouldInitializeVtables()
    {
        return true;
    }

    internal static bool ShouldInitializeNative()
    {
        return true;
    }

    internal static void InitializeDefaultAppDomain()
    {
        AppDomainActive = true;
    }

    // the module's static constructor (LanguageSupport::Initialize): the start-up bookkeeping on the module's first use
    static unsafe Module1()
    {
        LanguageSupport languageSupport;
        CreateGcHandleSlot(&languageSupport);
        try
        {
            InitializeNativeModule(&languageSupport);
        }
        finally
        {
            FreeGcHandleSlot(&languageSupport);
        }
    }

    // LanguageSupport::_Initialize: each step names itself in the slot's message before it runs
    internal static unsafe void InitializeDomain(LanguageSupport* s)
    {
        _initatexit_app_domain();
        if (ShouldRunInitialization())
        {
            VtablesInitialized = true;
            NativeInitialized = true;
            NativeInitializedFromCctor = true;
            __native_startup_state = __enative_startup_state.__initialized;
        }
        InitializeAppDomain(s);
        _initatexit_m();
        RegisterUnloadEvents(s);
        UnloadEnabled = 1;
    }

    internal static unsafe void RunProcessShutdown()
    {
        RunExitCallbacks(null);
    }

    internal static unsafe void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
    }

    internal static unsafe void _exit_callback()
    {
        RunExitList(ref OnExitBegin, ref OnExitEnd, ref ExitListSize);
    }

    // calls the encoded functions of an exit list, last registered first, then frees the list
    private static unsafe void RunExitList(ref delegate*<void>* begin, ref delegate*<void>* end, ref ulong size)
    {
        if (size == 0uL)
        {
            return;
        }
        delegate*<void>* first = (delegate*<void>*)DecodePointer(begin);
        delegate*<void>* last = (delegate*<void>*)DecodePointer(end);
        if (first != null && first != (delegate*<void>*)(-1) && last != null)
        {
            while (--last >= first)
            {
                if (*last != null && (void*)*last != _encoded_null())
                {
                    delegate*<void> function = (delegate*<void>)DecodePointer(*last);
                    *last = (delegate*<void>)_encoded_null();
                    function();
                }
            }
            Marshal.FreeHGlobal((IntPtr)first);
        }
        begin = (delegate*<void>*)_encoded_null();
        end = begin;
        size = 0uL;
    }

    internal static unsafe void AllocLockHandle(object value)
    {
        LockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static unsafe object GetLockObject()
    {
        if (LockHandle == null)
        {
            return null;
        }
        return GCHandle.FromIntPtr(new IntPtr(LockHandle)).Target;
    }

    internal static unsafe void ReleaseLockObject()
    {
        if (LockHandle != null)
        {
            GCHandle.FromIntPtr(new IntPtr(LockHandle)).Free();
            LockHandle = null;
        }
    }

    // _bstr_t::Data_t::_Release
    internal static unsafe void ReleaseBstrData(_bstr_t.Data_t* s)
    {
        if (--s->m_RefCount == 0u)
        {
            if (s->m_wstr != null)
            {
                SysFreeString(s->m_wstr);
            }
            if (s->m_str != null)
            {
                DeleteArray(s->m_str);
            }
            delete(s);
        }
    }

    // _bstr_t::Data_t::Data_t(const _bstr_t& s1, const _bstr_t& s2): the two strings joined
    internal static unsafe _bstr_t.Data_t* ConcatBstrData(_bstr_t.Data_t* s, _bstr_t* s1, _bstr_t* s2)
    {
        _bstr_t.Data_t* d1 = *(_bstr_t.Data_t**)s1;
        _bstr_t.Data_t* d2 = *(_bstr_t.Data_t**)s2;
        uint l1 = (d1 != null) ? BstrLength(d1) : 0u;
        uint l2 = (d2 != null) ? BstrLength(d2) : 0u;
        uint length;
        uint bytes;
        s->m_str = null;
        s->m_RefCount = 1u;
        ThrowIfFailed(AddUInt32Checked(l1, l2, &length));
        ThrowIfFailed(MultiplyUInt32Checked(length, 2u, &bytes));
        s->m_wstr = SysAllocStringByteLen(null, bytes);
        if (s->m_wstr == null)
        {
            if (length != 0u)
            {
                _com_issue_error(-2147024882);
            }
            return s;
        }
        if (l1 != 0u)
        {
            memcpy_s(s->m_wstr, bytes, d1->m_wstr, l1 * 2uL);
        }
        if (l2 != 0u)
        {
            memcpy_s(s->m_wstr + l1, l2 * 2uL, d2->m_wstr, l2 * 2uL);
        }
        return s;
    }

    private static unsafe char* WideStringPtr(WideString* s)
    {
        return (s->_Myres < 8uL) ? s->_Buf : s->_Ptr;
    }

    private static unsafe void SetWideStringEnd(WideString* s, ulong size)
    {
        s->_Mysize = size;
        WideStringPtr(s)[size] = '\0';
    }

    private static unsafe void ThrowWideStringOutOfRange()
    {
        fixed (byte* message = "invalid string position\0"u8)
        {
            ThrowOutOfRange((sbyte*)message);
        }
    }

    // basic_string::_Copy: a new buffer of at least newSize characters keeping the first oldLength
    private static unsafe void ReallocateWideString(WideString* s, ulong newSize, ulong oldLength)
    {
        ulong newRes = newSize | 7uL;
        if (WideStringMaxSize(s) < newRes)
        {
            newRes = newSize;
        }
        else if (s->_Myres / 2uL > newRes / 3uL && s->_Myres <= WideStringMaxSize(s) - s->_Myres / 2uL)
        {
            newRes = s->_Myres + s->_Myres / 2uL;
        }
        char* ptr = (char*)@new((newRes + 1uL) * 2uL);
        if (oldLength != 0uL)
        {
            MoveWideChars(ptr, WideStringPtr(s), oldLength);
        }
        if (s->_Myres >= 8uL)
        {
            delete(s->_Ptr);
        }
        s->_Ptr = ptr;
        s->_Myres = newRes;
        SetWideStringEnd(s, oldLength);
    }

    // basic_string::_Grow
    private static unsafe bool GrowWideString(WideString* s, ulong newSize)
    {
        if (WideStringMaxSize(s) < newSize)
        {
            fixed (byte* message = "string too long\0"u8)
            {
                ThrowLengthError((sbyte*)message);
            }
        }
        if (s->_Myres < newSize)
        {
            ReallocateWideString(s, newSize, s->_Mysize);
        }
        else if (newSize == 0uL)
        {
            SetWideStringEnd(s, 0uL);
        }
        return newSize != 0uL;
    }

    private static unsafe ulong WideStringCount(WideString* right, ulong _Roff, ulong _Count)
    {
        if (right->_Mysize < _Roff)
        {
            ThrowWideStringOutOfRange();
        }
        ulong num = right->_Mysize - _Roff;
        return (_Count < num) ? _Count : num;
    }

    internal static unsafe WideString* AssignWideStringCore(WideString* s, WideString* _Right)
    {
        return (s == _Right) ? s : AssignWideString(s, _Right, 0uL, ulong.MaxValue);
    }

    internal static unsafe WideString* AssignWideString(WideString* s, WideString* _Right, ulong _Roff, ulong _Count)
    {
        ulong num = WideStringCount(_Right, _Roff, _Count);
        if (s == _Right)
        {
            MoveWideChars(WideStringPtr(s), WideStringPtr(s) + _Roff, num);
            SetWideStringEnd(s, num);
        }
        else if (GrowWideString(s, num))
        {
            MoveWideChars(WideStringPtr(s), WideStringPtr(_Right) + _Roff, num);
            SetWideStringEnd(s, num);
        }
        return s;
    }

    internal static unsafe WideString* AppendWideString(WideString* s, WideString* _Right, ulong _Roff, ulong _Count)
    {
        ulong num = WideStringCount(_Right, _Roff, _Count);
        ulong newSize = s->_Mysize + num;
        if (num != 0uL && GrowWideString(s, newSize))
        {
            MoveWideChars(WideStringPtr(s) + s->_Mysize, WideStringPtr(_Right) + _Roff, num);
            SetWideStringEnd(s, newSize);
        }
        return s;
    }

    internal static unsafe WideString* InsertWideString(WideString* s, ulong _Off, WideString* _Right, ulong _Roff, ulong _Count)
    {
        if (s->_Mysize < _Off)
        {
            ThrowWideStringOutOfRange();
        }
        ulong num = WideStringCount(_Right, _Roff, _Count);
        ulong newSize = s->_Mysize + num;
        if (num != 0uL && GrowWideString(s, newSize))
        {
            char* ptr = WideStringPtr(s);
            MoveWideChars(ptr + _Off + num, ptr + _Off, s->_Mysize - _Off);
            if (s == _Right)
            {
                MoveWideChars(ptr + _Off, ptr + ((_Off < _Roff) ? (_Roff + num) : _Roff), num);
            }
            else
            {
                MoveWideChars(ptr + _Off, WideStringPtr(_Right) + _Roff, num);
            }
            SetWideStringEnd(s, newSize);
        }
        return s;
    }

    // _Uninit_copy: each destination string is constructed empty, then assigned its source
    internal static unsafe WideString* UninitializedCopyWideStringsTagged(WideString* _First, WideString* _Last, WideString* _Dest, WideStringAllocator* _Al, WideString* param4, _Nonscalar_ptr_iterator_tag param5)
    {
        for (; _First != _Last; _First++, _Dest++)
        {
            _Dest->_Myres = 7uL;
            SetWideStringEnd(_Dest, 0uL);
            AssignWideString(_Dest, _First, 0uL, ulong.MaxValue);
        }
        return _Dest;
    }

    internal static unsafe void SortIntsCore(int* _First, int* _Last)
    {
        SortIntsUncheckedCore(_First, _Last, IntDifferenceType(_First));
    }

    // std::_Sort: median-of-three partitions while the depth allows, heap sort past it, insertion sort for 32 or fewer
    internal static unsafe void SortIntsUncheckedCore(int* _First, int* _Last, long* param2)
    {
        long ideal = _Last - _First;
        while (_Last - _First > 32 && ideal > 0)
        {
            int* mid = _First + (_Last - _First - 1) / 2;
            MedianOfThree(_First, mid, _Last - 1);
            int pivot = *mid;
            int* lo = _First - 1;
            int* hi = _Last;
            while (true)
            {
                while (*++lo < pivot)
                {
                }
                while (pivot < *--hi)
                {
                }
                if (lo >= hi)
                {
                    break;
                }
                SwapInts(lo, hi);
            }
            ideal /= 2;
            ideal += ideal / 2;
            if (hi + 1 - _First < _Last - (hi + 1))
            {
                SortIntsUncheckedCore(_First, hi + 1, null);
                _First = hi + 1;
            }
            else
            {
                SortIntsUncheckedCore(hi + 1, _Last, null);
                _Last = hi + 1;
            }
        }
        long count = _Last - _First;
        if (count > 32)
        {
            for (long i = count / 2 - 1; i >= 0; i--)
            {
                SiftDownInt(_First, i, count);
            }
            for (long end = count - 1; end > 0; end--)
            {
                SwapInts(_First, _First + end);
                SiftDownInt(_First, 0, end);
            }
        }
        else
        {
            for (int* p = _First + 1; p < _Last; p++)
            {
                for (int* q = p; q > _First && *q < q[-1]; q--)
                {
                    SwapInts(q - 1, q);
                }
            }
        }
    }

    private static unsafe void SiftDownInt(int* heap, long i, long count)
    {
        for (long child = 2 * i + 1; child < count; i = child, child = 2 * i + 1)
        {
            if (child + 1 < count && heap[child] < heap[child + 1])
            {
                child++;
            }
            if (!(heap[i] < heap[child]))
            {
                break;
            }
            SwapInts(heap + i, heap + child);
        }
    }
}
