using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace Quizly.Extensions.UnityEngine
{
	/// <summary>
	/// Response helpers for WWW.
	/// </summary>
	public static class WWWExtensions
	{
		/// <summary>
		/// The UTF-8 text of the response, unzipped first when it is gzip.
		/// </summary>
		public static string UncompressString(this WWW www)
		{
			return UncompressString(www.bytes);
		}

		/// <summary>
		/// The UTF-8 text of the bytes, unzipped first when they start with the gzip magic number.
		/// </summary>
		public static string UncompressString(byte[] bytes)
		{
			if (bytes.Length < 2 || bytes[0] != 0x1f || bytes[1] != 0x8b)
			{
				return Encoding.UTF8.GetString(bytes);
			}
			using (GZipStream gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
			using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
