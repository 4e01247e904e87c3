/*
 * Signs an HttpRequestMessage with AWS Signature Version 4 and returns the same request, now
 * carrying x-amz-date, an optional x-amz-security-token and an Authorization header. Sign collects
 * the headers to sign in an ordinally sorted dictionary and hashes the body. It then joins the
 * method, encoded path, sorted query, headers and body hash into the canonical request. The
 * SHA-256 of that request goes into the string to sign, which is signed with a key derived by
 * chained HMAC-SHA256 from the secret key, the date, the region and the service.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Engage.Reporter.Core.Helper
{
    /// <summary>
    /// Signs a request with AWS Signature Version 4; the signed headers are content-type (when
    /// there is content), host, x-amz-date and x-amz-security-token (when there is a token).
    /// </summary>
    public class AWS4RequestSigner
    {
        private readonly string _accessKey;
        private readonly string _secretKey;
        /// <summary>
        /// An empty or null token means no x-amz-security-token is signed or sent.
        /// </summary>
        private readonly string _token;

        public AWS4RequestSigner(string accessKey, string secretKey, string token)
        {
            _accessKey = accessKey;
            _secretKey = secretKey;
            _token = token;
        }

        /// <summary>
        /// Signs at signingTime (UTC) when given, else now.
        /// </summary>
        public async Task<HttpRequestMessage> Sign(HttpRequestMessage request, string service, string region, DateTime? signingTime = null)
        {
            // signingTime must already be UTC, because it is formatted as given with a literal Z;
            // both stamps come from this one value, so x-amz-date and the scope's date always
            // agree.
            var now = signingTime ?? DateTime.UtcNow;
            var amzDate = now.ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture);
            var dateStamp = now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            var uri = request.RequestUri;
            // Keys are lowercase and in ordinal order, as the canonical headers and SignedHeaders
            // need; Authority includes the port only when it is not the scheme's default.
            var headers = new SortedDictionary<string, string>(StringComparer.Ordinal) { ["host"] = uri.Authority, ["x-amz-date"] = amzDate };
            request.Headers.Add("x-amz-date", amzDate);
            if (!string.IsNullOrEmpty(_token))
            {
                headers["x-amz-security-token"] = _token;
                request.Headers.Add("x-amz-security-token", _token);
            }
            // content-type is signed but not added to the request headers, since it already
            // travels with the content.
            if (request.Content?.Headers.ContentType != null)
            {
                headers["content-type"] = request.Content.Headers.ContentType.ToString();
            }
            var content = request.Content == null ? new byte[0] : await request.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

            // Query names and values are decoded, then encoded again the AWS way and sorted.
            var query = uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => (Name: Uri.EscapeDataString(Uri.UnescapeDataString(p[0])), Value: p.Length > 1 ? Uri.EscapeDataString(Uri.UnescapeDataString(p[1])) : ""))
                .OrderBy(p => p.Name, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Name + "=" + p.Value);
            // Each path segment is encoded a second time, as AWS wants for services other than S3.
            var path = string.Join("/", uri.AbsolutePath.Split('/').Select(Uri.EscapeDataString));

            // For example, a JSON POST without a token signs "content-type;host;x-amz-date".
            var signedHeaders = string.Join(";", headers.Keys);
            // The extra newline after the header lines leaves the blank line the format expects
            // before SignedHeaders; an absent body is hashed as zero bytes.
            var canonicalRequest = request.Method.Method + "\n" + path + "\n" + string.Join("&", query) + "\n"
                + string.Concat(headers.Select(h => h.Key + ":" + h.Value + "\n")) + "\n"
                + signedHeaders + "\n" + Hex(SHA256.Create().ComputeHash(content));
            var scope = $"{dateStamp}/{region}/{service}/aws4_request";
            var stringToSign = "AWS4-HMAC-SHA256\n" + amzDate + "\n" + scope + "\n" + Hex(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(canonicalRequest)));

            // Each HMAC is keyed by the previous result: first the date, then the region, the
            // service and the literal aws4_request.
            var key = Encoding.UTF8.GetBytes("AWS4" + _secretKey);
            foreach (var part in new[] { dateStamp, region, service, "aws4_request" })
            {
                key = Hmac(key, part);
            }
            var signature = Hex(Hmac(key, stringToSign));

            request.Headers.Authorization = new AuthenticationHeaderValue("AWS4-HMAC-SHA256", $"Credential={_accessKey}/{scope}, SignedHeaders={signedHeaders}, Signature={signature}");
            return request;
        }

        private static byte[] Hmac(byte[] key, string data)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
            }
        }

        /// <summary>
        /// Two lowercase digits per byte, so a SHA-256 hash gives 64 characters.
        /// </summary>
        private static string Hex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("x2")));
    }
}
