/*
 * Unit tests of the Jwt helper with no host. A token signed with one secret must decode, under
 * that secret only, to JSON holding the payload. Get<T> must copy claims onto properties of the
 * same name, parsing ints.
 */
using System.Security.Claims;
using JWT.Exceptions;
using Rapid.ApiExtensions.Jwt;

namespace Rapid.ApiExtensions.Tests;

using Jwt = Rapid.ApiExtensions.Jwt.Jwt;

public class JwtTests
{
    [Fact]
    public void Encode_then_Decode_with_the_same_secret_gives_the_payload_back_and_another_secret_throws()
    {
        string token = Jwt.Encode(new Dictionary<string, object> { ["Id"] = 5 }, "secret-one");

        Assert.Contains("\"Id\":5", Jwt.Decode(token, "secret-one"));
        Assert.Throws<SignatureVerificationException>(() => Jwt.Decode(token, "secret-two"));
    }

    [Fact]
    public void Get_fills_matching_properties_parsing_ints_and_ignores_other_claims()
    {
        // The role claim has no matching WxPayload property and is dropped. SessionKey gets no
        // claim and stays null.
        var payload = Jwt.Get<WxPayload>([new Claim("Id", "5"), new Claim("OpenID", "open-1"), new Claim("ClientType", "2"), new Claim("role", "1")]);

        Assert.Equal(5, payload.Id);
        Assert.Equal("open-1", payload.OpenID);
        Assert.Equal(2, payload.ClientType);
        Assert.Null(payload.SessionKey);
        Assert.Throws<FormatException>(() => Jwt.GetPayload([new Claim("Id", "abc")]));
    }
}
