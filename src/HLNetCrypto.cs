using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// The body encoding of CTNet requests and responses. A body longer than CompressThreshold is
/// deflated and sent as base64 when CTNet.UseClientCompression is on, and the HL-Ctrl header then
/// carries the length of the plain JSON. A response with an HL-Ctrl header is encoded the same way.
/// </summary>
public static class HLNetCrypto
{
	public const int CompressThreshold = 512;

	public static string Encode(string json, out bool compressed)
	{
		compressed = CTNet.UseClientCompression && json.Length > CompressThreshold;
		if (!compressed)
		{
			return json;
		}
		return Compress(json);
	}

	public static string Decode(HLNetHTTPRequest.Response response)
	{
		if (response.headers.ContainsKey("HL-Ctrl"))
		{
			return Decompress(response.text);
		}
		return response.text;
	}

	public static string Compress(string text)
	{
		using (MemoryStream output = new MemoryStream())
		{
			using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal))
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				deflate.Write(bytes, 0, bytes.Length);
			}
			return Convert.ToBase64String(output.ToArray());
		}
	}

	public static string Decompress(string text)
	{
		using (MemoryStream input = new MemoryStream(Convert.FromBase64String(text)))
		using (DeflateStream inflate = new DeflateStream(input, CompressionMode.Decompress))
		using (StreamReader reader = new StreamReader(inflate, Encoding.UTF8))
		{
			return reader.ReadToEnd();
		}
	}
}
