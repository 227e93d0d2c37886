// Stand-ins for the C++/CLI runtime support types (namespace <CrtImplementationDetails> of msvcmrt)
// that Module1's load and unload bookkeeping uses.
using System;
using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
    internal class Progress
    {
        internal enum State
        {
            Invalid,
            Started,
            Completed
        }
    }

    // holds the GC handle of the message describing the current step of the module's start-up
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct LanguageSupport { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GcHandleSlot { }

    internal enum __enative_startup_state
    {
        __uninitialized,
        __initializing,
        __initialized
    }

    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message)
        {
        }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public Exception NestedException;

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }
    }

    // calls the module's unload handlers when the process exits
    internal class ModuleUninitializer
    {
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        internal void AddHandler(EventHandler handler)
        {
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
    }

    internal class ThisModule
    {
    }
}
