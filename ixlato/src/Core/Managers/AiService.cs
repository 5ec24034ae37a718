using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using _ixlato.Core.Models;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// AI服务：调用OpenAI风格的接口（ApiBaseUrl下的 /chat/completions 和 /images/generations）
    /// </summary>
    public static class AiService
    {
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };

        [DataContract]
        private class ApiMessage
        {
            [DataMember(Name = "role")] public string Role { get; set; }
            [DataMember(Name = "content")] public string Content { get; set; }
        }

        [DataContract]
        private class ChatRequest
        {
            [DataMember(Name = "model")] public string Model { get; set; }
            [DataMember(Name = "messages")] public List<ApiMessage> Messages { get; set; }
            [DataMember(Name = "max_tokens")] public int MaxTokens { get; set; }
            [DataMember(Name = "temperature")] public double Temperature { get; set; }
        }

        [DataContract]
        private class ChatChoice
        {
            [DataMember(Name = "message")] public ApiMessage Message { get; set; }
        }

        [DataContract]
        private class ChatResponse
        {
            [DataMember(Name = "choices")] public List<ChatChoice> Choices { get; set; }
        }

        [DataContract]
        private class ImageRequest
        {
            [DataMember(Name = "model")] public string Model { get; set; }
            [DataMember(Name = "prompt")] public string Prompt { get; set; }
            [DataMember(Name = "n")] public int Number { get; set; }
            [DataMember(Name = "size")] public string Size { get; set; }
        }

        [DataContract]
        private class ImageData
        {
            [DataMember(Name = "url")] public string Url { get; set; }
        }

        [DataContract]
        private class ImageResponse
        {
            [DataMember(Name = "data")] public List<ImageData> Data { get; set; }
        }

        /// <summary>
        /// 发送整段对话，返回模型的回复
        /// </summary>
        public static async Task<string> ChatAsync(AiModelConfig model, IEnumerable<ChatMessage> history)
        {
            var response = await PostAsync<ChatResponse>(model, "chat/completions", new ChatRequest
            {
                Model = model.ModelName,
                Messages = history.Select(m => new ApiMessage { Role = m.Role, Content = m.Content }).ToList(),
                MaxTokens = model.MaxTokens,
                Temperature = model.Temperature
            }).ConfigureAwait(false);

            string content = response?.Choices?.FirstOrDefault()?.Message?.Content;
            if (content == null)
                throw new InvalidDataException("接口没有返回回复内容");
            return content;
        }

        /// <summary>
        /// 生成图片，返回图片地址
        /// </summary>
        public static async Task<List<string>> GenerateImageAsync(AiModelConfig model, ImageGenerationRequest request)
        {
            var response = await PostAsync<ImageResponse>(model, "images/generations", new ImageRequest
            {
                Model = model.ModelName,
                Prompt = request.Prompt,
                Number = request.Number,
                Size = request.Size
            }).ConfigureAwait(false);

            if (response?.Data == null)
                throw new InvalidDataException("接口没有返回图片");
            return response.Data.Select(d => d.Url).Where(u => !string.IsNullOrEmpty(u)).ToList();
        }

        private static async Task<TResponse> PostAsync<TResponse>(AiModelConfig model, string path, object body) where TResponse : class
        {
            string json = RemoteConfigLoader.Serialize(body);

            using (var message = new HttpRequestMessage(HttpMethod.Post, model.ApiBaseUrl.TrimEnd('/') + "/" + path))
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", model.ApiKey);
                message.Content = new StringContent(json, Encoding.UTF8, "application/json");
                using (var response = await _httpClient.SendAsync(message).ConfigureAwait(false))
                {
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException($"接口返回错误 {(int)response.StatusCode}：{text}");
                    return RemoteConfigLoader.Deserialize<TResponse>(text);
                }
            }
        }
    }
}
