using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace rentaLix.ServiceConfiguration
{
    /// <summary>
    /// Calls the server: POST {base}{action} with a JSON body, or GET {base}{action}?{query}, where {base} is
    /// Constants.ImageUrl + "api/" (or + "tackapi/" when IsTackUrl), and reads the JSON answer into a WebServiceResult.
    /// </summary>
    public class WebService : IWebService
    {
        private static readonly HttpClient client = new HttpClient();

        // A failure answer carries "Data": null even where T is a value type (bool, int): a null leaves the default.
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public Task<WebServiceResult<T>> PostAsync<T>(string action, string objectdata, bool IsTackUrl)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, BaseAddress(IsTackUrl) + action)
            {
                Content = new StringContent(string.IsNullOrEmpty(objectdata) ? "{}" : objectdata, Encoding.UTF8, "application/json")
            };
            return SendAsync<T>(request);
        }

        public Task<WebServiceResult<T>> GetAsync<T>(string action, string objectdata, bool IsTackUrl)
        {
            string url = BaseAddress(IsTackUrl) + action;
            if (!string.IsNullOrEmpty(objectdata))
            {
                url += "?" + objectdata;
            }
            return SendAsync<T>(new HttpRequestMessage(HttpMethod.Get, url));
        }

        private static string BaseAddress(bool IsTackUrl)
        {
            return Constants.ImageUrl + (IsTackUrl ? "tackapi/" : "api/");
        }

        private static async Task<WebServiceResult<T>> SendAsync<T>(HttpRequestMessage request)
        {
            try
            {
                // An answer over the network never comes before the caller's next step (a loopback server can answer at once).
                await Task.Yield();
                using (request)
                {
                    string token = Preferences.Get("access_token", "");
                    if (!string.IsNullOrEmpty(token))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }
                    using (HttpResponseMessage response = await client.SendAsync(request))
                    {
                        response.EnsureSuccessStatusCode();
                        string json = await response.Content.ReadAsStringAsync();
                        var result = JsonConvert.DeserializeObject<WebServiceResult<T>>(json, settings);
                        if (result == null)
                        {
                            throw new JsonException("The server sent an empty answer.");
                        }
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                return new WebServiceResult<T> { ErrorCode = -1, ErrorMessage = ex.Message };
            }
        }
    }
}
