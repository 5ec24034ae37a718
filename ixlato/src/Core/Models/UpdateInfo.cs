using System;

namespace _ixlato.Core.Models
{
    /// <summary>
    /// 更新信息模型
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public UpdateInfo()
        {
            // Both strings start empty rather than null. The versions stay null until set, and
            // HasUpdate is false while they are null.
            ReleaseNotes = string.Empty;
            DownloadUrl = string.Empty;
        }

        /// <summary>
        /// 当前版本
        /// </summary>
        public Version CurrentVersion { get; set; }

        /// <summary>
        /// 最新版本
        /// </summary>
        public Version LatestVersion { get; set; }

        /// <summary>
        /// 是否有更新可用
        /// </summary>
        public bool HasUpdate => LatestVersion != null && CurrentVersion != null && LatestVersion > CurrentVersion;

        /// <summary>
        /// 下载链接
        /// </summary>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// 更新说明
        /// </summary>
        public string ReleaseNotes { get; set; }

        /// <summary>
        /// 文件大小（字节）
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// 发布日期
        /// </summary>
        public DateTime ReleaseDate { get; set; }
    }
}
