// The EDB utility's own members of Module1: building and freeing the CEDBUtility with its PowerShell bridge.
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    // CoInitializeEx found the thread in the other COM mode: it is not ours to uninitialize
    internal static bool ComModeChanged;

    internal static unsafe CEDBUtility* InitializeCEDBUtility(CEDBUtility* s)
    {
        return InitializeCEDBUtility(s, new PowerShellWrapper());
    }

    internal static unsafe CEDBUtility* InitializeCEDBUtility(CEDBUtility* s, char* pwszDomainName, char* pwszUserName, char* pwszPassword)
    {
        return InitializeCEDBUtility(s, new PowerShellWrapper(new string(pwszDomainName), new string(pwszUserName), new string(pwszPassword)));
    }

    private static unsafe CEDBUtility* InitializeCEDBUtility(CEDBUtility* s, PowerShellWrapper wrapper)
    {
        s->baseInterface.vfptr = null;
        PowerShellNativeWrapper* ptr = (PowerShellNativeWrapper*)@new((ulong)sizeof(PowerShellNativeWrapper));
        InitPowerShellSlot((PowerShellHandleSlot*)ptr);
        SetPowerShellWrapper((PowerShellHandleSlot*)ptr, wrapper);
        s->m_pPowerShell = ptr;
        return s;
    }

    internal static unsafe void DestroyCEDBUtility(CEDBUtility* s)
    {
        if (s->m_pPowerShell != null)
        {
            ReleasePowerShellNative(s->m_pPowerShell, 1u);
            s->m_pPowerShell = null;
        }
    }

    internal static unsafe void DestroyPowerShellNative(PowerShellNativeWrapper* s)
    {
        GetPowerShellWrapper((PowerShellHandleSlot*)s).Dispose();
        FreePowerShellSlot((PowerShellHandleSlot*)s);
    }
}
