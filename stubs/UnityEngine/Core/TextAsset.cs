// Stand-in for UnityEngine's TextAsset: the raw bytes of a text or binary resource file.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] mBytes;

		internal TextAsset(byte[] bytes) { mBytes = bytes; }

		public byte[] bytes => mBytes;
		public string text => Encoding.UTF8.GetString(mBytes);
	}
}
