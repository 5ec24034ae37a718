using System;
using System.Collections.Generic;
using _ixlato.Utils;

namespace _ixlato.Core.Models
{
    /// <summary>
    /// 热键绑定配置
    /// </summary>
    [Serializable]
    public class HotkeyBinding
    {
        /// <summary>
        /// 绑定ID（唯一标识）
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 绑定名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 触发热键的键码
        /// </summary>
        public int TriggerKeyCode { get; set; }

        /// <summary>
        /// 触发热键的修饰键
        /// </summary>
        public int Modifiers { get; set; }

        /// <summary>
        /// 触发后发送的目标热键键码
        /// </summary>
        public int TargetKeyCode { get; set; }

        /// <summary>
        /// 目标热键的修饰键
        /// </summary>
        public int TargetModifiers { get; set; }

        /// <summary>
        /// 绑定类型：0=热键绑定，1=文本绑定
        /// </summary>
        public int BindingType { get; set; } = 0;

        /// <summary>
        /// 发送的文本内容（仅当BindingType=1时有效）
        /// </summary>
        public string TextContent { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 是否强制使用（忽略系统占用检测）
        /// </summary>
        public bool ForceUse { get; set; } = false;

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatedTime { get; set; }

        /// <summary>
        /// 最后修改时间
        /// </summary>
        public DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public HotkeyBinding()
        {
            // A new GUID is assigned on construction; XmlSerializer runs this constructor and then
            // overwrites Id from the file if one is present.
            Id = Guid.NewGuid().ToString();
            CreatedTime = DateTime.Now;
            LastModifiedTime = DateTime.Now;
            IsEnabled = true;
        }

        /// <summary>
        /// 获取触发热键的显示文本
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string TriggerKeyDisplayText
        {
            get
            {
                return HotkeyDisplayHelper.GetKeyDisplayText(TriggerKeyCode, Modifiers);
            }
        }

        /// <summary>
        /// 获取目标热键或文本的显示文本
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string TargetKeyDisplayText
        {
            get
            {
                // Any BindingType other than 1 is treated as a hotkey binding.
                if (BindingType == 1) // 文本绑定
                {
                    // TextContent is not checked, so a null shows as "文本: ".
                    return $"文本: {TextContent}";
                }
                else // 热键绑定
                {
                    return HotkeyDisplayHelper.GetKeyDisplayText(TargetKeyCode, TargetModifiers);
                }
            }
        }

        /// <summary>
        /// 是否为文本绑定
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsTextBinding => BindingType == 1;

        /// <summary>
        /// 绑定类型常量
        /// </summary>
        public static class BindingTypes
        {
            public const int KeyMapping = 0;
            public const int TextBinding = 1;
        }
    }

    /// <summary>
    /// 快速复制条目
    /// </summary>
    [Serializable]
    public class QuickCopyItem
    {
        /// <summary>
        /// 条目ID（唯一标识）
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 条目名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 文本内容（文本类型时使用）
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 内容类型
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// 触发复制热键的键码
        /// </summary>
        public int CopyKeyCode { get; set; }

        /// <summary>
        /// 触发复制热键的修饰键
        /// </summary>
        public int CopyModifiers { get; set; }

        /// <summary>
        /// 触发粘贴热键的键码
        /// </summary>
        public int PasteKeyCode { get; set; }

        /// <summary>
        /// 触发粘贴热键的修饰键
        /// </summary>
        public int PasteModifiers { get; set; }

        /// <summary>
        /// 分组ID（同组可批量粘贴）
        /// </summary>
        public string GroupId { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatedTime { get; set; }

        /// <summary>
        /// 最后修改时间
        /// </summary>
        public DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public QuickCopyItem()
        {
            Id = Guid.NewGuid().ToString();
            CreatedTime = DateTime.Now;
            LastModifiedTime = DateTime.Now;
            IsEnabled = true;
            // ContentType defaults to "Text" when the data does not set it.
            ContentType = "Text";
        }

        /// <summary>
        /// 获取复制热键的显示文本
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string CopyKeyDisplayText
        {
            get
            {
                return HotkeyDisplayHelper.GetKeyDisplayText(CopyKeyCode, CopyModifiers);
            }
        }

        /// <summary>
        /// 获取粘贴热键的显示文本
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string PasteKeyDisplayText
        {
            get
            {
                return HotkeyDisplayHelper.GetKeyDisplayText(PasteKeyCode, PasteModifiers);
            }
        }
    }

    /// <summary>
    /// 快速复制分组
    /// </summary>
    [Serializable]
    public class QuickCopyGroup
    {
        /// <summary>
        /// 分组ID（唯一标识）
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 分组名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 分组描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 分组批量粘贴的热键
        /// </summary>
        public int PasteKeyCode { get; set; }

        /// <summary>
        /// 分组批量粘贴热键的修饰键
        /// </summary>
        public int PasteModifiers { get; set; }

        /// <summary>
        /// 包含的条目ID列表
        /// </summary>
        public List<string> ItemIds { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatedTime { get; set; }

        /// <summary>
        /// 最后修改时间
        /// </summary>
        public DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public QuickCopyGroup()
        {
            Id = Guid.NewGuid().ToString();
            // ItemIds starts empty; nothing here removes duplicate IDs or IDs of deleted items.
            ItemIds = new List<string>();
            CreatedTime = DateTime.Now;
            LastModifiedTime = DateTime.Now;
            IsEnabled = true;
        }

        /// <summary>
        /// 获取粘贴热键的显示文本
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string PasteKeyDisplayText
        {
            get
            {
                return HotkeyDisplayHelper.GetKeyDisplayText(PasteKeyCode, PasteModifiers);
            }
        }
    }
}
