/*
 * Checks AWS4RequestSigner against a known Signature Version 4 result, and checks that a session
 * token is both sent and signed.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Engage.Reporter.Core.Helper;
using Xunit;

namespace EngageReporter.Tests.Core
{
    public class AWS4RequestSignerTests
    {
        /// <summary>
        /// Fixed UTC signing time; the expected signature only holds for this instant.
        /// </summary>
        private static readonly DateTime ExampleTime = new DateTime(2015, 8, 30, 12, 36, 0, DateTimeKind.Utc);

        /// <summary>
        /// Builds the example GET with an empty form-encoded body, so a content-type header exists
        /// and is signed.
        /// </summary>
        private static HttpRequestMessage ExampleRequest(string query) => new HttpRequestMessage(HttpMethod.Get, "https://iam.amazonaws.com/?" + query)
        {
            Content = new StringContent("", Encoding.UTF8, "application/x-www-form-urlencoded")
        };

        // The AWS documentation's Signature Version 4 example (IAM ListUsers); the query order
        // must not change the signature.
        [Theory]
        [InlineData("Action=ListUsers&Version=2010-05-08")]
        [InlineData("Version=2010-05-08&Action=ListUsers")]
        public async Task SignsThePublishedExample(string query)
        {
            var signer = new AWS4RequestSigner("AKIDEXAMPLE", "wJalrXUtnFEMI/K7MDENG+bPxRfiCYEXAMPLEKEY", null);

            // Sign takes the service name, region and time; x-amz-date is that time in basic ISO
            // 8601 form, and the credential scope joins key id, date, region, service and
            // aws4_request.
            var request = await signer.Sign(ExampleRequest(query), "iam", "us-east-1", ExampleTime);

            Assert.Equal("20150830T123600Z", request.Headers.GetValues("x-amz-date").Single());
            Assert.Equal("AWS4-HMAC-SHA256 Credential=AKIDEXAMPLE/20150830/us-east-1/iam/aws4_request, SignedHeaders=content-type;host;x-amz-date, "
                + "Signature=5d672d79c15b13162d9279b0855cfba6789a8edb4c82c400e06b5924a6f2b5d7", request.Headers.Authorization.ToString());
        }

        [Fact]
        public async Task SessionTokenIsSentAndSigned()
        {
            var signer = new AWS4RequestSigner("AKIDEXAMPLE", "wJalrXUtnFEMI/K7MDENG+bPxRfiCYEXAMPLEKEY", "session-token");

            // No signing time is given, so only the headers are checked, not the signature.
            var request = await signer.Sign(new HttpRequestMessage(HttpMethod.Get, "https://example.com/Api/x"), "execute-api", "eu-west-1");

            Assert.Equal("session-token", request.Headers.GetValues("x-amz-security-token").Single());
            // Without a body there is no content-type, so the signed headers are host, x-amz-date
            // and the token header, in sorted order.
            Assert.Contains("SignedHeaders=host;x-amz-date;x-amz-security-token,", request.Headers.Authorization.ToString());
        }
    }
}
