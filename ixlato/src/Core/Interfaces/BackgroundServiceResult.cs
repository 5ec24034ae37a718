/*
 * Carries the outcome of a background-service operation as a success flag, a message and an
 * optional exception. The setters are private, so from outside the class the values can only be
 * filled in through the two static factories, which use object initializers.
 */
using System;
using _ixlato.Core.Models;

namespace _ixlato.Core.Interfaces
{
    /// <summary>
    /// 后台服务操作结果
    /// </summary>
    public class BackgroundServiceResult
    {
        /// <summary>
        /// 操作是否成功
        /// </summary>
        public bool IsSuccess { get; private set; }

        /// <summary>
        /// 操作消息
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// 异常信息（如果有的话）
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// 创建成功结果
        /// </summary>
        /// <param name="message">成功消息</param>
        /// <returns>成功结果</returns>
        public static BackgroundServiceResult CreateSuccess(string message = "操作成功")
        {
            // Exception stays null on success, and the default message is used when the caller
            // passes none.
            return new BackgroundServiceResult
            {
                IsSuccess = true,
                Message = message
            };
        }

        /// <summary>
        /// 创建失败结果
        /// </summary>
        /// <param name="message">失败消息</param>
        /// <param name="exception">异常信息</param>
        /// <returns>失败结果</returns>
        public static BackgroundServiceResult CreateFailure(string message, Exception exception = null)
        {
            // The message is stored exactly as given, with no null check. Exception stays null
            // when the failure has no underlying error.
            return new BackgroundServiceResult
            {
                IsSuccess = false,
                Message = message,
                Exception = exception
            };
        }
    }

}
