// 替身：代替 Windows 的服务控制管理器（System.ServiceProcess）。只实现程序调用的成员。
// 服务表是一个文本文件（$WINSTUB_SERVICES，每行：名称、显示名称、启动类型、状态、描述，以制表符分隔），
// Start/Stop 改变表中的状态。
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public enum ServiceStartMode
    {
        Boot = 0,
        System = 1,
        Automatic = 2,
        Manual = 3,
        Disabled = 4
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController : IDisposable
    {
        private string[] _fields;

        public ServiceController(string name)
        {
            ServiceName = name;
            Refresh();
        }

        private static string TablePath => Environment.GetEnvironmentVariable("WINSTUB_SERVICES") ?? "services.txt";

        private static string[][] ReadTable() =>
            File.Exists(TablePath) ? File.ReadAllLines(TablePath).Select(l => l.Split('\t')).Where(f => f.Length >= 5).ToArray() : new string[0][];

        public static ServiceController[] GetServices() => ReadTable().Select(f => new ServiceController(f[0])).ToArray();

        public string ServiceName { get; }

        public string DisplayName => Fields[1];

        public ServiceStartMode StartType => (ServiceStartMode)Enum.Parse(typeof(ServiceStartMode), Fields[2]);

        public ServiceControllerStatus Status => (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), Fields[3]);

        public bool CanStop => Status == ServiceControllerStatus.Running;

        private string[] Fields => _fields ?? throw new InvalidOperationException($"计算机上没有服务 {ServiceName}。");

        public void Refresh()
        {
            _fields = ReadTable().FirstOrDefault(f => string.Equals(f[0], ServiceName, StringComparison.OrdinalIgnoreCase));
        }

        public void Start()
        {
            if (StartType == ServiceStartMode.Disabled)
                throw new InvalidOperationException($"无法启动服务 {ServiceName}：服务已被禁用。");
            // Goes straight to Running, with no StartPending step.
            SetStatus(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            if (!CanStop)
                throw new InvalidOperationException($"无法停止服务 {ServiceName}。");
            SetStatus(ServiceControllerStatus.Stopped);
        }

        /// <summary>
        /// Checks once and throws at once, where the real class polls until the timeout.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            Refresh();
            if (Status != desiredStatus)
                throw new TimeoutException("操作超时。");
        }

        private void SetStatus(ServiceControllerStatus status)
        {
            var lines = ReadTable().Select(f =>
            {
                if (string.Equals(f[0], ServiceName, StringComparison.OrdinalIgnoreCase))
                    f[3] = status.ToString();
                return string.Join("\t", f);
            });
            File.WriteAllLines(TablePath, lines.ToArray());
            Refresh();
        }

        public void Dispose()
        {
        }
    }
}
