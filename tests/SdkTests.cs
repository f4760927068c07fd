using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.SmartMonkey.SDK;
using SmartMonkey.Common.Security;
using Xunit;

namespace SmartMonkey.SDK.Tests
{
    public class SdkTests
    {
        public SdkTests()
        {
            Environment.SetEnvironmentVariable("SMARTMONKEY_CONSUMER_KEY", "key");
            Environment.SetEnvironmentVariable("SMARTMONKEY_CONSUMER_SECRET", "secret");
        }

        [Fact]
        public void FacadeRefusesAnEmptySiteAndANullProvider()
        {
            ServiceClientFacade.SetSMKEndPoint("");
            Assert.Throws<ArgumentException>(() => ServiceClientFacade.GetCollaborationClient());
            Assert.Throws<ArgumentException>(() => ServiceClientFacade.SetOAuthProvider(null));
        }

        [Fact]
        public void OAuthHeaderSignsTheQueryWithHmacSha1()
        {
            string header = new MonkeyOAuthProvider().GenerateOAuthHeader(new Uri("http://Service.Test:8080/path?b=2&a=x%20y&a=1"), "POST");

            var oauth = Regex.Matches(header, "(\\w+)=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => Uri.UnescapeDataString(m.Groups[2].Value));
            string baseString = "POST&http%3A%2F%2Fservice.test%3A8080%2Fpath&a%3D1%26a%3Dx%2520y%26b%3D2%26oauth_consumer_key%3Dkey%26oauth_nonce%3D"
                + oauth["oauth_nonce"] + "%26oauth_signature_method%3DHMAC-SHA1%26oauth_timestamp%3D" + oauth["oauth_timestamp"] + "%26oauth_version%3D1.0";
            Assert.Equal(Convert.ToBase64String(HMACSHA1.HashData(Encoding.UTF8.GetBytes("secret&"), Encoding.UTF8.GetBytes(baseString))), oauth["oauth_signature"]);
            Assert.Equal(new[] { "oauth_consumer_key", "oauth_nonce", "oauth_signature", "oauth_signature_method", "oauth_timestamp", "oauth_version" }, oauth.Keys.OrderBy(k => k));
        }
    }
}
