/*
 * Holds the outcome of one reachability check: target, optional port, success flag, latency in
 * milliseconds, error text and check type. Its Timestamp defaults to the local time at
 * construction.
 */
using System;

namespace _ixlato.UI.Forms
{
    // Ping检测结果类
    public class PingResult
    {
        public string Target { get; set; }          // 目标主机
        public int Port { get; set; }               // 端口（可选）
        public bool Success { get; set; }           // 检测是否成功
        public long Latency { get; set; }           // 延迟（毫秒）
        public string ErrorMessage { get; set; }    // 错误信息
        public DateTime Timestamp { get; set; }     // 检测时间
        public PingType Type { get; set; }          // 检测类型

        public PingResult()
        {
            this.Timestamp = DateTime.Now;
        }
    }
}
