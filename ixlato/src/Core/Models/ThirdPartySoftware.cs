using System;
using System.Runtime.Serialization;

namespace _ixlato.Core.Models
{
    /// <summary>
    /// 第三方软件数据模型
    /// </summary>
    [DataContract]
    public class ThirdPartySoftware
    {
        /// <summary>
        /// 软件唯一标识
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// 软件显示名称
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// 软件描述
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// 下载链接
        /// </summary>
        [DataMember]
        public string DownloadUrl { get; set; }

        /// <summary>
        /// 可执行文件路径
        /// </summary>
        [DataMember]
        public string ExecutablePath { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        [DataMember]
        public string Version { get; set; }

        /// <summary>
        /// 安装路径
        /// </summary>
        [DataMember]
        public string InstallPath { get; set; }

        /// <summary>
        /// 安装状态
        /// </summary>
        [DataMember]
        public bool IsInstalled { get; set; }

        /// <summary>
        /// 安装时间
        /// </summary>
        [DataMember]
        public DateTime? InstallTime { get; set; }

        /// <summary>
        /// 所属分类ID
        /// </summary>
        [DataMember]
        public string CategoryId { get; set; }
    }

    /// <summary>
    /// 软件分类
    /// </summary>
    [DataContract]
    public class ThirdPartyCategory
    {
        /// <summary>
        /// 分类唯一标识
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// 分类显示名称
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// 分类描述
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// 软件列表网络文件URL
        /// </summary>
        [DataMember]
        public string SoftwareListUrl { get; set; }

        /// <summary>
        /// 配置版本
        /// </summary>
        [DataMember]
        public string ConfigVersion { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        [DataMember]
        public DateTime? LastUpdateTime { get; set; }
    }

    /// <summary>
    /// 配置版本管理
    /// </summary>
    [DataContract]
    public class ThirdPartyConfigVersion
    {
        /// <summary>
        /// 分类配置文件版本
        /// </summary>
        [DataMember]
        public string CategoriesVersion { get; set; }

        /// <summary>
        /// 最后同步时间
        /// </summary>
        [DataMember]
        public DateTime LastSyncTime { get; set; }

        /// <summary>
        /// 分类版本映射
        /// </summary>
        [DataMember]
        public System.Collections.Generic.Dictionary<string, string> CategoryVersions { get; set; }

        /// <summary>
        /// 分类更新时间映射
        /// </summary>
        [DataMember]
        public System.Collections.Generic.Dictionary<string, DateTime> CategoryUpdateTimes { get; set; }

        /// <summary>
        /// The dictionaries are created here so a fresh object is never null. A
        /// DataContractSerializer skips constructors, so deserialized instances get whatever the
        /// payload holds.
        /// </summary>
        public ThirdPartyConfigVersion()
        {
            CategoryVersions = new System.Collections.Generic.Dictionary<string, string>();
            CategoryUpdateTimes = new System.Collections.Generic.Dictionary<string, DateTime>();
        }
    }

    /// <summary>
    /// 配置更新信息
    /// </summary>
    public class ConfigUpdateInfo
    {
        /// <summary>
        /// 是否有更新
        /// </summary>
        public bool HasUpdate { get; set; }

        /// <summary>
        /// 更新的分类列表
        /// </summary>
        public System.Collections.Generic.List<string> UpdatedCategories { get; set; }

        /// <summary>
        /// 新增的分类列表
        /// </summary>
        public System.Collections.Generic.List<string> NewCategories { get; set; }

        /// <summary>
        /// 需要删除的分类列表
        /// </summary>
        public System.Collections.Generic.List<string> RemovedCategories { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 详细更新信息
        /// </summary>
        public System.Collections.Generic.List<CategoryUpdateDetail> UpdateDetails { get; set; }

        /// <summary>
        /// All lists start empty so callers can Add without null checks.
        /// </summary>
        public ConfigUpdateInfo()
        {
            UpdatedCategories = new System.Collections.Generic.List<string>();
            NewCategories = new System.Collections.Generic.List<string>();
            RemovedCategories = new System.Collections.Generic.List<string>();
            UpdateDetails = new System.Collections.Generic.List<CategoryUpdateDetail>();
        }
    }

    /// <summary>
    /// 分类更新详情
    /// </summary>
    public class CategoryUpdateDetail
    {
        /// <summary>
        /// 分类ID
        /// </summary>
        public string CategoryId { get; set; }

        /// <summary>
        /// 分类名称
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// 本地版本
        /// </summary>
        public string LocalVersion { get; set; }

        /// <summary>
        /// 云端版本
        /// </summary>
        public string CloudVersion { get; set; }

        /// <summary>
        /// 更新类型
        /// </summary>
        public string UpdateType { get; set; }
    }

    /// <summary>
    /// 下载进度事件参数
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        public long BytesReceived { get; set; }
        public long TotalBytesToReceive { get; set; }
        public int ProgressPercentage { get; set; }

        public DownloadProgressEventArgs(long bytesReceived, long totalBytesToReceive)
        {
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
            // The percentage uses integer math and truncates: 999 of 1000 bytes gives 99. A zero
            // or unknown total (−1) reports 0, and received bytes beyond the total can exceed 100.
            ProgressPercentage = totalBytesToReceive > 0 ? (int)((bytesReceived * 100) / totalBytesToReceive) : 0;
        }
    }
}
