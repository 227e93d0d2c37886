// Replacement for the Windows PowerShell 1.0 hosting type RunspaceInvoke, which PowerShell 7 dropped.
// Each Invoke runs the script as a pipeline of PowerShell 7 on the runspace given: the output comes back,
// non-terminating errors come back as PSObjects wrapping their ErrorRecords, terminating errors throw.
// Stop ends the pipeline running now from another thread (PipelineStoppedException in its Invoke);
// it stands where Windows PowerShell hosts aborted the invoking thread, which this runtime cannot do.
using System.Collections;
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public class RunspaceInvoke : IDisposable
    {
        private readonly Runspace m_runspace;
        private volatile Pipeline m_pipeline;

        public RunspaceInvoke(Runspace runspace)
        {
            m_runspace = runspace;
        }

        public Collection<PSObject> Invoke(string script)
        {
            IList errors;
            return Invoke(script, null, out errors);
        }

        public Collection<PSObject> Invoke(string script, IEnumerable input, out IList errors)
        {
            Pipeline pipeline = m_runspace.CreatePipeline(script);
            m_pipeline = pipeline;
            try
            {
                Collection<PSObject> results = (input == null) ? pipeline.Invoke() : pipeline.Invoke(input);
                if (pipeline.PipelineStateInfo.State == PipelineState.Stopped)
                {
                    throw new PipelineStoppedException();
                }
                errors = new ArrayList(pipeline.Error.NonBlockingRead());
                return results;
            }
            finally
            {
                m_pipeline = null;
                pipeline.Dispose();
            }
        }

        public void Stop()
        {
            Pipeline pipeline = m_pipeline;
            if (pipeline != null)
            {
                pipeline.Stop();
            }
        }

        public void Dispose()
        {
        }
    }
}
