/*
 * Minimal PowerShell host that sends all host output to a TraceLog instead of a console. MyHost
 * hands out a MyUI built over the same log, reports the executing assembly's version and refuses
 * nested prompts. Application and exit notifications are only traced.
 */
using System;
using System.Reflection;
using System.Management.Automation.Host;
using System.Globalization;




namespace MonadTasks
{
    class MyHost : PSHost
    {

        /// <summary>
        /// Read once in the static constructor, so every host instance reports the same assembly
        /// version.
        /// </summary>
        private static readonly Version version;
        private readonly Guid instanceID;



        static MyHost()
        {
            version = Assembly.GetExecutingAssembly().GetName().Version;
        }

        private MyUI myUI = null;

#pragma warning disable 0414
        private TraceLog trc = null;
#pragma warning restore 0414


        public MyHost(ref TraceLog trc)
        {
            myUI = new MyUI(ref trc);
            this.trc = trc;
            // A fresh Guid per host gives each instance its own InstanceId.
            instanceID = Guid.NewGuid();
        }

        #region PSHost members
        public override PSHostUserInterface UI
        {
            get { return myUI; }
        }

        public override void EnterNestedPrompt()
        {
            // Nested prompts are refused because MyUI cannot read input.
            throw new NotSupportedException();
        }

        public override void ExitNestedPrompt()
        {
            throw new NotSupportedException();
        }

        public override void NotifyBeginApplication()
        {
            trc.Trace(4, 2, "MonadHost.NotifyBeginApplication()");
        }
        public override void NotifyEndApplication()
        {
            trc.Trace(4, 2, "MonadHost.NotifyEndApplication()");
        }

        public override void SetShouldExit(int exitCode)
        {
            // exitCode is ignored; only the call is recorded.
            trc.Trace(4, 2, "MonadHost.SetShouldExit()");
        }

        public override CultureInfo CurrentCulture
        {
            get { return System.Globalization.CultureInfo.CurrentCulture; }
        }

        public override CultureInfo CurrentUICulture
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        public override Guid InstanceId
        {
            get { return instanceID; }
        }
        public override string Name
        {
            get { return "Exchange Agent Host"; }
        }
        /// <summary>
        /// Static, so it can be read without a host instance. It joins the fixed host name to the
        /// assembly version.
        /// </summary>
        public static string ServerVersion
        {
            get { return "Exchange Agent Host:" + version; }
        }

        public override Version Version
        {
            get { return version; }
        }
        #endregion PSHost members

    }
}
