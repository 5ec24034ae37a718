using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ixlato.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void DownloadsReplacesAndRestartsTheTarget()
        {
            string dir = Path.Combine(StubEnvironment.StateDirectory, "updater-target");
            Directory.CreateDirectory(dir);
            string target = Path.Combine(dir, "oldapp.exe");
            // The content differs from the served file, so the equality check below proves the
            // file was replaced.
            File.WriteAllText(target, "旧版本");
            string served = Environment.GetEnvironmentVariable("STUB_UPDATE_FILE");

            using (var updater = StubEnvironment.StartMono("Updater.exe",
                $"{StubEnvironment.ServerUrl}/update/{Path.GetFileName(served)} \"{target}\" 测试程序"))
            {
                // This allows 60 seconds for the updater to download, replace and restart, then
                // exit.
                Assert.True(updater.WaitForExit(60000));
            }

            Assert.Equal(File.ReadAllBytes(served), File.ReadAllBytes(target));
            // After a successful update the backup copy must not remain.
            Assert.False(File.Exists(target + ".backup"));
            Assert.True(StubEnvironment.WaitFor(() => StubEnvironment.Commands().Any(c => c.StartsWith("started " + target))));
        }

        [Fact]
        public void FewerThanThreeArgumentsShowsTheUsageBox()
        {
            using (var updater = StubEnvironment.StartMono("Updater.exe", "only-one"))
            {
                try
                {
                    // The usage box keeps the process alive, so it is killed in the finally block.
                    Assert.True(StubEnvironment.WaitFor(() => StubEnvironment.WindowExists("参数错误")));
                }
                finally
                {
                    updater.Kill();
                }
            }
        }
    }
}
