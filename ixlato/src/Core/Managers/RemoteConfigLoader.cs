using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using _ixlato.Core.Models;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 远程配置加载器：下载云端的分类列表和软件列表（UTF-8 JSON）
    /// </summary>
    public static class RemoteConfigLoader
    {
        /// <summary>
        /// One shared client serves every download, including the update check. The 30-second
        /// timeout applies to each request.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// 加载分类列表，失败时返回空列表
        /// </summary>
        public static Task<List<ThirdPartyCategory>> LoadCategoriesAsync(string url, bool forceRefresh = false, bool skipCloudCheck = false)
        {
            return LoadListAsync<ThirdPartyCategory>(url, "分类列表");
        }

        /// <summary>
        /// 加载软件列表，失败时返回空列表
        /// </summary>
        public static Task<List<ThirdPartySoftware>> LoadSoftwareListAsync(string url)
        {
            return LoadListAsync<ThirdPartySoftware>(url, "软件列表");
        }

        private static async Task<List<T>> LoadListAsync<T>(string url, string listName)
        {
            try
            {
                string json = await DownloadStringAsync(url).ConfigureAwait(false);
                // A JSON null or a root of the wrong shape gives an empty list, so callers never
                // receive null.
                return Deserialize<List<T>>(json) ?? new List<T>();
            }
            catch (Exception ex)
            {
                LogManager.LogError($"加载{listName}失败: {url}", ex);
                return new List<T>();
            }
        }

        /// <summary>
        /// 下载文本内容（UTF-8，去掉开头的BOM），失败时抛出异常
        /// </summary>
        public static async Task<string> DownloadStringAsync(string url)
        {
            using (var response = await _httpClient.GetAsync(url).ConfigureAwait(false))
            {
                // Non-success status codes throw here. LoadListAsync turns that into an empty
                // list, while CheckForUpdates lets it propagate.
                response.EnsureSuccessStatusCode();
                byte[] data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                // A leading U+FEFF would otherwise stay in the text handed to the JSON parser.
                return Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
            }
        }

        /// <summary>
        /// 按DataContract序列化为JSON
        /// </summary>
        internal static string Serialize(object value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// 按DataContract反序列化JSON
        /// </summary>
        internal static T Deserialize<T>(string json) where T : class
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                // The "as" cast yields null instead of throwing when the result is not a T.
                return serializer.ReadObject(stream) as T;
            }
        }
    }
}
