// Replacement for the Windows PowerShell 1.0 hosting type RunspaceConfiguration, which PowerShell 7 dropped.
// It hands on to PowerShell 7: a configuration becomes an InitialSessionState, so
// RunspaceFactory.CreateRunspace(config) and CreateRunspace(host, config) bind to PowerShell 7's real factory.
// PowerShell 7 has no snap-ins: a snap-in name is imported as the PowerShell module of that name
// (looked for first under Modules beside the application), and Get-PSSnapin lists none.
using System.Collections.Generic;
using System.IO;

namespace System.Management.Automation.Runspaces
{
    public class RunspaceConfiguration
    {
        private readonly List<string> m_snapIns = new List<string>();

        public static RunspaceConfiguration Create()
        {
            return new RunspaceConfiguration();
        }

        public void AddPSSnapIn(string name, out PSSnapInException warning)
        {
            warning = null;
            m_snapIns.Add(name);
        }

        public void RemovePSSnapIn(string name, out PSSnapInException warning)
        {
            warning = null;
            m_snapIns.Remove(name);
        }

        public static implicit operator InitialSessionState(RunspaceConfiguration config)
        {
            InitialSessionState iss = InitialSessionState.CreateDefault2();
            iss.Commands.Add(new SessionStateFunctionEntry("Get-PSSnapin", "param([switch]$Registered)"));
            foreach (string name in config.m_snapIns)
            {
                string local = Path.Combine(AppContext.BaseDirectory, "Modules", name);
                iss.ImportPSModule(new string[] { Directory.Exists(local) ? local : name });
            }
            return iss;
        }
    }
}
