/*
 * Serves strings by integer key from an embedded resource, which the shared table reads once into
 * a dictionary when it is initialized. Decode builds the resource name by XORing fixed characters
 * with 98 and its argument.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class Strings
{
	private delegate string StringDecoder(int bm);

	private sealed class ResourceTable
	{
		/// <summary>
		/// Declared before Instance because static initializers run in text order, so the
		/// constructor's call would otherwise find this null.
		/// </summary>
		private static readonly StringDecoder decoder = Decode;

		public static readonly ResourceTable Instance = new ResourceTable();

		private Dictionary<int, string> table;

		private ResourceTable()
		{
			Stream stream = hp.bn(Assembly.GetExecutingAssembly().GetManifestResourceStream(decoder(0)));
			long length = stream.Length;
			BinaryReader binaryReader = new BinaryReader(stream);
			table = new Dictionary<int, string>();
			while (stream.Position < length)
			{
				// The key comes from the position before the read. A string starting at 0 gets
				// (0+30)^9561 = 9543.
				table.Add(((int)stream.Position + 30) ^ 9561, binaryReader.ReadString());
			}
		}

		public string Get(int bn)
		{
			// An unknown key throws KeyNotFoundException.
			return table[bn];
		}
	}

	public static string Lookup(int bi)
	{
		return ResourceTable.Instance.Get(bi);
	}

	public static string Decode(int bj)
	{
		char[] @do = " \u0001\b/".ToCharArray();
		for (int i = @do.Length - 1; i >= 0; i--)
		{
			@do[i] = (char)(@do[i] ^ 98 ^ bj);
		}
		return new string(@do);
	}
}
