/*
 * Client for the mail service's REST API. Every call sends its body (if any) as JSON to a path
 * below the base URL and reads the JSON result; a status other than 2xx throws an
 * HttpRequestException. The caller puts the bearer token on the HttpClient after login.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ClientOpenApi
{
    public class OpenApiService
    {
        private readonly string baseUrl;
        private readonly HttpClient httpClient;

        public OpenApiService(string baseUrl, HttpClient httpClient)
        {
            this.baseUrl = (baseUrl ?? "").TrimEnd('/') + "/";
            this.httpClient = httpClient;
        }

        public Task<LoginResponse> LoginAsync(LoginModel body)
        {
            return SendAsync<LoginResponse>(HttpMethod.Post, "auth/login", body);
        }

        public Task<object> LogoutAsync()
        {
            return SendAsync<object>(HttpMethod.Post, "auth/logout", null);
        }

        public Task<UserInfo> GetUserInfoAsync(UserInfoRequest body)
        {
            return SendAsync<UserInfo>(HttpMethod.Post, "users/info", body);
        }

        public Task UpdateUserSettingsAsync(IEnumerable<UserSetting> body)
        {
            return SendAsync<object>(HttpMethod.Put, "users/settings", body);
        }

        public Task ChangePasswordAsync(ChangePasswordModel body)
        {
            return SendAsync<object>(HttpMethod.Put, "users/password", body);
        }

        public Task<CoreSystemPublicKey> GetCoreSystemPublicKeyAsync()
        {
            return SendAsync<CoreSystemPublicKey>(HttpMethod.Get, "system/publickey", null);
        }

        public Task<CompanyBillingInfo> GetCompanyBillingInfoAsync()
        {
            return SendAsync<CompanyBillingInfo>(HttpMethod.Get, "company/billing", null);
        }

        // Newtonsoft fills an ICollection<T> with a List<T>, which the caller casts to.
        public Task<ICollection<FeatureInfo>> GetFeatureInfosAsync()
        {
            return SendAsync<ICollection<FeatureInfo>>(HttpMethod.Get, "features", null);
        }

        public Task<IDictionary<string, ICollection<OutputArea>>> GetOutputAreasAsync()
        {
            return SendAsync<IDictionary<string, ICollection<OutputArea>>>(HttpMethod.Get, "outputs/areas", null);
        }

        public Task<DocumentInfo> SendDocumentEncryptedAsync(SendDocumentEncryptedModel body)
        {
            return SendAsync<DocumentInfo>(HttpMethod.Post, "documents/encrypted", body);
        }

        // Keys are the fax numbers, or "any" when the request failed as a whole.
        public Task<Dictionary<string, DocumentInfo>> SendFaxEncryptedAsync(SendFaxEncryptedRequest body)
        {
            return SendAsync<Dictionary<string, DocumentInfo>>(HttpMethod.Post, "fax/encrypted", body);
        }

        // Keys are the DocumentIds of the request.
        public Task<IDictionary<string, DocumentPredictedPricesWithTax>> GetDocumentPredictedPricesWithTaxAsync(IEnumerable<DocumentInfoShort> body)
        {
            return SendAsync<IDictionary<string, DocumentPredictedPricesWithTax>>(HttpMethod.Post, "documents/prices", body);
        }

        // The user's letters of the last days (postal outbox); without PdfContent.
        public Task<ICollection<DocumentInfo>> GetDocumentInfosAsync(int days)
        {
            return SendAsync<ICollection<DocumentInfo>>(HttpMethod.Get, "documents?days=" + days, null);
        }

        // A letter's PDF from the server's document cache.
        public Task<byte[]> GetDocumentContentAsync(long documentId)
        {
            return SendAsync<byte[]>(HttpMethod.Get, "documents/" + documentId + "/content", null);
        }

        // ConfigureAwait(false): the client waits with .Result on the UI thread.
        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body)
        {
            using (var request = new HttpRequestMessage(method, new Uri(baseUrl + path)))
            {
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                using (HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    string json = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return string.IsNullOrWhiteSpace(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
                }
            }
        }
    }
}
