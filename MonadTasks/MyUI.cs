using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Security;




namespace MonadTasks
{
    /// <summary>
    /// Want to be able to print string to registered buffer
    /// </summary>
    class MyUI : PSHostUserInterface, IDisposable
    {
        #region Fields

#pragma warning disable 0414
        TraceLog trc = null;
#pragma warning restore 0414



        public MyUI(ref TraceLog trc)
        {
            this.trc = trc;
        }

        #endregion Diagnostic Logging Support
        #region PSHostUserInterface members

        public void Dispose()
        {
        }




        public override void WriteProgress(Int64 value, System.Management.Automation.ProgressRecord record)
        {

            /*
      Activity
            Describes the activity for which progress is being reported. For example, "Deleting database tables."

      ActivityId
            Uniquely identifies an activity or a child activity. For example a task can contain two child tasks to log off users and backup database respectively. In this case, you design three ProgressRecord messages. Assume the parent task has ActivityId 0, the logging off process is identified by ActivityId 1, and the backup process has ActivityId 2. In this case, you can then design ProgressRecordMessage that refers to (0, 1), (0, 2) and (0, 3), respectively.

      CurrentOperation
      A text description of the current operation within an Activity.

      ParentActivityId
            Identifies the activity to which the reported progress belongs.

      PercentComplete
            Indicates the percent completion of the activity.

      RecordType
            Categorizes the type of information that is being passed. Specify Completed as its value to indicate that a task is complete or the progress monitor is no longer needed because the task has completed.

      SecondsRemaining
            Holds an estimate of the time until completion of the activity.

      StatusDescription
            Provides a textual description of the action being performed.
       
       */
            trc.Trace(4, 2, "activity:{0},activityId:{1},percent:{2}", record.Activity, record.ActivityId,record.PercentComplete);
            trc.UpDateProgress(record.ActivityId, record.Activity, 0, "", record.PercentComplete, 0);
        }

        public override Dictionary<string, PSObject> Prompt(string caption,
               string message, Collection<FieldDescription> descriptions)
        {
            throw new NotSupportedException();
        }

#if !PocketPC
        public override int PromptForChoice(string caption, string message, Collection<ChoiceDescription> choices, int defaultChoice)
        {
            throw new NotSupportedException();
        }
#endif

        public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName)
        {
            throw new NotSupportedException();
        }

        public override PSCredential PromptForCredential(string caption, string message,
               string userName, string targetName,
               PSCredentialTypes allowedCredentialTypes, PSCredentialUIOptions options)
        {
            throw new NotSupportedException();
        }


        public override string ReadLine()
        {
            throw new NotSupportedException();
        }


#if !PocketPC

        public override SecureString ReadLineAsSecureString()
        {
            throw new NotSupportedException();
        }
#endif


        public override void Write(string value)
        {
            trc.Trace(4,2, value);
        }


#if !PocketPC

        public override void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
            trc.Trace(4, 2, value);

        }

#endif
        public override void WriteDebugLine(string message)
        {
            trc.Trace(4, 2, message);

        }

        public override void WriteErrorLine(string message)
        {
            trc.Trace(1, 2, message);
        }

        public override void WriteLine(string value)
        {
            trc.Trace(4, 2, value);

        }

        public override void WriteVerboseLine(string message)
        {
            trc.Trace(4, 2, message);

        }

        public override void WriteWarningLine(string message)
        {
            trc.Trace(4, 2, message);

        }

        public override PSHostRawUserInterface RawUI
        {
            get { return null; }
        }
        #endregion PSHostUserInterface members
    } // End PSHostUserInterface class


}
