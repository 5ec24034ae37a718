/*
 * Holds serializable data for an AI chat feature: a list of model endpoint configs, chat messages
 * grouped into sessions, and an image generation request. Each constructor fills in defaults so a
 * new object has no null collections. New ids come from Guid.NewGuid, timestamps come from local
 * DateTime.Now, and lists start empty. A ChatSession refers to its model only through the ModelId
 * string of an AiModelConfig, so that link holds only while the two ids match.
 */
using System;
using System.Collections.Generic;

namespace _ixlato.Core.Models
{
    /// <summary>
    /// AI助手配置
    /// </summary>
    [Serializable]
    public class AiAssistantConfig
    {
        /// <summary>
        /// Starts empty rather than null, so callers can add model configs to a new instance
        /// without a null check.
        /// </summary>
        public List<AiModelConfig> ModelConfigs { get; set; }

        public AiAssistantConfig()
        {
            ModelConfigs = new List<AiModelConfig>();
        }
    }

    /// <summary>
    /// AI模型配置
    /// </summary>
    [Serializable]
    public class AiModelConfig
    {
        /// <summary>
        /// 模型唯一标识
        /// </summary>
        public string ModelId { get; set; }

        /// <summary>
        /// 模型显示名称
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// 模型类型
        /// </summary>
        public AiModelType ModelType { get; set; }

        /// <summary>
        /// API基础URL
        /// </summary>
        public string ApiBaseUrl { get; set; }

        /// <summary>
        /// API密钥
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// 具体的模型名称
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// 最大Token数
        /// </summary>
        public int MaxTokens { get; set; }

        /// <summary>
        /// 温度参数
        /// </summary>
        public double Temperature { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnabled { get; set; }

        public AiModelConfig()
        {
            // Every constructed config gets its own id string, and this is the value a ChatSession
            // stores in its ModelId.
            ModelId = Guid.NewGuid().ToString();
            // Default endpoint and generation values: 2048 tokens and temperature 0.7 apply until
            // a caller overrides them, and a new model is enabled from the start.
            ApiBaseUrl = "https://geekai.co/api/v1";
            MaxTokens = 2048;
            Temperature = 0.7;
            IsEnabled = true;
        }
    }



    /// <summary>
    /// 聊天消息
    /// </summary>
    [Serializable]
    public class ChatMessage
    {
        public string Role { get; set; }
        public string Content { get; set; }
        public DateTime Timestamp { get; set; }

        public ChatMessage()
        {
            // Timestamps use local time, not UTC, the same as the session's CreatedAt and
            // UpdatedAt.
            Timestamp = DateTime.Now;
        }

        public ChatMessage(string role, string content)
        {
            Role = role;
            Content = content;
            Timestamp = DateTime.Now;
        }
    }

    /// <summary>
    /// 聊天会话
    /// </summary>
    [Serializable]
    public class ChatSession
    {
        public string SessionId { get; set; }
        public string ModelId { get; set; }
        public string Title { get; set; }
        public List<ChatMessage> Messages { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }

        public ChatSession()
        {
            // CreatedAt and UpdatedAt read the clock separately, so on a new session they can
            // differ by a few ticks.
            SessionId = Guid.NewGuid().ToString();
            Messages = new List<ChatMessage>();
            CreatedAt = DateTime.Now;
            UpdatedAt = DateTime.Now;
        }
    }



    /// <summary>
    /// 图像生成请求
    /// </summary>
    public class ImageGenerationRequest
    {
        public string Prompt { get; set; }
        public int Number { get; set; }
        public string Size { get; set; }

        public ImageGenerationRequest()
        {
            // Defaults ask for one image. Size is a width-by-height string, here 1024 by 1024.
            Number = 1;
            Size = "1024x1024";
        }
    }
}
