using System;
using System.IO;
using _ixlato.Core.Configuration;
using _ixlato.Core.Managers;
using _ixlato.Utils;
using Xunit;

namespace ixlato.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void WindowsVersionComesFromTheRegistryNotTheKernel()
        {
            // Build 19045 is expected to be reported as "Windows 10".
            Assert.Equal(new Version(10, 0, 19045), SystemInfoHelper.GetWindowsVersion());
            Assert.Equal("Windows 10", SystemInfoHelper.GetWindowsVersionName());
        }

        [Fact]
        public void ProcessHelperReportsMissingProgramsAndJoinsSettingsPages()
        {
            Assert.False(ProcessHelper.StartWindowsTool("no-such-tool.exe", ""));
            // A program that cannot be found is reported as false rather than thrown.
            Assert.False(ProcessHelper.SafeStartProcess("no-such-tool.exe", "", "", true));

            // 等本次启动记下的命令（日志中可能已有别的测试留下的同名命令）
            int before = StubEnvironment.Commands().Length;
            // The file name and the argument are joined with no separator.
            Assert.True(ProcessHelper.SafeStartProcess("ms-settings:", "windowsupdate"));
            Assert.True(StubEnvironment.WaitFor(() =>
                Array.IndexOf(StubEnvironment.Commands(), "ms-settings:windowsupdate", before) >= 0));
        }

        [Fact]
        public void LogFileIsWrittenMeasuredDeletedAndCleanedWhenOversized()
        {
            // The first delete only clears any earlier file. The second delete must find nothing
            // and return false.
            LogManager.DeleteLogFile();
            Assert.False(LogManager.DeleteLogFile());
            Assert.Equal("0 B", LogManager.GetLogFileSizeFormatted());

            LogManager.LogError("测试错误", new InvalidOperationException("原因"));
            Assert.Contains("原因", File.ReadAllText(AppPaths.LogFile));
            Assert.NotEqual("0 B", LogManager.GetLogFileSizeFormatted());

            // A small log stays under the limit of 1 and is kept.
            LogManager.CleanupIfOversized(1);
            Assert.True(File.Exists(AppPaths.LogFile));
            // Appending 1024 × 1024 + 1 bytes puts the file over the limit, so the next cleanup
            // deletes it.
            File.AppendAllText(AppPaths.LogFile, new string('x', 1024 * 1024 + 1));
            LogManager.CleanupIfOversized(1);
            Assert.False(File.Exists(AppPaths.LogFile));
        }
    }
}
