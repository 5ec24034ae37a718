using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ixlato.Tests
{
    /// <summary>
    /// 测试所用的替身环境（由 stubs/env.sh 建立）：命令记录、替身服务器、程序目录。
    /// </summary>
    static class StubEnvironment
    {
        /// <summary>
        /// These are set by stubs/env.sh and are null when the tests run outside it.
        /// </summary>
        public static string CommandLog => Environment.GetEnvironmentVariable("WINSTUB_LOG");

        public static string StateDirectory => Environment.GetEnvironmentVariable("IXLATO_STATE");

        public static string ServerUrl => "http://127.0.0.1:" + Environment.GetEnvironmentVariable("STUB_PORT");

        public static string AppDirectory => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>替身记录的命令行（按顺序）</summary>
        public static string[] Commands() => File.Exists(CommandLog) ? File.ReadAllLines(CommandLog) : new string[0];

        /// <summary>执行操作并返回其间新记录的命令行</summary>
        public static string[] CommandsDuring(Action action)
        {
            // This assumes the log is only ever appended to, so lines past the old count are the
            // new ones.
            int before = Commands().Length;
            action();
            return Commands().Skip(before).ToArray();
        }

        /// <summary>等待条件成立</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 20000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            // One last check after the timeout catches a condition that became true during the
            // final sleep.
            return condition();
        }

        /// <summary>用 mono 启动程序目录中的程序</summary>
        public static Process StartMono(string exeName, string arguments)
        {
            // The program path is quoted so that spaces in the directory survive. The arguments
            // are passed through unchanged.
            return Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDirectory, exeName) + "\" " + arguments)
            {
                UseShellExecute = false
            });
        }

        /// <summary>X 显示上是否有标题为 title 的窗口</summary>
        public static bool WindowExists(string title)
        {
            // xdotool search 不匹配中文标题，所以逐个读取窗口名称
            var p = Process.Start(new ProcessStartInfo("bash", "-c 'for w in $(xdotool search --name .); do xdotool getwindowname $w; done'")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Output is read fully before WaitForExit so a full pipe cannot block the child
            // process.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // Only an exact match with the whole trimmed window name counts.
            return output.Split('\n').Any(line => line.Trim() == title);
        }
    }
}
