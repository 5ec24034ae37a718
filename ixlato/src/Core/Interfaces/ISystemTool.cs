using System;
using System.Windows.Forms;
using System.Drawing;
using _ixlato.Core.Models;

namespace _ixlato.Core.Interfaces
{
    /// <summary>
    /// 系统工具接口
    /// 定义所有系统工具的统一接口
    /// </summary>
    public interface ISystemTool
    {
        /// <summary>
        /// 工具名称
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 工具描述
        /// </summary>
        string Description { get; }

        /// <summary>
        /// 工具图标
        /// </summary>
        Image Icon { get; }

        /// <summary>
        /// 工具是否可用
        /// </summary>
        bool IsAvailable { get; }

        /// <summary>
        /// 最小Windows版本要求
        /// </summary>
        Version MinimumWindowsVersion { get; }

        /// <summary>
        /// 执行工具功能
        /// </summary>
        /// <returns>执行结果</returns>
        ToolExecutionResult Execute();

        /// <summary>
        /// 验证系统兼容性
        /// </summary>
        /// <returns>是否兼容</returns>
        bool ValidateSystemCompatibility();
    }
}
