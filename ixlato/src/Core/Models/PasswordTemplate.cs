namespace _ixlato.Core.Models
{
    /// <summary>
    /// 密码模板
    /// </summary>
    public enum PasswordTemplate
    {
        /// <summary>
        /// 自定义
        /// </summary>
        Custom,

        /// <summary>
        /// 强密码
        /// </summary>
        Strong,

        /// <summary>
        /// 纯数字
        /// </summary>
        Numeric,

        /// <summary>
        /// 纯字母
        /// </summary>
        Alphabetic,

        /// <summary>
        /// 字母和数字
        /// </summary>
        Alphanumeric,

        /// <summary>
        /// PIN码
        /// </summary>
        Pin,

        /// <summary>
        /// 口令短语
        /// </summary>
        Passphrase
    }
}
