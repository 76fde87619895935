/// <summary>
/// CRC-32 (reflected polynomial 0xEDB88320, initial value 0xFFFFFFFF) of a string's UTF-8 bytes,
/// without the final inversion. Page identifiers and the hashed language string identifiers are
/// made this way.
/// </summary>
public static class HLCRC32
{
	static uint[] s_table;

	static uint[] Table
	{
		get
		{
			if (s_table == null)
			{
				uint[] table = new uint[256];
				for (uint i = 0; i < 256; i++)
				{
					uint c = i;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}
					table[i] = c;
				}
				s_table = table;
			}
			return s_table;
		}
	}

	static uint Generate(string text)
	{
		uint crc = 0xFFFFFFFFu;
		foreach (byte b in System.Text.Encoding.UTF8.GetBytes(text))
		{
			crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
		}
		return crc;
	}

	public static int GenerateInt(string text)
	{
		return unchecked((int)Generate(text));
	}
}
