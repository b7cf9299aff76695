using System.IO;
using System.IO.Compression;

namespace MeldeMex {
	/// <summary>
	/// Stores bytes as gzip data behind a 4-byte uncompressed-length prefix, written as Base64
	/// CDATA.
	/// </summary>
	public class SerializableData : SelfSerializable {  
		private byte[] mData;

		public SerializableData() {}
		
		public SerializableData(byte[] data) {
			mData = data;
		}
	    
		public void serialize(Serializer serializer, SerializerState serializerState) {
			serializer.serializeData(compress(mData), serializerState);
		}
	    
		public void deserialize(Deserializer deserializer, DeserializerState deserializerState) {
			mData = decompress(deserializer.deserializeData(deserializerState));
		}

		public byte[] getData() {
			return mData;
		}
		
		public static byte[] compress(byte[] buffer) {
			MemoryStream memoryStream = new MemoryStream();
			// leaveOpen keeps memoryStream usable after Close, which flushes the gzip footer that
			// must be complete before reading.
			GZipStream zipStream = new GZipStream(memoryStream, CompressionMode.Compress, true);
			zipStream.Write(buffer, 0, buffer.Length);
			zipStream.Close();
			
			// set position to the beginning of the stream
			memoryStream.Position = 0;
			
			// copy stream to byte array
			byte[] compressedData = new byte[memoryStream.Length];
			memoryStream.Read(compressedData, 0, compressedData.Length);
			
			// add 4 bytes to the beginning of the data, so we know expected
			// size on deserialization
			byte[] contents = new byte[compressedData.Length + 4];
			System.Buffer.BlockCopy(compressedData, 0, contents, 4, compressedData.Length);
			// The prefix uses machine byte order. A 1000-byte input gives prefix 1000 followed by
			// the gzip bytes.
			System.Buffer.BlockCopy(System.BitConverter.GetBytes(buffer.Length), 0, contents, 0, 4);
			
			return contents;
		}
		
		public static byte[] decompress(byte[] gzBuffer) {
			MemoryStream memoryStream = new MemoryStream();
			
			// get the first four bytes, containing the expected size
			int size = System.BitConverter.ToInt32(gzBuffer, 0);
			
			// write gzip data to stream
			memoryStream.Write(gzBuffer, 4, gzBuffer.Length - 4);
			// The buffer is sized from the prefix. If the stream ends early, the remaining bytes
			// stay zero.
			byte[] buffer = new byte[size];
			// position to beginning of stream
			memoryStream.Position = 0;
			
			// process stream
			GZipStream zipStream = new GZipStream(memoryStream, CompressionMode.Decompress);
			int offset = 0;
			int read;
			while(offset < buffer.Length && (read = zipStream.Read(buffer, offset, buffer.Length - offset)) > 0) {
				offset += read;
			}
			return buffer;
		}
	}
}
