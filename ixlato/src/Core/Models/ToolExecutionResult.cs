/*
 * Carries the outcome of running a tool: a success flag, a message, an optional exception, the
 * creation time and elapsed milliseconds.
 */
using System;

namespace _ixlato.Core.Models
{
    /// <summary>
    /// 工具执行结果
    /// </summary>
    public class ToolExecutionResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
        public DateTime ExecutionTime { get; set; }
        public long ElapsedMilliseconds { get; set; }

        /// <summary>
        /// ExecutionTime is the moment the result object is built; ElapsedMilliseconds is whatever
        /// the caller passes and defaults to 0.
        /// </summary>
        public static ToolExecutionResult CreateSuccess(string message = "执行成功", long elapsedMs = 0)
        {
            return new ToolExecutionResult
            {
                Success = true,
                Message = message,
                ExecutionTime = DateTime.Now,
                ElapsedMilliseconds = elapsedMs
            };
        }

        /// <summary>
        /// Unlike success, a failure has no default message, and Exception may be left null.
        /// </summary>
        public static ToolExecutionResult CreateFailure(string message, Exception exception = null, long elapsedMs = 0)
        {
            return new ToolExecutionResult
            {
                Success = false,
                Message = message,
                Exception = exception,
                ExecutionTime = DateTime.Now,
                ElapsedMilliseconds = elapsedMs
            };
        }
    }
}
