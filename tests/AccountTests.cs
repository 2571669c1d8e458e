/*
 * Tests how LaserFishAccount handles stored and server-given entitlements. A cached entitlement
 * token that fails verification never counts as entitled, whatever its shape. A state with no
 * session token is denied without a request. A 401, a server error and a dropped reply map to
 * Denied or Unreachable, and only the 401 ends the sign-in.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using Account = CyneDor.SharedMethods.LaserFishAccount;

namespace solvidex.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Base64url without padding: '+' and '/' become '-' and '_', and trailing '=' is dropped.
        /// </summary>
        private static string B64Url(byte[] bytes) =>
            Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        // An allowing payload under a signature that the key did not make (random bytes).
        private static readonly string Unsigned =
            B64Url(Encoding.UTF8.GetBytes("{\"product\":\"laserfish\",\"allowed\":true,\"plan\":\"pro\",\"exp\":4102444800}"))
            + "." + B64Url(RandomNumberGenerator.GetBytes(256));

        [Theory]
        [InlineData("unsigned")]
        [InlineData("no-dot")]
        [InlineData("a.b.c")]
        [InlineData("e30.x")]
        public void CachedEntitlementMustVerify(string token)
        {
            // The token is built at class load, because attribute arguments must be constants and
            // it cannot be written as inline data.
            if (token == "unsigned")
                token = Unsigned;
            Host.State("{\"ent\":\"" + token + "\",\"until\":\"2999-01-01T00:00:00Z\"}");
            Assert.False(Account.IsEntitledCached());
        }

        [Fact]
        public void NoTokenIsDeniedWithoutAsking()
        {
            Host.State("{\"ent\":\"" + Unsigned + "\"}");
            int before = Host.Requests;
            Assert.Equal(Account.EntResult.Denied, Account.CheckEntitlement());
            // An unchanged Host.Requests count shows that the check sent no request.
            Assert.Equal(before, Host.Requests);
        }

        // A 401 ends the session; a server error or no answer is no verdict.
        [Theory]
        [InlineData(Reply.Unauthorized, "Denied", false)]
        [InlineData(Reply.ServerError, "Unreachable", true)]
        [InlineData(Reply.Drop, "Unreachable", true)]
        public void ServerAnswers(Reply reply, string expected, bool signedIn)
        {
            Host.State("{\"token\":\"t\"}");
            Host.Reply = reply;
            Assert.Equal(expected, Account.CheckEntitlement().ToString());
            Assert.Equal(signedIn, Account.IsSignedIn());
        }
    }
}
