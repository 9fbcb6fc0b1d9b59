/*
 * JSON response whose token is read from and written to property "t".
 */
using Newtonsoft.Json;

[JsonObject]
public sealed class TokenResponse
{
	string _t;

	public TokenResponse() { }
	[JsonProperty("t")]
	public string Token { get { return _t; } set { _t = value; } }
}
