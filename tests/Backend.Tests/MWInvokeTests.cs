using MonadTasks;
using Xunit;

namespace Backend.Tests;

public class MWInvokeTests
{
    private const string ArchiveDb = "EX01\\Second Storage Group\\Archive Database";

    [Fact]
    public void InitMountThenStatusShowsTheDatabaseMounted()
    {
        using StandInOrg org = new();
        RecordingTrace trace = new();
        MWInvoke invoke = new();
        invoke.SetTraceObject(trace);

        Assert.Equal(0, invoke.Init());
        Assert.Equal(0, invoke.MountDatabase(ArchiveDb, 0));
        Assert.Equal(0, invoke.GetDatabaseStatus(ArchiveDb, false, out DatabaseStatus status));

        Assert.True(status.Mounted);
        Assert.Contains(trace.Lines, l => l.Contains("mount-database 'EX01\\Second Storage Group\\Archive Database'"));
        Assert.True((bool)org.Read()["Databases"][1]["Mounted"]);
    }
}
