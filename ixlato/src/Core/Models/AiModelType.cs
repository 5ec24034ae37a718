namespace _ixlato.Core.Models
{
    /// <summary>
    /// AI模型类型
    /// </summary>
    public enum AiModelType
    {
        /// <summary>
        /// 对话模型
        /// </summary>
        Chat,

        /// <summary>
        /// 图像模型
        /// </summary>
        Image
    }
}
