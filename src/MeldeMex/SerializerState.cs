/*
 * Value passed down while serializing, carrying the element name, an optional type attribute value
 * and the indentation depth. Its default has a null name, which serialize replaces.
 */
namespace MeldeMex {
	public struct SerializerState {
		private string mPropertyName;
		private string mPropertyTypeName;
		private int mIndentation;
		
		public SerializerState(string propertyName, string propertyTypeName, int indentation) {
			mPropertyName = propertyName;
			mPropertyTypeName = propertyTypeName;
			mIndentation = indentation;
		}

		public string getPropertyName() {
			return mPropertyName;
		}

		public string getPropertyTypeName() {
			return mPropertyTypeName;
		}

		public int getIndentation() {
			return mIndentation;
		}
	}
}
