namespace _ixlato.Core.Models
{
    /// <summary>
    /// 密码强度
    /// </summary>
    public enum PasswordStrength
    {
        /// <summary>
        /// 非常弱
        /// </summary>
        VeryWeak,

        /// <summary>
        /// 弱
        /// </summary>
        Weak,

        /// <summary>
        /// 中等
        /// </summary>
        Medium,

        /// <summary>
        /// 强
        /// </summary>
        Strong,

        /// <summary>
        /// 非常强
        /// </summary>
        VeryStrong
    }
}
