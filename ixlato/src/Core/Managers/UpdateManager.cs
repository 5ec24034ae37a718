using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using _ixlato.Core.Configuration;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 程序更新管理器：从AppSettings/UpdateCheckUrl读取更新信息，并启动Updater.exe
    /// </summary>
    public class UpdateManager
    {
        /// <summary>
        /// Lazy defaults to thread-safe creation, so concurrent first calls share one instance.
        /// </summary>
        private static readonly Lazy<UpdateManager> _instance = new Lazy<UpdateManager>(() => new UpdateManager());
        public static UpdateManager Instance => _instance.Value;

        /// <summary>
        /// 更新信息文档（UTF-8 JSON）
        /// </summary>
        [DataContract]
        private class UpdateDocument
        {
            /// <summary>
            /// Without a Name on DataMember, the JSON keys must match these property names exactly.
            /// </summary>
            [DataMember] public string LatestVersion { get; set; }
            [DataMember] public string DownloadUrl { get; set; }
            [DataMember] public string ReleaseNotes { get; set; }
            [DataMember] public long FileSize { get; set; }
            /// <summary>
            /// A missing date becomes DateTime.MinValue in CheckForUpdates.
            /// </summary>
            [DataMember] public DateTime? ReleaseDate { get; set; }
        }

        private UpdateManager()
        {
        }

        /// <summary>
        /// 当前程序版本
        /// </summary>
        public Version GetCurrentVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// 检查更新（同步，在后台线程调用）；网络或格式错误时抛出异常
        /// </summary>
        public UpdateInfo CheckForUpdates()
        {
            var info = new UpdateInfo { CurrentVersion = GetCurrentVersion() };
            string url = AppConfig.Instance.GetString("AppSettings", "UpdateCheckUrl", "");
            if (string.IsNullOrWhiteSpace(url))
                throw new InvalidOperationException("未配置更新检查地址");

            // Blocks the calling thread. The awaits inside use ConfigureAwait(false), so they do
            // not need the caller's context to resume.
            string json = RemoteConfigLoader.DownloadStringAsync(url).GetAwaiter().GetResult();
            var document = RemoteConfigLoader.Deserialize<UpdateDocument>(json)
                ?? throw new InvalidDataException("更新信息格式错误");

            // Throws when the version is missing or not in "major.minor[.build[.revision]]" form,
            // so bad data surfaces like a network error.
            info.LatestVersion = new Version(document.LatestVersion);
            info.DownloadUrl = document.DownloadUrl ?? string.Empty;
            info.ReleaseNotes = document.ReleaseNotes ?? string.Empty;
            info.FileSize = document.FileSize;
            info.ReleaseDate = document.ReleaseDate ?? DateTime.MinValue;
            return info;
        }

        /// <summary>
        /// 格式化文件大小
        /// </summary>
        public string FormatFileSize(long bytes)
        {
            // Binary units with no GB tier. For example, 1536 gives "1.50 KB", 1048576 gives "1.00
            // MB", and 5 GB gives "5120.00 MB".
            if (bytes < 1024)
                return $"{bytes} B";
            if (bytes < 1024 * 1024)
                return $"{bytes / 1024.0:F2} KB";
            return $"{bytes / (1024.0 * 1024.0):F2} MB";
        }

        /// <summary>
        /// 启动程序目录中的Updater.exe：参数为下载地址、当前程序路径和程序名称
        /// </summary>
        public bool StartUpdater(string downloadUrl)
        {
            string updaterPath = Path.Combine(AppPaths.BaseDirectory, "Updater.exe");
            if (!File.Exists(updaterPath))
            {
                LogManager.LogError($"找不到更新程序: {updaterPath}");
                return false;
            }

            // The entry assembly, so the running executable's path is passed rather than this
            // library's.
            string exePath = Assembly.GetEntryAssembly().Location;
            string programName = VersionHelper.GetAssemblyTitle();
            Process.Start(new ProcessStartInfo
            {
                FileName = updaterPath,
                Arguments = $"\"{downloadUrl}\" \"{exePath}\" \"{programName}\"",
                UseShellExecute = true
            });
            LogManager.LogInfo($"已启动更新程序: {downloadUrl}");
            return true;
        }
    }
}
