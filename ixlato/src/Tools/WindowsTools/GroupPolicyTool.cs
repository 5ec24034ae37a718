/*
 * Groups the main administrative tools, each a BaseSystemTool whose ExecuteInternal starts a
 * Windows console, executable or Control Panel item through ProcessHelper and maps the boolean
 * launch result to a ToolExecutionResult with fixed messages. Some tools chain fallbacks, trying a
 * second launch only when the first reports failure, and the Defender tool picks its launch by the
 * major version from SystemInfoHelper. The group policy tool also overrides PerformSecurityCheck
 * to require administrator rights, and the services tool implements IToolWithExtensions to open a
 * quick-launch dialog. The classes hold no fields, so each call is independent.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 组策略编辑器工具
    /// </summary>
    public class GroupPolicyTool : BaseSystemTool
    {
        public override string Name => "组策略编辑器";
        public override string Description => "编辑本地组策略设置";

        /// <summary>
        /// Declares 5.0 as the lowest supported Windows version, lower than every other minimum set
        /// in this file.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(5, 0);

        /// <summary>
        /// The check passes only when SystemInfoHelper reports the process running as
        /// administrator; any other answer makes it return false.
        /// </summary>
        protected override bool PerformSecurityCheck()
        {
            return SystemInfoHelper.IsRunningAsAdministrator();
        }

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Started with an empty argument string; a false result is reported with a message
            // naming the Windows edition as the likely cause, although the code itself never
            // checks the edition.
            bool success = ProcessHelper.StartWindowsTool("gpedit.msc", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开组策略编辑器")
                : ToolExecutionResult.CreateFailure("无法打开组策略编辑器（需要专业版或企业版）");
        }
    }

    /// <summary>
    /// 用户账户控制设置工具
    /// </summary>
    public class UACSettingsTool : BaseSystemTool
    {
        public override string Name => "用户账户控制设置";
        public override string Description => "配置UAC通知级别";

        /// <summary>
        /// Requires Windows 6.0 or later; the launch is a single attempt with no fallback.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(6, 0);

        protected override ToolExecutionResult ExecuteInternal()
        {
            bool success = ProcessHelper.StartWindowsTool("UserAccountControlSettings.exe", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开用户账户控制设置")
                : ToolExecutionResult.CreateFailure("无法打开用户账户控制设置");
        }
    }
    
    /// <summary>
    /// Windows Defender工具
    /// </summary>
    public class WindowsDefenderTool : BaseSystemTool
    {
        public override string Name => "Windows Defender";
        public override string Description => "Windows内置安全防护";

        public override Version MinimumWindowsVersion => new Version(6, 0);

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Windows 10/11使用新的安全中心
            var windowsVersion = SystemInfoHelper.GetWindowsVersion();

            // Only a major version of 10 or above tries the Settings URI first; for example, a
            // reported version of 6.1 skips straight to the MSASCui.exe launch below.
            if (windowsVersion.Major >= 10)
            {
                bool success = ProcessHelper.SafeStartProcess("ms-settings:windowsdefender");

                // A failed Settings launch is not reported here: control falls through to the
                // older executable, so on major version 10 or above both launches can be attempted
                // in one call.
                if (success)
                {
                    return ToolExecutionResult.CreateSuccess("已成功打开Windows安全中心");
                }
            }

            // Windows 7/8使用旧的Defender界面
            bool oldDefenderSuccess = ProcessHelper.StartWindowsTool("MSASCui.exe", "");

            // This outcome alone decides the result whenever the Settings launch was skipped or
            // failed.
            return oldDefenderSuccess
                ? ToolExecutionResult.CreateSuccess("已成功打开Windows Defender")
                : ToolExecutionResult.CreateFailure("无法打开Windows Defender");
        }
    }

    /// <summary>
    /// 凭据管理器工具
    /// </summary>
    public class CredentialManagerTool : BaseSystemTool
    {
        public override string Name => "凭据管理器";
        public override string Description => "管理存储的用户名和密码";

        /// <summary>
        /// Requires Windows 6.1 or later, the highest minimum among the tools in this file.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(6, 1);

        protected override ToolExecutionResult ExecuteInternal()
        {
            // First opens the Credential Manager page of the Control Panel by its canonical name.
            bool success = ProcessHelper.OpenControlPanelItem("/name Microsoft.CredentialManager");

            // 如果控制面板打开失败，尝试直接打开
            if (!success)
            {
                // Runs only when the Control Panel launch returns false; rundll32 is given the
                // keymgr.dll entry point as its argument string, and this outcome alone decides
                // the result.
                success = ProcessHelper.StartWindowsTool("rundll32.exe", "keymgr.dll,KRShowKeyMgr");
            }

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开凭据管理器")
                : ToolExecutionResult.CreateFailure("无法打开凭据管理器");
        }
    }

    /// <summary>
    /// 计算机管理工具
    /// </summary>
    public class ComputerManagementTool : BaseSystemTool
    {
        public override string Name => "计算机管理";
        public override string Description => "打开计算机管理控制台，管理计算机的各种设置和服务";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Like the device, disk and event viewer tools below, this tool sets no minimum
            // version and makes a single launch with no fallback, so a false result goes straight
            // to the failure message.
            bool success = ProcessHelper.StartWindowsTool("compmgmt.msc", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开计算机管理")
                : ToolExecutionResult.CreateFailure("无法打开计算机管理");
        }
    }

    /// <summary>
    /// 设备管理器工具
    /// </summary>
    public class DeviceManagerTool : BaseSystemTool
    {
        public override string Name => "设备管理器";
        public override string Description => "管理系统硬件设备和驱动程序";

        protected override ToolExecutionResult ExecuteInternal()
        {
            bool success = ProcessHelper.StartWindowsTool("devmgmt.msc", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开设备管理器")
                : ToolExecutionResult.CreateFailure("无法打开设备管理器");
        }
    }

    /// <summary>
    /// 磁盘管理工具
    /// </summary>
    public class DiskManagementTool : BaseSystemTool
    {
        public override string Name => "磁盘管理";
        public override string Description => "管理磁盘分区和存储设备";

        protected override ToolExecutionResult ExecuteInternal()
        {
            bool success = ProcessHelper.StartWindowsTool("diskmgmt.msc", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开磁盘管理")
                : ToolExecutionResult.CreateFailure("无法打开磁盘管理");
        }
    }

    /// <summary>
    /// 事件查看器工具
    /// </summary>
    public class EventViewerTool : BaseSystemTool
    {
        public override string Name => "事件查看器";
        public override string Description => "查看系统事件日志和错误信息";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Opens the console with no arguments, unlike EventTraceTool, which passes a /c:
            // channel argument to the same eventvwr.msc.
            bool success = ProcessHelper.StartWindowsTool("eventvwr.msc", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开事件查看器")
                : ToolExecutionResult.CreateFailure("无法打开事件查看器");
        }
    }

    /// <summary>
    /// 服务管理工具
    /// </summary>
    public class ServicesManagementTool : BaseSystemTool, IToolWithExtensions
    {
        public override string Name => "服务";
        public override string Description => "管理Windows系统服务";

        /// <summary>
        /// Both values are fixed; the extension itself is opened through ShowExtensions below.
        /// </summary>
        public bool HasExtensions => true;
        public string ExtensionButtonText => "快速启动";

        protected override ToolExecutionResult ExecuteInternal()
        {
            bool success = ProcessHelper.StartWindowsTool("services.msc", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开服务管理")
                : ToolExecutionResult.CreateFailure("无法打开服务管理");
        }
        
        /// <summary>
        /// Opens ServiceQuickLaunchForm as a modal dialog owned by parentForm and blocks until it
        /// closes; any exception from creating or showing it is caught and shown in an error box
        /// owned by the same form rather than passed to the caller.
        /// </summary>
        public void ShowExtensions(System.Windows.Forms.Form parentForm)
        {
            try
            {
                var serviceLauncher = new _ixlato.UI.Forms.ServiceQuickLaunchForm();
                serviceLauncher.ShowDialog(parentForm);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(parentForm, 
                    $"打开服务快速启动失败: {ex.Message}", 
                    "错误", 
                    System.Windows.Forms.MessageBoxButtons.OK, 
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// 任务管理器工具
    /// </summary>
    public class TaskManagerTool : BaseSystemTool
    {
        public override string Name => "任务管理器";
        public override string Description => "查看和管理正在运行的进程和系统性能";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Task manager, system information and system configuration below each make one launch
            // with an empty argument string and no minimum version override.
            bool success = ProcessHelper.StartWindowsTool("taskmgr.exe", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开任务管理器")
                : ToolExecutionResult.CreateFailure("无法打开任务管理器");
        }
    }

    /// <summary>
    /// 系统信息工具
    /// </summary>
    public class SystemInformationTool : BaseSystemTool
    {
        public override string Name => "系统信息";
        public override string Description => "查看详细的系统硬件和软件信息";

        protected override ToolExecutionResult ExecuteInternal()
        {
            bool success = ProcessHelper.StartWindowsTool("msinfo32.exe", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开系统信息")
                : ToolExecutionResult.CreateFailure("无法打开系统信息");
        }
    }

    /// <summary>
    /// 系统配置工具
    /// </summary>
    public class SystemConfigurationTool : BaseSystemTool
    {
        public override string Name => "系统配置";
        public override string Description => "配置系统启动选项和服务";

        protected override ToolExecutionResult ExecuteInternal()
        {
            bool success = ProcessHelper.StartWindowsTool("msconfig.exe", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开系统配置")
                : ToolExecutionResult.CreateFailure("无法打开系统配置");
        }
    }

    /// <summary>
    /// 资源监视器工具
    /// </summary>
    public class ResourceMonitorTool : BaseSystemTool
    {
        public override string Name => "资源监视器";
        public override string Description => "监视系统资源使用情况";

        /// <summary>
        /// Requires Windows 6.0 or later; no fallback executable is tried if resmon.exe fails to
        /// start.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(6, 0);

        protected override ToolExecutionResult ExecuteInternal()
        {
            bool success = ProcessHelper.StartWindowsTool("resmon.exe", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开资源监视器")
                : ToolExecutionResult.CreateFailure("无法打开资源监视器");
        }
    }
}
