using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class ResourceStrings
{
	public static string LookupString(int id)
	{
		return StringTable.Instance.Lookup(id);
	}

	public static string DecodeString(int key)
	{
		char[] chars = "ÕÏÇí".ToCharArray();

		for (int i = chars.Length - 1; i >= 0; i--)
		{
			chars[i] = (char)(chars[i] ^ 132 ^ key);
		}
		return new string(chars);
	}

	internal static int ComputeKey(int value)
	{
		switch (value)
		{
			case 20:
				return -22;
			case 22:
				return -3;
			case 26:
				return -7;
			default:
				return -1;
		}
	}

	private sealed class StringTable
	{
		private static readonly StringDecoder Decoder;

		public static readonly StringTable Instance;

		private Dictionary<int, string> _strings;

		static StringTable()
		{
			Decoder = new StringDecoder(DecodeString);
			Instance = new StringTable();
		}

		private StringTable()
		{
			MemoryStream stream = Decompressor.Decompress(typeof(StringTable).GetTypeInfo().Assembly.GetManifestResourceStream(Decoder(0)));
			_strings = new Dictionary<int, string>();
			BinaryReader reader = new BinaryReader(stream);
			long length = stream.Length;
			while (stream.Position < length)
			{
				_strings.Add(((int)stream.Position + 13) ^ 17535, reader.ReadString());
			}
		}

		public string Lookup(int id)
		{
			return _strings[id];
		}
	}

	private delegate string StringDecoder(int key);
}
