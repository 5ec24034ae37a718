using System.Windows.Forms;
using _ixlato.Core.Models;
using _ixlato.UI.Forms;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 快捷键冲突类型
    /// </summary>
    public enum HotkeyConflictType
    {
        /// <summary>
        /// 系统保留快捷键
        /// </summary>
        System,
        
        /// <summary>
        /// 应用程序菜单快捷键
        /// </summary>
        ApplicationMenu,
        
        /// <summary>
        /// 现有绑定冲突
        /// </summary>
        ExistingBinding
    }
    
}
