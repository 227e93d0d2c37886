// Stand-in for the agent's trace interface, the interop of its type library EXCHTRACELib.
// The agent hands an object implementing it to MonadTasks; only the members MonadTasks calls are declared.
using System;
using System.Runtime.InteropServices;

namespace EXCHTRACELib
{
    public interface ITrace
    {
        void Trace(int nLevel, int nFlag, [MarshalAs(UnmanagedType.BStr)] string message);
        void OnProgress(int taskId, [MarshalAs(UnmanagedType.BStr)] string MailboxName, long mailboxSize, [MarshalAs(UnmanagedType.BStr)] string statusMessage, int Progress, int statusCode);
        void OnError(int taskId, [MarshalAs(UnmanagedType.BStr)] string MailboxName, [MarshalAs(UnmanagedType.BStr)] string ErrorMessage, int statusCode);
        void SetCallBackupInfo(ref int pThis, ref int pOnProgressCallBack, ref int pOnErrorCallBack);
    }
}
