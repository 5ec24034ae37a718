using System.Windows.Forms;

namespace _ixlato.Core.Interfaces
{
    /// <summary>
    /// 支持扩展功能的工具接口
    /// </summary>
    public interface IToolWithExtensions : ISystemTool
    {
        /// <summary>
        /// 检查工具是否有可用的扩展功能
        /// </summary>
        /// <returns>是否有扩展功能</returns>
        bool HasExtensions { get; }
        
        /// <summary>
        /// 获取扩展按钮文本
        /// </summary>
        /// <returns>按钮文本</returns>
        string ExtensionButtonText { get; }
        
        /// <summary>
        /// 显示扩展窗口
        /// </summary>
        /// <param name="parentForm">父窗体</param>
        void ShowExtensions(Form parentForm);
    }
}
