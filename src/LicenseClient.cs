/*
 * Talks to the license service. Each call posts phone and device_hash as a form to a PHP endpoint
 * under BaseUrl, then parses the JSON reply. Connection failures, timeouts and unparsable bodies
 * become result objects carrying a message instead of exceptions. The HTTP status code is not
 * inspected, so any body that parses as JSON is read the same way.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace AdShield
{
    public class LicenseClient
    {
        /// <summary>
        /// One shared instance serves every LicenseClient. A request longer than 15 seconds throws
        /// and is reported as a connection failure.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(15)
        };

        // ADSHIELD_LICENSE_URL, read on each call, points the client at another service.
        private static string BaseUrl =>
            Environment.GetEnvironmentVariable("ADSHIELD_LICENSE_URL") ?? "https://license.example/adshield";
        public async Task<InitResult> InitActivationAsync(string phone, string deviceHash)
        {
            var url = BaseUrl + "/api/init_activation.php";

            var form = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string,string>("phone", phone),
                new KeyValuePair<string,string>("device_hash", deviceHash)
            });

            HttpResponseMessage res;
            string json;

            try
            {
                res = await _http.PostAsync(url, form);
                json = await res.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                return new InitResult { Ok = false, Error = "Sunucuya bağlanılamadı: " + ex.Message };
            }

            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json);
            }
            catch
            {
                return new InitResult { Ok = false, Error = "Sunucudan geçersiz yanıt alındı." };
            }

            using (doc)
            {
                var root = doc.RootElement;

                // A missing "ok" counts as failure, and GetBoolean expects a JSON true or false
                // there.
                bool ok = root.TryGetProperty("ok", out var okEl) && okEl.GetBoolean();
                if (!ok)
                {
                    // Falls back to a generic message when the server sends no "err".
                    string err = root.TryGetProperty("err", out var errEl) ? errEl.GetString() : "Bilinmeyen hata";
                    return new InitResult { Ok = false, Error = err };
                }

                // Active and Message are read only on success, so failed results keep Active
                // false.
                bool active = root.TryGetProperty("active", out var actEl) && actEl.GetBoolean();
                string msg = root.TryGetProperty("message", out var msgEl) ? msgEl.GetString() : null;

                return new InitResult { Ok = true, Active = active, Message = msg };
            }
        }
        public async Task<CheckResult> CheckLicenseAsync(string phone, string deviceHash)
        {
            string url = BaseUrl + "/api/check_license.php";

            var form = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string,string>("phone", phone),
                new KeyValuePair<string,string>("device_hash", deviceHash)
            });

            HttpResponseMessage res;
            string json;

            try
            {
                res = await _http.PostAsync(url, form);
                json = await res.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                return new CheckResult { Ok = false, Active = false, Error = "Sunucuya bağlanılamadı: " + ex.Message };
            }

            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json);
            }
            catch
            {
                return new CheckResult { Ok = false, Active = false, Error = "Sunucudan geçersiz yanıt alındı." };
            }

            using (doc)
            {
                var root = doc.RootElement;

                // Unlike init, all three fields are returned whatever "ok" says; ActivationWindow
                // uses Active and Error.
                bool ok = root.TryGetProperty("ok", out var okEl) && okEl.GetBoolean();
                bool active = root.TryGetProperty("active", out var actEl) && actEl.GetBoolean();
                string err = root.TryGetProperty("err", out var errEl) ? errEl.GetString() : null;

                return new CheckResult { Ok = ok, Active = active, Error = err };
            }
        }

    }

    /// <summary>
    /// Plain result carrier; unset booleans default to false and strings to null.
    /// </summary>
    public class InitResult
    {
        public bool Ok { get; set; }
        public bool Active { get; set; }
        public string Message { get; set; }
        public string Error { get; set; }
    }

    public class CheckResult
    {
        public bool Ok { get; set; }
        public bool Active { get; set; }
        public string Error { get; set; }
    }
}
