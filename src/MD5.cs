using System.Text;

// The MD5 hash of a string, as lower-case hex: (string)new MD5(s).
public class MD5
{
	private string hash;

	public MD5(string s)
	{
		// Hashes the UTF-8 bytes, and the 16-byte digest becomes 32 lower-case hex characters.
		byte[] b = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(s));
		StringBuilder sb = new StringBuilder();
		foreach (byte x in b)
			sb.Append(x.ToString("x2"));
		hash = sb.ToString();
	}

	public static explicit operator string(MD5 m)
	{
		return m.hash;
	}

	public override string ToString()
	{
		return hash;
	}
}
