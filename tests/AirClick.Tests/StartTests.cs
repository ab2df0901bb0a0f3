using System.Threading;
using Xunit;

namespace AirClick.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsWritesItsSettingsAndOpensTheRemote()
        {
            using (var run = new AirClickRun(remote: true))
            {
                // A run given no settings writes CheckForUpdates as True.
                Assert.Contains("<CheckForUpdates>True</CheckForUpdates>", run.SettingsWith("CheckForUpdates"));
                // The FIFO held open shows that the remote was opened. 20 seconds allows for the
                // start.
                Assert.True(AirClickRun.WaitFor(() => run.HoldsOpen(run.Fifo), 20000), "the remote's FIFO is not open");
                // Still running 2 seconds later, so opening the remote did not end the program.
                Thread.Sleep(2000);
                Assert.False(run.Process.HasExited);
            }
        }

        [Fact]
        public void StartsWithoutTheRemote()
        {
            using (var run = new AirClickRun(remote: false))
            {
                Assert.Contains("CheckForUpdates", run.SettingsWith("CheckForUpdates"));
                Thread.Sleep(2000);
                Assert.False(run.Process.HasExited);
            }
        }
    }
}
