// 替身：一个很小的托管程序，被启动时把自己的路径和参数追加到 WINSTUB_LOG。
using System;
using System.IO;
using System.Reflection;

static class Program
{
    static void Main(string[] args)
    {
        string log = Environment.GetEnvironmentVariable("WINSTUB_LOG");
        if (!string.IsNullOrEmpty(log))
            File.AppendAllText(log, "started " + Assembly.GetEntryAssembly().Location + " " + string.Join(" ", args) + Environment.NewLine);
    }
}
