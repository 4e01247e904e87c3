using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Flurl.Http;

namespace Engage.Reporter.Core.Services
{
    public class GravatarService : IGravatarService
    {
        public string GetGravatarImageSource(string email, int size, string defaultImage = "mp")
        {
            // Gravatar expects the lowercase hex MD5 of the email.
            var hashedEmail = CreateMD5(email);
            return
                $"https://secure.gravatar.com/avatar/{hashedEmail}?s={size}&d={defaultImage}";
        }

        public bool HasGravatarImage(string email)
        {
            var hashedEmail = CreateMD5(email);
            // To see if an avatar exists, make a HTTP HEAD request for the image and look for a 200 or 404. 
            var response = $"https://secure.gravatar.com/avatar/{hashedEmail}?s=1&d=404"
                .AllowHttpStatus(HttpStatusCode.NotFound)
                .HeadAsync()
                .Result;
            return (response.StatusCode == HttpStatusCode.OK);
        }

        private string CreateMD5(string input)
        {
            using (var md5 = MD5.Create())
            {
                // ASCII turns non-ASCII characters into '?', so such addresses hash differently;
                // the email is trimmed and lowercased as the avatar service expects.
                byte[] inputBytes = Encoding.ASCII.GetBytes(input.Trim().ToLowerInvariant());
                byte[] hash = md5.ComputeHash(inputBytes);

                var sb = new StringBuilder();
                for (var i = 0; i < hash.Length; i++)
                {
                    // "X2" gives two hex digits per byte, 32 characters for the 16-byte hash.
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString().ToLower();
            }
        }
    }
}
