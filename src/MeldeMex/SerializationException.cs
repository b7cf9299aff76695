/*
 * Exception carrying the source path, whose Message puts that path and the detail text on two
 * lines.
 */
using System;

namespace MeldeMex {
	public class SerializationException : Exception {
		private string mPath;
		private string mMessage;
		
		public SerializationException(string path, string message) {
			mPath = path;
			mMessage = message;
		}
		
		public override string Message {
			get {
				return ("Error at path: " + mPath + "\n" + mMessage);
			}
		}
	}
}
