/*
 * Defines one small launcher class per Windows administrative utility, each derived from
 * BaseSystemTool. Every class fixes a display Name and Description and implements ExecuteInternal
 * by passing a fixed target and argument string to a ProcessHelper method, then turning the
 * returned boolean into a success or failure ToolExecutionResult with a Chinese message. Control
 * panel applets mostly go through OpenControlPanelItem, executables and .msc consoles through
 * StartWindowsTool, and ms-settings pages and the sfc command through SafeStartProcess. A few
 * tools branch on the major number from SystemInfoHelper.GetWindowsVersion to pick a newer or
 * older launcher, some declare a MinimumWindowsVersion, and one adds an administrator check; the
 * classes share no state and can run in any order.
 */
using System;
using System.Windows.Forms;
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 控制面板主界面
    /// </summary>
    public class ControlPanelTool : BaseSystemTool
    {
        /// <summary>
        /// Name and Description are plain strings; changing them does not change what
        /// ExecuteInternal launches.
        /// </summary>
        public override string Name => "控制面板";
        public override string Description => "打开Windows控制面板主界面";

        /// <summary>
        /// No try/catch is used here, so the outcome depends only on the boolean that
        /// OpenControlPanelItem returns.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            // An empty item name is passed so that the control panel opens at its home page rather
            // than at a specific applet.
            return ProcessHelper.OpenControlPanelItem("") ? ToolExecutionResult.CreateSuccess("已成功打开控制面板") : ToolExecutionResult.CreateFailure("无法打开控制面板");
        }
    }

    /// <summary>
    /// 程序和功能
    /// </summary>
    public class ProgramsAndFeaturesTool : BaseSystemTool
    {
        public override string Name => "程序和功能";
        public override string Description => "卸载或更改程序，管理Windows功能";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // appwiz.cpl is passed as a bare file name to OpenControlPanelItem, the helper used
            // for every other .cpl in this file except sysdm.cpl.
            return ProcessHelper.OpenControlPanelItem("appwiz.cpl") ? ToolExecutionResult.CreateSuccess("已成功打开程序和功能") : ToolExecutionResult.CreateFailure("无法打开程序和功能");
        }
    }

    /// <summary>
    /// 网络和共享中心
    /// </summary>
    public class NetworkAndSharingCenterTool : BaseSystemTool
    {
        public override string Name => "网络和共享中心";
        public override string Description => "管理网络连接和共享设置";

        /// <summary>
        /// Example: a version whose Major is 10 tries ms-settings:network first, while 6.3 has
        /// Major 6 and goes straight to ncpa.cpl, because only the major number is compared.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            // 优先使用Windows 10的新设置界面
            var version = SystemInfoHelper.GetWindowsVersion();
            // Settings pages are only tried on major version 10 or higher. If the settings URI
            // fails to start, execution falls through to the control panel applet.
            if (version.Major >= 10)
            {
                // The last argument is false here, while the system file check passes true, so
                // this launch differs in that flag.
                var success = ProcessHelper.SafeStartProcess("ms-settings:network", "", "", false);
                // A false result from the settings launch is not reported; control falls through
                // to ncpa.cpl, so one call can attempt two launches.
                if (success)
                {
                    // This message names network settings, not network connections, so the result
                    // text shows which of the two paths succeeded.
                    return ToolExecutionResult.CreateSuccess("已成功打开网络设置");
                }
            }

            // 使用传统控制面板项
            return ProcessHelper.OpenControlPanelItem("ncpa.cpl") ? ToolExecutionResult.CreateSuccess("已成功打开网络连接") : ToolExecutionResult.CreateFailure("无法打开网络设置");
        }
    }

    /// <summary>
    /// 系统属性
    /// </summary>
    public class SystemPropertiesTool : BaseSystemTool
    {
        public override string Name => "系统属性";
        public override string Description => "查看和修改系统属性设置";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Unlike the other .cpl tools, sysdm.cpl goes through StartWindowsTool with an empty
            // argument string instead of OpenControlPanelItem.
            return ProcessHelper.StartWindowsTool("sysdm.cpl", "") ? ToolExecutionResult.CreateSuccess("已成功打开系统属性") : ToolExecutionResult.CreateFailure("无法打开系统属性");
        }
    }

    /// <summary>
    /// 用户账户
    /// </summary>
    public class UserAccountsTool : BaseSystemTool
    {
        public override string Name => "用户账户";
        public override string Description => "管理用户账户和权限设置";

        /// <summary>
        /// Both paths report the same success text, so the result does not show whether
        /// netplwiz.exe or the userpasswords item opened; failure is returned only when both calls
        /// return false.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            // The || short-circuits, so the control panel item is only tried when netplwiz fails
            // to start.
            return ProcessHelper.StartWindowsTool("netplwiz.exe", "") || ProcessHelper.OpenControlPanelItem("userpasswords") ? ToolExecutionResult.CreateSuccess("已成功打开用户账户") : ToolExecutionResult.CreateFailure("无法打开用户账户");
        }
    }

    /// <summary>
    /// 声音
    /// </summary>
    public class SoundSettingsTool : BaseSystemTool
    {
        public override string Name => "声音";
        public override string Description => "配置音频设备和声音设置";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // mmsys.cpl has no version branch, so every Windows version takes the same applet
            // route.
            return ProcessHelper.OpenControlPanelItem("mmsys.cpl") ? ToolExecutionResult.CreateSuccess("已成功打开声音设置") : ToolExecutionResult.CreateFailure("无法打开声音设置");
        }
    }

    /// <summary>
    /// 显示设置
    /// </summary>
    public class DisplaySettingsTool : BaseSystemTool
    {
        public override string Name => "显示设置";
        public override string Description => "配置显示器和分辨率设置";

        /// <summary>
        /// Example: on a system reporting 10.0 the display settings page is tried; on 6.1 the Major
        /// check fails and desk.cpl opens directly.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            // 优先使用Windows 10的新设置界面
            var version = SystemInfoHelper.GetWindowsVersion();
            // The same fallback rule applies as for network settings: try the settings page on
            // version 10+, otherwise use desk.cpl.
            if (version.Major >= 10)
            {
                // This is the same four-argument SafeStartProcess call as the network tool, with
                // empty middle arguments and a false final flag.
                var success = ProcessHelper.SafeStartProcess("ms-settings:display", "", "", false);
                if (success)
                {
                    // The success text differs from the desk.cpl path (display settings versus
                    // display properties), so the two outcomes stay distinguishable.
                    return ToolExecutionResult.CreateSuccess("已成功打开显示设置");
                }
            }

            // 使用传统控制面板项
            return ProcessHelper.OpenControlPanelItem("desk.cpl") ? ToolExecutionResult.CreateSuccess("已成功打开显示属性") : ToolExecutionResult.CreateFailure("无法打开显示设置");
        }
    }

    /// <summary>
    /// 电源选项
    /// </summary>
    public class PowerOptionsTool : BaseSystemTool
    {
        public override string Name => "电源选项";
        public override string Description => "配置电源管理和节能设置";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // powercfg.cpl is opened through the applet helper with no version branch and no
            // fallback.
            return ProcessHelper.OpenControlPanelItem("powercfg.cpl") ? ToolExecutionResult.CreateSuccess("已成功打开电源选项") : ToolExecutionResult.CreateFailure("无法打开电源选项");
        }
    }

    /// <summary>
    /// 日期和时间
    /// </summary>
    public class DateTimeTool : BaseSystemTool
    {
        public override string Name => "日期和时间";
        public override string Description => "设置系统日期、时间和时区";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // timedate.cpl is passed like the other applets; a false return becomes the failure
            // result directly.
            return ProcessHelper.OpenControlPanelItem("timedate.cpl") ? ToolExecutionResult.CreateSuccess("已成功打开日期和时间") : ToolExecutionResult.CreateFailure("无法打开日期和时间");
        }
    }

    /// <summary>
    /// 区域
    /// </summary>
    public class RegionalSettingsTool : BaseSystemTool
    {
        public override string Name => "区域";
        public override string Description => "配置区域、语言和输入法设置";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // intl.cpl has no fallback target, so a single failed launch ends the method with a
            // failure result.
            return ProcessHelper.OpenControlPanelItem("intl.cpl") ? ToolExecutionResult.CreateSuccess("已成功打开区域设置") : ToolExecutionResult.CreateFailure("无法打开区域设置");
        }
    }

    /// <summary>
    /// 命令提示符
    /// </summary>
    public class CommandPromptTool : BaseSystemTool
    {
        public override string Name => "命令提示符";
        public override string Description => "Windows命令行界面";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // An empty argument string starts cmd.exe as a plain console; DiskCheckTool and
            // SystemFileCheckerTool reuse cmd.exe with /k arguments instead.
            return ProcessHelper.StartWindowsTool("cmd.exe", "") ? ToolExecutionResult.CreateSuccess("已成功打开命令提示符") : ToolExecutionResult.CreateFailure("无法打开命令提示符");
        }
    }

    /// <summary>
    /// PowerShell
    /// </summary>
    public class PowerShellTool : BaseSystemTool
    {
        public override string Name => "PowerShell";
        public override string Description => "Windows PowerShell命令行";

        /// <summary>
        /// Tools with a minimum version override are presumably filtered by the base class; the
        /// value is a major.minor Windows version.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(6, 0); // Vista

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Only the bare executable name is passed, so locating powershell.exe is left to
            // StartWindowsTool.
            return ProcessHelper.StartWindowsTool("powershell.exe", "") ? ToolExecutionResult.CreateSuccess("已成功打开PowerShell") : ToolExecutionResult.CreateFailure("无法打开PowerShell");
        }
    }

    /// <summary>
    /// PowerShell ISE
    /// </summary>
    public class PowerShellISETool : BaseSystemTool
    {
        public override string Name => "PowerShell ISE";
        public override string Description => "PowerShell集成脚本环境";

        /// <summary>
        /// The minimum is 6.1, one minor step above the 6.0 declared by PowerShellTool.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(6, 1); //Win7

        protected override ToolExecutionResult ExecuteInternal()
        {
            return ProcessHelper.StartWindowsTool("powershell_ise.exe", "") ? ToolExecutionResult.CreateSuccess("已成功打开PowerShell ISE") : ToolExecutionResult.CreateFailure("无法打开PowerShell ISE");
        }
    }

    /// <summary>
    /// Windows脚本宿主
    /// </summary>
    public class WindowsScriptHostTool : BaseSystemTool
    {
        public override string Name => "Windows脚本宿主";
        public override string Description => "配置Windows脚本宿主设置";

        /// <summary>
        /// Unlike the other tools this one changes a setting instead of opening a window, and its
        /// success result rests only on the boolean from StartWindowsTool.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            // 将CScript设为默认的Windows脚本宿主并保存设置
            return ProcessHelper.StartWindowsTool("wscript.exe", "//H:CScript //S") ? ToolExecutionResult.CreateSuccess("已配置Windows脚本宿主") : ToolExecutionResult.CreateFailure("无法配置Windows脚本宿主");
        }
    }

    /// <summary>
    /// 组件服务
    /// </summary>
    public class ComponentServicesTool : BaseSystemTool
    {
        public override string Name => "组件服务";
        public override string Description => "管理COM+应用程序和组件";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // dcomcnfg.exe is started directly, with no arguments and no version check.
            return ProcessHelper.StartWindowsTool("dcomcnfg.exe", "") ? ToolExecutionResult.CreateSuccess("已成功打开组件服务") : ToolExecutionResult.CreateFailure("无法打开组件服务");
        }
    }

    /// <summary>
    /// ODBC数据源管理器
    /// </summary>
    public class ODBCDataSourceTool : BaseSystemTool
    {
        public override string Name => "ODBC数据源";
        public override string Description => "配置ODBC数据源连接";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // odbccp32.cpl is passed to the applet helper like the other control panel items, with
            // no version branch.
            return ProcessHelper.OpenControlPanelItem("odbccp32.cpl") ? ToolExecutionResult.CreateSuccess("已成功打开ODBC数据源管理器") : ToolExecutionResult.CreateFailure("无法打开ODBC数据源管理器");
        }
    }

    /// <summary>
    /// WMI控制
    /// </summary>
    public class WMIControlTool : BaseSystemTool
    {
        public override string Name => "WMI控制";
        public override string Description => "配置Windows管理规范设置";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // An .msc console such as wmimgmt.msc is passed to StartWindowsTool as the target
            // name, just as executables are.
            return ProcessHelper.StartWindowsTool("wmimgmt.msc", "") ? ToolExecutionResult.CreateSuccess("已成功打开WMI控制") : ToolExecutionResult.CreateFailure("无法打开WMI控制");
        }
    }

    /// <summary>
    /// 性能监视器
    /// </summary>
    public class PerformanceMonitorTool : BaseSystemTool
    {
        public override string Name => "性能监视器";
        public override string Description => "监视系统性能计数器";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // This uses the same perfmon.exe as ReliabilityMonitorTool; only the empty argument
            // string tells the two apart.
            return ProcessHelper.StartWindowsTool("perfmon.exe", "") ? ToolExecutionResult.CreateSuccess("已成功打开性能监视器") : ToolExecutionResult.CreateFailure("无法打开性能监视器");
        }
    }

    /// <summary>
    /// 可靠性监视器
    /// </summary>
    public class ReliabilityMonitorTool : BaseSystemTool
    {
        public override string Name => "可靠性监视器";
        public override string Description => "查看系统稳定性历史记录";

        /// <summary>
        /// This tool requires 6.0, while PerformanceMonitorTool, which starts the same executable,
        /// declares no minimum.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(6, 0); // Vista

        protected override ToolExecutionResult ExecuteInternal()
        {
            // The /rel switch makes perfmon open its reliability view instead of the performance
            // monitor.
            return ProcessHelper.StartWindowsTool("perfmon.exe", "/rel") ? ToolExecutionResult.CreateSuccess("已成功打开可靠性监视器") : ToolExecutionResult.CreateFailure("无法打开可靠性监视器");
        }
    }

    /// <summary>
    /// 注册表编辑器
    /// </summary>
    public class RegistryEditorTool : BaseSystemTool
    {
        public override string Name => "注册表编辑器";
        public override string Description => "编辑Windows注册表";

        /// <summary>
        /// This minimum of 5.0 is lower than the 5.1 used by the quick copy tool.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(5, 0); // Windows 2000

        protected override ToolExecutionResult ExecuteInternal()
        {
            // regedit.exe is started with an empty argument string, so no key path or file is
            // passed.
            return ProcessHelper.StartWindowsTool("regedit.exe", "") ? ToolExecutionResult.CreateSuccess("已成功打开注册表编辑器") : ToolExecutionResult.CreateFailure("无法打开注册表编辑器");
        }
    }

    /// <summary>
    /// 本地组策略编辑器
    /// </summary>
    public class GroupPolicyEditorTool : BaseSystemTool
    {
        public override string Name => "本地组策略编辑器";
        public override string Description => "编辑本地组策略设置";

        /// <summary>
        /// The edition is not checked in code; it is only hinted at in the failure text.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(6, 0);

        protected override ToolExecutionResult ExecuteInternal()
        {
            // gpedit.msc may be absent, so a failure message hints at the edition rather than
            // assuming an error.
            return ProcessHelper.StartWindowsTool("gpedit.msc", "") ? ToolExecutionResult.CreateSuccess("已成功打开本地组策略编辑器") : ToolExecutionResult.CreateFailure("无法打开本地组策略编辑器（可能是家庭版系统）");
        }
    }

    /// <summary>
    /// 本地安全策略
    /// </summary>
    public class LocalSecurityPolicyTool : BaseSystemTool
    {
        public override string Name => "本地安全策略";
        public override string Description => "配置本地安全策略";

        /// <summary>
        /// The 5.0 minimum is shared by the registry editor, local users and groups, certificate
        /// manager and shared folders tools.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(5, 0); // Windows 2000

        protected override ToolExecutionResult ExecuteInternal()
        {
            // This failure text does not mention the edition, unlike the gpedit.msc and
            // lusrmgr.msc tools.
            return ProcessHelper.StartWindowsTool("secpol.msc", "") ? ToolExecutionResult.CreateSuccess("已成功打开本地安全策略") : ToolExecutionResult.CreateFailure("无法打开本地安全策略");
        }
    }

    /// <summary>
    /// 本地用户和组
    /// </summary>
    public class LocalUsersAndGroupsTool : BaseSystemTool
    {
        public override string Name => "本地用户和组";
        public override string Description => "管理本地用户账户和组";

        public override Version MinimumWindowsVersion => new Version(5, 0); // Windows 2000

        protected override ToolExecutionResult ExecuteInternal()
        {
            // As with the group policy tool, the failure text names the Home edition as a likely
            // cause, but the code does not check the edition itself.
            return ProcessHelper.StartWindowsTool("lusrmgr.msc", "") ? ToolExecutionResult.CreateSuccess("已成功打开本地用户和组") : ToolExecutionResult.CreateFailure("无法打开本地用户和组（可能是家庭版系统）");
        }
    }

    /// <summary>
    /// 证书管理器
    /// </summary>
    public class CertificateManagerTool : BaseSystemTool
    {
        public override string Name => "证书管理器";
        public override string Description => "管理用户和计算机证书";

        public override Version MinimumWindowsVersion => new Version(5, 0); // Windows 2000

        protected override ToolExecutionResult ExecuteInternal()
        {
            // certmgr.msc is started with no arguments and no fallback target.
            return ProcessHelper.StartWindowsTool("certmgr.msc", "") ? ToolExecutionResult.CreateSuccess("已成功打开证书管理器") : ToolExecutionResult.CreateFailure("无法打开证书管理器");
        }
    }

    /// <summary>
    /// 共享文件夹
    /// </summary>
    public class SharedFoldersTool : BaseSystemTool
    {
        public override string Name => "共享文件夹";
        public override string Description => "管理共享文件夹和连接";

        public override Version MinimumWindowsVersion => new Version(5, 0); // Windows 2000

        protected override ToolExecutionResult ExecuteInternal()
        {
            // fsmgmt.msc is started with an empty argument string, so no computer name is passed.
            return ProcessHelper.StartWindowsTool("fsmgmt.msc", "") ? ToolExecutionResult.CreateSuccess("已成功打开共享文件夹管理") : ToolExecutionResult.CreateFailure("无法打开共享文件夹管理");
        }
    }

    /// <summary>
    /// 打印管理
    /// </summary>
    public class PrintManagementTool : BaseSystemTool
    {
        public override string Name => "打印管理";
        public override string Description => "管理打印机和打印服务";

        public override Version MinimumWindowsVersion => new Version(6, 0); // Vista

        protected override ToolExecutionResult ExecuteInternal()
        {
            // printmanagement.msc is started like the other consoles; the failure text gives no
            // cause.
            return ProcessHelper.StartWindowsTool("printmanagement.msc", "") ? ToolExecutionResult.CreateSuccess("已成功打开打印管理") : ToolExecutionResult.CreateFailure("无法打开打印管理");
        }
    }

    /// <summary>
    /// 磁盘优化
    /// </summary>
    public class DiskDefragmenterTool : BaseSystemTool
    {
        public override string Name => "磁盘优化";
        public override string Description => "优化磁盘性能";

        /// <summary>
        /// The minimum of 6.0 matches dfrgui.exe. DefragmentTool below has no minimum and handles
        /// older versions itself.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(6, 0); // Vista and newer

        /// <summary>
        /// On systems with Major 6 or above, this tool and DefragmentTool launch the same
        /// dfrgui.exe.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            // The target and both messages are identical to the major-6 branch of DefragmentTool.
            return ProcessHelper.StartWindowsTool("dfrgui.exe", "") ? ToolExecutionResult.CreateSuccess("已成功打开磁盘碎片整理") : ToolExecutionResult.CreateFailure("无法打开磁盘碎片整理");
        }
    }

    /// <summary>
    /// 磁盘清理
    /// </summary>
    public class DiskCleanupTool : BaseSystemTool
    {
        public override string Name => "磁盘清理";
        public override string Description => "清理磁盘上的临时文件和垃圾文件";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // cleanmgr.exe gets an empty argument string, so no drive letter is passed.
            return ProcessHelper.StartWindowsTool("cleanmgr.exe", "") ? ToolExecutionResult.CreateSuccess("已成功打开磁盘清理") : ToolExecutionResult.CreateFailure("无法打开磁盘清理");
        }
    }

    /// <summary>
    /// 磁盘碎片整理
    /// </summary>
    public class DefragmentTool : BaseSystemTool
    {
        public override string Name => "磁盘碎片整理";
        public override string Description => "整理磁盘碎片以提高性能";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Example: version 5.1 has Major 5 and takes the dfrg.msc branch, while 6.0 and 10.0
            // take the dfrgui.exe branch.
            var version = SystemInfoHelper.GetWindowsVersion();
            
            // Major 6 and above use the dfrgui executable, while older versions use the dfrg.msc
            // snap-in.
            if (version.Major >= 6) // Vista及更新版本
            {
                return ProcessHelper.StartWindowsTool("dfrgui.exe", "") ? ToolExecutionResult.CreateSuccess("已成功打开磁盘碎片整理") : ToolExecutionResult.CreateFailure("无法打开磁盘碎片整理");
            }
            else // XP及更早版本
            {
                // The messages match the other branch, so the result does not show which launcher
                // was used.
                return ProcessHelper.StartWindowsTool("dfrg.msc", "") ? ToolExecutionResult.CreateSuccess("已成功打开磁盘碎片整理") : ToolExecutionResult.CreateFailure("无法打开磁盘碎片整理");
            }
        }
    }

    /// <summary>
    /// 磁盘检查
    /// </summary>
    public class DiskCheckTool : BaseSystemTool
    {
        public override string Name => "磁盘检查";
        public override string Description => "检查磁盘错误并修复";

        /// <summary>
        /// The command only echoes a chkdsk example and /k leaves the console open; chkdsk itself
        /// is never run, so the user must type it.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            // 打开命令提示符，提示用户使用命令进行磁盘检查
            return ProcessHelper.StartWindowsTool("cmd.exe", "/k echo 使用 chkdsk 命令检查磁盘，例如: chkdsk C: /f") ? ToolExecutionResult.CreateSuccess("已成功打开磁盘检查工具") : ToolExecutionResult.CreateFailure("无法打开磁盘检查工具");
        }
    }

    /// <summary>
    /// 系统文件检查
    /// </summary>
    public class SystemFileCheckerTool : BaseSystemTool
    {
        public override string Name => "系统文件检查";
        public override string Description => "扫描并修复损坏的系统文件";

        /// <summary>
        /// Execution is refused unless the process is already elevated, because sfc /scannow needs
        /// administrator rights.
        /// </summary>
        protected override bool PerformSecurityCheck()
        {
            // This method only queries IsRunningAsAdministrator and does not request elevation
            // itself; a false return is how the tool signals that it must not run.
            return SystemInfoHelper.IsRunningAsAdministrator();
        }

        /// <summary>
        /// This uses the two-argument form of SafeStartProcess, unlike the four-argument calls used
        /// for ms-settings pages.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            // /k keeps the console open after sfc finishes so the result stays visible.
            return ProcessHelper.SafeStartProcess("cmd.exe", "/k sfc /scannow") ? ToolExecutionResult.CreateSuccess("已成功启动系统文件检查") : ToolExecutionResult.CreateFailure("无法启动系统文件检查（需要管理员权限）");
        }
    }

    /// <summary>
    /// 内存诊断
    /// </summary>
    public class MemoryDiagnosticTool : BaseSystemTool
    {
        public override string Name => "内存诊断";
        public override string Description => "检测内存问题";

        public override Version MinimumWindowsVersion => new Version(6, 0); // Vista+

        protected override ToolExecutionResult ExecuteInternal()
        {
            // MdSched.exe is written in mixed case; Windows file name lookup is not
            // case-sensitive, so the casing has no effect.
            return ProcessHelper.StartWindowsTool("MdSched.exe", "") ? ToolExecutionResult.CreateSuccess("已成功打开内存诊断工具") : ToolExecutionResult.CreateFailure("无法打开内存诊断工具");
        }
    }

    /// <summary>
    /// 系统还原
    /// </summary>
    public class SystemRestoreTool : BaseSystemTool
    {
        public override string Name => "系统还原";
        public override string Description => "将系统还原到之前的状态";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // rstrui.exe has no MinimumWindowsVersion override, so this tool inherits whatever
            // minimum BaseSystemTool defines.
            return ProcessHelper.StartWindowsTool("rstrui.exe", "") ? ToolExecutionResult.CreateSuccess("已成功打开系统还原") : ToolExecutionResult.CreateFailure("无法打开系统还原");
        }
    }

    /// <summary>
    /// 备份和还原
    /// </summary>
    public class BackupAndRestoreTool : BaseSystemTool
    {
        public override string Name => "备份和还原";
        public override string Description => "备份重要文件和系统设置";

        /// <summary>
        /// With a 6.0 minimum, systems from 6.0 up to Major 9 always use sdclt.exe, and 10 or above
        /// try the settings page first.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(6, 0); // Vista, for backup setting

        protected override ToolExecutionResult ExecuteInternal()
        {
            // 优先使用Windows 10+的新备份设置
            var version = SystemInfoHelper.GetWindowsVersion();
            // On version 10+ the settings backup page is tried first; on failure, sdclt.exe is
            // used.
            if (version.Major >= 10)
            {
                var success = ProcessHelper.SafeStartProcess("ms-settings:backup", "", "", false);
                // On success the method returns before sdclt.exe is tried; on failure the false
                // result is dropped and the fallback runs.
                if (success) return ToolExecutionResult.CreateSuccess("已成功打开备份设置");
            }

            // 使用传统备份工具
            return ProcessHelper.StartWindowsTool("sdclt.exe", "") ? ToolExecutionResult.CreateSuccess("已成功打开备份和还原") : ToolExecutionResult.CreateFailure("无法打开备份和还原");
        }
    }

    /// <summary>
    /// 任务计划程序
    /// </summary>
    public class TaskSchedulerTool : BaseSystemTool
    {
        public override string Name => "任务计划程序";
        public override string Description => "创建和管理计划任务";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // As with most tools here, the launch target and both messages are fixed, and no
            // version or permission check applies.
            return ProcessHelper.StartWindowsTool("taskschd.msc", "") ? ToolExecutionResult.CreateSuccess("已成功打开任务计划程序") : ToolExecutionResult.CreateFailure("无法打开任务计划程序");
        }
    }
}
