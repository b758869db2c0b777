/*
 * Exchanges JSON with the association-management server. Each call builds a fresh UTF-8 WebClient
 * with a JSON content type, appends the path to the AmsDataServiceURL setting and parses the reply
 * with Json.NET. HTTP failures surface as WebException from the client.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace App.BAL.Providers
{
    /// <summary>JSON calls to the association-management server's data services (AmsDataServiceURL).</summary>
    internal static class AmsService
    {
        private static string BaseUrl
        {
            // Read on every call and concatenated without a separator. Callers pass paths with no
            // leading slash, so the setting must end with one.
            get { return ConfigurationManager.AppSettings["AmsDataServiceURL"]; }
        }

        private static WebClient NewClient()
        {
            var client = new WebClient { Encoding = Encoding.UTF8 };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            return client;
        }

        public static T Get<T>(string path)
        {
            using (var client = NewClient())
            {
                return JsonConvert.DeserializeObject<T>(client.DownloadString(BaseUrl + path));
            }
        }

        public static T Post<T>(string path, object body)
        {
            using (var client = NewClient())
            {
                return JsonConvert.DeserializeObject<T>(client.UploadString(BaseUrl + path, JsonConvert.SerializeObject(body)));
            }
        }

        public static byte[] PostForBytes(string path, object body)
        {
            using (var client = NewClient())
            {
                // Answers the raw response bytes; unlike Get and Post, nothing is parsed as JSON.
                return client.UploadData(BaseUrl + path, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
            }
        }

        public static string Escape(object value)
        {
            // Null yields an empty segment. For example 12/A becomes 12%2FA, so a value cannot add
            // path segments or query parameters.
            return Uri.EscapeDataString(Convert.ToString(value) ?? "");
        }
    }
}
