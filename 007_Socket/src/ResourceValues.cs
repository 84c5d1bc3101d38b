using System;
using System.IO;
using System.Reflection;

internal class ResourceValues
{
	public static int GetInt(int index)
	{
		return ResourceTable.Instance.Ints[index];
	}

	public static long GetLong(int index)
	{
		return ResourceTable.Instance.Longs[index];
	}

	public static float GetFloat(int index)
	{
		return ResourceTable.Instance.Floats[index];
	}

	public static double GetDouble(int index)
	{
		return ResourceTable.Instance.Doubles[index];
	}

	public static Array DeserializeArray(byte[] bytes)
	{
		using (MemoryStream memoryStream = Decompressor.Decompress(new MemoryStream(bytes)))
		{
			return ResourceTable.ReadArray(memoryStream);
		}
	}

	public static string GetResourceName()
	{
		char[] chars = new char[]
		{
			'֡',
			'Ӡ',
			'֦',
			'ޫ',
			'ӥ',
			'֨',
			'ӡ',
			'Ө',
			'ӱ',
			'Ӧ',
			'֡',
			'ר',
			'ݥ',
			'ݥ',
			'֨',
			'֦',
			'ޥ',
			'ֱ',
			'֧',
			'֨',
			'֦',
			'ݬ',
			'ר',
			'ݪ',
			'֨'
		};

		for (int i = chars.Length - 1; i >= 0; i--)
		{
			chars[i] = (char)(chars[i] ^ 114);
		}
		return new string(chars);
	}

	private sealed class ResourceTable
	{
		private static readonly ResourceNameProvider NameProvider;

		public static readonly ResourceTable Instance;

		internal int[] Ints;

		internal long[] Longs;

		internal float[] Floats;

		internal double[] Doubles;

		static ResourceTable()
		{
			NameProvider = new ResourceNameProvider(GetResourceName);
			Instance = new ResourceTable();
		}

		private ResourceTable()
		{
			MemoryStream stream = Decompressor.Decompress(typeof(ResourceTable).GetTypeInfo().Assembly.GetManifestResourceStream(NameProvider()));
			this.LoadValues(stream);
		}

		private void LoadValues(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);

			int count = reader.ReadInt32() ^ 1291862867;
			if (count > 0)
			{
				Ints = new int[count];
				while ((count = count - 1) >= 0)
				{
					Ints[count] = reader.ReadInt32() ^ 32295719;
				}
			}

			count = reader.ReadInt32() ^ 1246693662;
			if (count > 0)
			{
				Longs = new long[count];
				while ((count = count - 1) >= 0)
				{
					Longs[count] = reader.ReadInt64() ^ 2032501902;
				}
			}

			count = reader.ReadInt32() ^ 628999680;
			if (count > 0)
			{
				Floats = new float[count];
				while ((count = count - 1) >= 0)
				{
					Floats[count] = reader.ReadSingle();
				}
			}

			count = reader.ReadInt32() ^ 1061811049;
			if (count > 0)
			{
				Doubles = new double[count];
				while ((count = count - 1) >= 0)
				{
					Doubles[count] = reader.ReadDouble();
				}
			}
		}

		internal static Array ReadArray(MemoryStream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			string typeName = reader.ReadString();
			int length = reader.ReadInt32() ^ 145227201;
			byte kind = reader.ReadByte();
			Type elementType = Type.GetType(typeName, true);

			if (kind == 1)
			{
				byte[] bytes = new byte[length];
				reader.Read(bytes, 0, length);
				return bytes;
			}

			if (kind == 2)
			{
				return reader.ReadChars(length);
			}

			Array array = Array.CreateInstance(elementType, length);
			ReadElements(kind, array, length, reader);
			return array;
		}

		private static void ReadElements(byte kind, Array array, int length, BinaryReader reader)
		{
			for (int i = 0; i < length; i++)
			{
				object value;
				switch (kind)
				{
					case 3:
						value = reader.ReadBoolean();
						break;
					case 4:
						value = reader.ReadDouble();
						break;
					case 5:
						value = reader.ReadInt16();
						break;
					case 6:
						value = reader.ReadInt32();
						break;
					case 7:
						value = reader.ReadInt64();
						break;
					case 8:
						value = reader.ReadSByte();
						break;
					case 9:
						value = reader.ReadSingle();
						break;
					case 10:
						value = reader.ReadUInt16();
						break;
					case 11:
						value = reader.ReadUInt32();
						break;
					case 12:
						value = reader.ReadUInt64();
						break;
					case 13:
						value = reader.ReadDecimal();
						break;
					default:
						throw new InvalidOperationException();
				}
				array.SetValue(value, i);
			}
		}
	}

	private delegate string ResourceNameProvider();
}
