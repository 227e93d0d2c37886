using System.Text.Json.Nodes;
using EXCHTRACELib;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests;

// The agent's side of ITrace: records every call it receives.
public class RecordingTrace : ITrace
{
    public readonly List<string> Lines = new();
    public readonly List<(string Mailbox, int Progress)> Progress = new();
    public readonly List<(string Message, int Code)> Errors = new();

    public void Trace(int nLevel, int nFlag, string message) { lock (Lines) Lines.Add(message); }
    public void OnProgress(int taskId, string MailboxName, long mailboxSize, string statusMessage, int Progress, int statusCode) { lock (this.Progress) this.Progress.Add((MailboxName, Progress)); }
    public void OnError(int taskId, string MailboxName, string ErrorMessage, int statusCode) { lock (Errors) Errors.Add((ErrorMessage, statusCode)); }
    public void SetCallBackupInfo(ref int pThis, ref int pOnProgressCallBack, ref int pOnErrorCallBack) { }
}

// A fresh copy of the sample organisation for the Exchange stand-in, named by EXCHANGE_STANDIN_ORG.
public sealed class StandInOrg : IDisposable
{
    public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "org-" + Guid.NewGuid().ToString("N") + ".json");

    public StandInOrg(Action<JsonObject> edit = null)
    {
        JsonObject org = JsonNode.Parse(File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "sample-org.json"))).AsObject();
        edit?.Invoke(org);
        File.WriteAllText(Path, org.ToJsonString());
        Environment.SetEnvironmentVariable("EXCHANGE_STANDIN_ORG", Path);
    }

    public JsonObject Read() => JsonNode.Parse(File.ReadAllText(Path)).AsObject();

    public void Dispose() => File.Delete(Path);
}
