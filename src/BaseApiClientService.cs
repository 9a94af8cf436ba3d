/*
 * Provides the HTTP plumbing the commands share: building URLs under ApiUrl's /api/ path,
 * attaching a Bearer token, and deserialising replies with settings chosen from ServerLanguage.
 * Most requests block on .Result. Each call creates its own HttpClient, so no headers or
 * connection state carry over between requests. GetNewToken posts the configured UserId to the jwt
 * endpoint and must run before any call that needs a token.
 */
using CoreApi;
using CoreApi.Message;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;


namespace BraroTor
{
    public class BaseApiClientService
    {
        /// <summary>
        /// Base address for every request, copied from ApiUrl; it must be an absolute URI, or
        /// building each client throws.
        /// </summary>
        public string BASE_URL = "";
        private ClientOptions _options;
        /// <summary>
        /// Used only to read server replies; outgoing request bodies use Newtonsoft's defaults.
        /// </summary>
        private JsonSerializerSettings serverJsonResponseSettings;
        public BaseApiClientService(IOptions<ClientOptions> optionsAccessor)
        {
            _options = optionsAccessor.Value;
            BASE_URL = _options.ApiUrl;

            // The match ignores case; any other value uses default naming, and a null
            // ServerLanguage throws.
            if (_options.ServerLanguage.ToLower() == "portuguese")
            {
                this.serverJsonResponseSettings = new JsonSerializerSettings { ContractResolver = PortugueseContractResolver.Instance };
            }
            else
            {
                this.serverJsonResponseSettings = new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver() };
            }
        }


        /// <summary>
        /// Fetches /api/controller, or /api/controller/id when an id is given. This overload keeps
        /// HttpClient's default timeout and deserialises the body without checking the status code.
        /// </summary>
        public T Get<T>(string controller, long? id = null, string token = null) where T : class
        {
            var http = new HttpClient();
            http.BaseAddress = new Uri(BASE_URL);
            if (token != null)
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            string url = $"/api/{controller}";
            if (id != null)
                url += $"/{id}";

            var response = http.GetAsync(url).Result;
            var json = response.Content.ReadAsStringAsync().Result;

            return JsonConvert.DeserializeObject<T>(json, this.serverJsonResponseSettings);
        }

        /// <summary>
        /// Builds the query string by hand: each value of each key becomes its own pair, joined
        /// with &amp;, with values URL-encoded and keys not. For example, {carnumbers: [A, B],
        /// pageNum: [1]} gives ?carnumbers=A&amp;carnumbers=B&amp;pageNum=1. An empty dictionary
        /// leaves a bare ?, and a key with an empty list adds nothing.
        /// </summary>
        public T Get<T>(string controller, Dictionary<string, List<string>> parameters, string token = null) where T : class
        {
            var http = new HttpClient();
            http.BaseAddress = new Uri(BASE_URL);
            http.Timeout = TimeSpan.FromMinutes(60);
            string sParams = "?";
            int counter = 0;
            foreach (var p in parameters)
            {
                foreach (var val in p.Value)
                {
                    counter++;
                    if (counter > 1)
                    {
                        sParams += "&";
                    }
                    sParams += p.Key + "=" + HttpUtility.UrlEncode(val);
                }
            }
            if (token != null)
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var url = $"/api/{controller}" + sParams;
            Console.WriteLine("Requesting information from " + url);
            var response = http.GetAsync(url).Result;
            // A non-success status becomes an exception carrying the numeric code and reason,
            // which the ApiService callers catch and print.
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"Server Responded: {(int)response.StatusCode} - {response.ReasonPhrase}");
            }
            var json = response.Content.ReadAsStringAsync().Result;

            return JsonConvert.DeserializeObject<T>(json, this.serverJsonResponseSettings);

        }

        /// <summary>
        /// Builds the query the same way as Get, but streams the body to disk instead of
        /// deserialising it. The file is saved under outDir with the Content-Disposition name,
        /// passed through Path.GetFileName so any directory part is dropped. An existing file of
        /// that name is overwritten.
        /// </summary>
        public async Task DownloadFileAsync(string controller, Dictionary<string, List<string>> parameters, string token = null, string outDir = "")
        {
            var http = new HttpClient();
            http.BaseAddress = new Uri(BASE_URL);
            http.Timeout = TimeSpan.FromMinutes(60);
            string sParams = "?";
            int counter = 0;
            foreach (var p in parameters)
            {
                foreach (var val in p.Value)
                {
                    counter++;
                    if (counter > 1)
                    {
                        sParams += "&";
                    }
                    sParams += p.Key + "=" + HttpUtility.UrlEncode(val);
                }
            }
            if (token != null)
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var url = $"/api/{controller}" + sParams;
            Console.WriteLine("Requesting information from " + url);
            var response = http.GetAsync(url).Result;
            string filename = Path.GetFileName(response?.Content?.Headers?.ContentDisposition?.FileName);
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"Server Responded: {(int)response.StatusCode} - {response.ReasonPhrase}");
            }
            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                // Create a local file with the same name as the remote file.
                using (var streamToWriteTo = File.Open(Path.Combine(outDir, filename), FileMode.Create))
                {
                    await stream.CopyToAsync(streamToWriteTo);
                }
            }
        }

        /// <summary>
        /// Requests a new token on every call with no caching; the reply's expires_in is not read.
        /// </summary>
        public string GetNewToken()
        {
            string userId = _options.UserId;
            var result = PostJson<ApiAuthorizationRequest, JwtTokenResponse>("jwt", new ApiAuthorizationRequest { Token = userId });
            return result.access_token;
        }

        /// <summary>
        /// Posts obj as UTF-8 JSON and reads a successful reply with the server settings; any other
        /// status throws a generic exception without the status code.
        /// </summary>
        public Tout PostJson<Tin, Tout>(string controller, Tin obj, string token = null)
            where Tin : class
            where Tout : class
        {
            var client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            client.BaseAddress = new Uri(BASE_URL);
            if (token != null)
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            client.Timeout = TimeSpan.FromMinutes(10);

            client.DefaultRequestHeaders.Add("Connection", "keep-alive");
            client.DefaultRequestHeaders.Add("Keep-Alive", "10000");

            HttpContent content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
            string url = $"/api/{controller}";
            var response = client.PostAsync(url, content).Result;
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<Tout>(response.Content.ReadAsStringAsync().Result, this.serverJsonResponseSettings);

            }
            else
            {
                throw new Exception("Error processing request");
            }
        }
    }
}
