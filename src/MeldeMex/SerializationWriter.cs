/*
 * Builds XML text by hand in an in-memory StringWriter and hands it out as UTF-8 bytes. Names,
 * attribute values, comments and CDATA are written exactly as given, with no escaping. The caller
 * owns indentation and the pairing of start and end calls.
 */
using System.IO;
using System.Text;

namespace MeldeMex {
	public class SerializationWriter {
		private const string Header = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
		private const string IndentationChars = "    ";
		private const string LineBreakChars = "\n";

		private StringWriter mWriter = null;

		public SerializationWriter() {
			mWriter = new StringWriter();
		}

		public void close() {
			mWriter.Close();
		}

		/// <summary>
		/// Reads the underlying StringBuilder, so it still works after close, as
		/// Serializer.serializePath relies on.
		/// </summary>
		public byte[] getData() {
			return Encoding.UTF8.GetBytes(mWriter.GetStringBuilder().ToString());
		}

		public void writeHeader() {
			mWriter.WriteLine(Header);
		}

		/// <summary>
		/// Leaves the tag open for writeAttribute calls; finish with writeElementEnd for a
		/// self-closing tag or writeElementEndDontClose for one that has children.
		/// </summary>
		public void writeElementStart(string name) {
			mWriter.Write("<" + name);
		}

		public void writeAttribute(string name, string value) {
			mWriter.Write(" " + name + "=\"" + value + "\"");
		}

		public void writeElementEnd() {
			mWriter.WriteLine("/>");
		}

		public void writeElementEndDontClose() {
			mWriter.WriteLine(">");
		}

		public void writeOpeningNode(string name) {
			mWriter.WriteLine("<" + name + ">");
		}

		public void writeClosingNode(string name) {
			mWriter.WriteLine("</" + name + ">");
		}

		public void writeEmptyNode(string name) {
			mWriter.WriteLine("<" + name + "/>");
		}

		public void writeComment(string comment, int indentation) {
			writeIndentation(indentation);
			mWriter.WriteLine("<!-- " + comment + " -->");
		}

		public void writeCData(string name, string cData) {
			mWriter.Write("<" + name +  ">");
			mWriter.Write("<![CDATA[");
			mWriter.Write(cData);
			mWriter.Write("]]>");
			mWriter.WriteLine("</" + name +  ">");
		}
		
		public void writeIndentation(int indentation) {
			for(int i = 0; i < indentation; i++) {
				mWriter.Write(IndentationChars);
			}
		}

		public void writeLineBreak() {
			mWriter.WriteLine("");
		}
	}
}
