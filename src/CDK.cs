using System.Security.Cryptography;
using System.Text;

// The game key check (Menu.CDKey). A key is five groups of five letters or digits ("XXXXX-XXXXX-XXXXX-XXXXX-XXXXX");
// the last group is a check code that only the seller can make: the first letters of the HMAC-SHA256 of the
// other twenty under the seller's secret. The secret was built into the released game only and is not part of
// this source, so here the check refuses every key.
public static class CDK
{
	private const string alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
	private static readonly byte[] secret = null;

	public static bool Chck(string key)
	{
		string k = key.Trim().ToUpperInvariant().Replace("-", string.Empty);
		if (k.Length != 25 || secret == null)
			return false;
		return k.Substring(20) == CheckCode(k.Substring(0, 20));
	}

	private static string CheckCode(string body)
	{
		byte[] h = HMACSHA256.HashData(secret, Encoding.ASCII.GetBytes(body));
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < 5; i++)
			sb.Append(alphabet[h[i] % alphabet.Length]);
		return sb.ToString();
	}
}
