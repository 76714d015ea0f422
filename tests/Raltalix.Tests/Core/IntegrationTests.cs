/*
 * Checks, without a server, the rules behind outgoing webhooks and API tokens: which addresses
 * WebhookUrlPolicy lets through, the shape and hashing of new tokens, and which HTTP methods each
 * token access level permits.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Integrations;

namespace Raltalix.Tests.Core;

public class IntegrationTests
{
    /// <summary>
    /// Rows cover scheme, loopback, private, link-local and IPv4-mapped private hosts, plus
    /// unparsable and blank input. With allowHttp true a plain-http loopback address passes, yet an
    /// ftp address still fails, so the flag admits no other scheme.
    /// </summary>
    [Theory]
    [InlineData("https://hooks.slack.com/services/T1/B2", false, true)]
    [InlineData("http://hooks.example.com/x", false, false)]
    [InlineData("https://localhost/x", false, false)]
    [InlineData("https://127.0.0.1:8443/x", false, false)]
    [InlineData("https://10.0.0.5/x", false, false)]
    [InlineData("https://169.254.169.254/latest/meta-data", false, false)]
    [InlineData("https://[::ffff:192.168.0.1]/x", false, false)]
    [InlineData("http://127.0.0.1:5000/hook", true, true)]
    [InlineData("ftp://hooks.example.com/x", true, false)]
    [InlineData("não é endereço", false, false)]
    [InlineData(" ", false, false)]
    public void WebhookUrlPolicy_AcceptsOnlySafeAddresses(string url, bool allowHttp, bool accepted)
    {
        var policy = new WebhookUrlPolicy(allowHttp);

        // An accepted address comes back in the form Uri.ToString gives it, and every refusal is a
        // DomainException.
        if (accepted)
            Assert.Equal(new Uri(url).ToString(), policy.Validate(url));
        else
            Assert.Throws<DomainException>(() => policy.Validate(url));
    }

    /// <summary>
    /// The machine's own host name must be refused just like a literal loopback address, so a check
    /// on the host text alone would not pass.
    /// </summary>
    [Fact]
    public void WebhookUrlPolicy_RefusesANameThatPointsAtThisMachine() =>
        Assert.Throws<DomainException>(() => new WebhookUrlPolicy(false).Validate($"https://{System.Net.Dns.GetHostName()}/x"));

    [Fact]
    public void ApiTokens_NewTokenIsRecognizedHashedAndShortened()
    {
        var token = ApiTokens.NewToken();

        Assert.True(ApiTokens.LooksLikeToken(token));
        // A marker followed by too few characters is not taken for a token.
        Assert.False(ApiTokens.LooksLikeToken("frg_curto"));
        Assert.Matches("^frg_[A-Za-z0-9_-]{43}$", token);
        Assert.Matches("^[0-9a-f]{64}$", ApiTokens.Hash(token));
        Assert.Equal(ApiTokens.Hash(token), ApiTokens.Hash(token));
        Assert.NotEqual(ApiTokens.Hash(token), ApiTokens.Hash(ApiTokens.NewToken()));
        // The prefix is the first 12 characters: the four-character marker plus eight characters
        // of the token.
        Assert.Equal(token[..12], ApiTokens.Prefix(token));
    }

    [Theory]
    [InlineData(ApiTokenAccess.Read, "GET", true)]
    [InlineData(ApiTokenAccess.Read, "HEAD", true)]
    [InlineData(ApiTokenAccess.Read, "POST", false)]
    [InlineData(ApiTokenAccess.Write, "DELETE", true)]
    public void ApiTokens_ReadAccessAllowsOnlyReading(ApiTokenAccess access, string method, bool allowed) =>
        Assert.Equal(allowed, ApiTokens.Allows(access, method));
}
