// Stand-in for the engine's Unity.IO.Compression: hands on to System.IO.Compression.
using System.IO;

namespace Unity.IO.Compression
{
	public enum CompressionMode
	{
		Decompress = System.IO.Compression.CompressionMode.Decompress,
		Compress = System.IO.Compression.CompressionMode.Compress
	}

	public class DeflateStream : System.IO.Compression.DeflateStream
	{
		public DeflateStream(Stream stream, CompressionMode mode)
			: base(stream, (System.IO.Compression.CompressionMode)mode)
		{
		}
	}
}
