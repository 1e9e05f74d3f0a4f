// Stand-in for the lz4net library's LZ4Stream: compresses and decompresses for real through the served K4os.Compression.LZ4.Streams (LZ4 frame format).
using System;
using System.IO;
using System.IO.Compression;
using K4os.Compression.LZ4;
using K4os.Compression.LZ4.Streams;

namespace LZ4
{
	public enum LZ4StreamMode
	{
		Compress,
		Decompress
	}

	[Flags]
	public enum LZ4StreamFlags
	{
		None = 0,
		InteractiveRead = 1,
		HighCompression = 2,
		IsolateInnerStream = 4,
		Default = None
	}

	public class LZ4Stream : Stream
	{
		private readonly Stream _innerStream;
		private readonly bool _compress;
		private readonly LZ4StreamFlags _flags;
		private readonly int _blockSize;
		private Stream _frame;

		public LZ4Stream(Stream innerStream, CompressionMode compressionMode, LZ4StreamFlags flags = LZ4StreamFlags.Default, int blockSize = 1024 * 1024)
			: this(innerStream, compressionMode == CompressionMode.Compress ? LZ4StreamMode.Compress : LZ4StreamMode.Decompress, flags, blockSize)
		{
		}

		/// <summary>
		/// The stream reads and writes the LZ4 frame format, which lz4net's own LZ4Stream does not
		/// use: that library writes a chunked format of its own, so data written by one cannot be
		/// read by the other.
		/// </summary>
		public LZ4Stream(Stream innerStream, LZ4StreamMode compressionMode, LZ4StreamFlags flags = LZ4StreamFlags.Default, int blockSize = 1024 * 1024)
		{
			_innerStream = innerStream;
			_compress = compressionMode == LZ4StreamMode.Compress;
			_flags = flags;
			_blockSize = blockSize;
		}

		// The frame is opened on first read or write, so an unused stream writes and reads nothing.
		private Stream Frame => _frame ??= _compress
			? K4os.Compression.LZ4.Streams.LZ4Stream.Encode(_innerStream, new LZ4EncoderSettings
			{
				BlockSize = _blockSize,
				CompressionLevel = (_flags & LZ4StreamFlags.HighCompression) != 0 ? LZ4Level.L09_HC : LZ4Level.L00_FAST
			}, true)
			: K4os.Compression.LZ4.Streams.LZ4Stream.Decode(_innerStream, null, true, (_flags & LZ4StreamFlags.InteractiveRead) != 0);

		public override bool CanRead => !_compress;
		public override bool CanSeek => false;
		public override bool CanWrite => _compress;
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

		public override int Read(byte[] buffer, int offset, int count) => Frame.Read(buffer, offset, count);
		public override void Write(byte[] buffer, int offset, int count) => Frame.Write(buffer, offset, count);
		public override void Flush() => _frame?.Flush();
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_frame?.Dispose();
				if ((_flags & LZ4StreamFlags.IsolateInnerStream) == 0)
					_innerStream.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
