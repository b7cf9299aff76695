/*
 * Fills an existing object graph from XML by reflection. The text comes from given bytes, a file
 * on disk or a Unity text resource; it is decompressed, optionally cut by one named node, parsed,
 * and cached until close. deserialize starts at the state's node or the root, and
 * deserializeObject walks every public field, looking for a child element under the lower-cased
 * name first and an attribute second. deserializeField routes each field by type to base-type,
 * asset, self-serializable, array, list, dictionary or nested-object handling. Self-serializable
 * values call back into deserializeCondensed or deserializeData on the same instance.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MeldeMex {
	public class Deserializer {	
		/// <summary>
		/// Bytes from the second constructor; when null, loadXmlDocument reads from mPath instead.
		/// </summary>
		private byte[] mData;
		/// <summary>
		/// Serves both as the load location and as the path reported in the SerializationExceptions
		/// thrown here.
		/// </summary>
		private string mPath;
		/// <summary>
		/// Name of an element whose span is cut from the text before parsing; null keeps the text
		/// whole.
		/// </summary>
		private string mStripNode;
		/// <summary>
		/// Parsed once by deserialize and reused, so repeated calls with different start nodes
		/// share one load; close drops it.
		/// </summary>
		private XmlDocument mDocument;
		/// <summary>
		/// Ids registered through registerType, checked by getNodeType before Type.GetType; a type
		/// found here is returned without the assignability test that Type.GetType results get.
		/// </summary>
		private Dictionary<string, Type> mTypes = new Dictionary<string, Type>();
		

		/// <summary>
		/// Throws GameException unless the current culture uses '.' as decimal separator; nothing
		/// is read yet, because the document loads on the first deserialize.
		/// </summary>
		public Deserializer (string path, string stripNode = null) {
			if(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator != ".") {
				throw new GameException("Current culture has to have a dot as decimal separator, otherwise derialization will fail");
			}
			mPath = path;
			mStripNode = stripNode;
		}
		
		/// <summary>
		/// Same culture rule; with non-null data the path only labels errors, with null data
		/// loading falls back to it.
		/// </summary>
		public Deserializer (byte[] data, string path, string stripNode = null) {	
			if(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator != ".") {
				throw new GameException("Current culture has to have a dot as decimal separator, otherwise derialization will fail");
			}	
			mData = data;
			mPath = path;
			mStripNode = stripNode;
		}

		/// <summary>
		/// One-shot helper that loads from path, fills serializable and then calls close, so the
		/// parsed document is released.
		/// </summary>
		public static void deserializePath(string path, object serializable, DeserializerState deserializerState = new DeserializerState()) {	
			Deserializer deserializer = new Deserializer(path);
			deserializer.deserialize(serializable, deserializerState);
			deserializer.close();
		}
		
		/// <summary>
		/// Same as deserializePath but from bytes in memory; id labels any error.
		/// </summary>
		public static void deserializeData(byte[] data, string id, object serializable, DeserializerState deserializerState = new DeserializerState()) {	
			Deserializer deserializer = new Deserializer(data, id);
			deserializer.deserialize(serializable, deserializerState);
			deserializer.close();
		}
		
		/// <summary>
		/// ValidationException, XmlException and ConversionException are rewrapped as
		/// SerializationException carrying mPath, while other exceptions pass through unchanged,
		/// including the SerializationException that loading throws when no file or resource is
		/// found.
		/// </summary>
		public void deserialize(object serializable, DeserializerState deserializerState = new DeserializerState()) {
			try {
				if(mDocument == null) {
					mDocument = loadXmlDocument(mData, mPath, mStripNode);
				}

				XmlNode node = deserializerState.getNode();
				if(node == null) {
					node = mDocument.DocumentElement;
				}

				deserializeObject(serializable, node);
			} catch(ValidationException exception) {
				throw new SerializationException(mPath, exception.Message);
			} catch(XmlException exception) {
				throw new SerializationException(mPath, exception.Message);
			} catch(ConversionException exception) {
				throw new SerializationException(mPath, exception.Message);
			}
		}

		/// <summary>
		/// Reads the attribute-only form written by Serializer.serializeCondensed: each public
		/// field maps to an attribute of the state's node under its lower-cased name, and a missing
		/// attribute leaves that field as it was. It reads only the node in the state, so that node
		/// must be set.
		/// </summary>
		public void deserializeCondensed(object serializable, DeserializerState deserializerState = new DeserializerState()) {
			XmlNode node = deserializerState.getNode();
			Type type = serializable.GetType();
			FieldInfo[] fields = type.GetFields();
			for(int i = 0; i < fields.Length; i++) {
				string attributeName = Util.camelCaseToLowerCase(fields[i].Name);
				XmlAttribute attribute = node.Attributes[attributeName];
				if(attribute != null) {
					object value = BaseTypeUtil.stringToValue(fields[i].FieldType, attribute.Value);
					fields[i].SetValue(serializable, value);
				}
			}
		}
		
		/// <summary>
		/// Counterpart of Serializer.serializeData: the node's first child must be the CDATA
		/// section holding Base64 text. SerializationWriter.writeCData puts the CDATA directly
		/// after the opening tag, and this index relies on that.
		/// </summary>
		public byte[] deserializeData(DeserializerState deserializerState) {
			XmlCDataSection cData = (XmlCDataSection)deserializerState.getNode().ChildNodes[0];
			return Convert.FromBase64String(cData.Data);
		}

		/// <summary>
		/// Only drops the cached document; a later deserialize on the same instance loads it again.
		/// </summary>
		public void close() {
			mDocument = null;
		}

		/// <summary>
		/// Returns the "path" attribute of each direct child element of an index resource, in
		/// document order. It loads through ResourceUtil.load rather than loadXmlDocument, so no
		/// disk lookup, decompression or node stripping applies.
		/// </summary>
		public static List<string> getPathList(string path) {
			List<string> pathList = new List<string>();
			
			XmlDocument document = new XmlDocument();
			// A null resolver stops the parser from fetching external entities or DTDs.
			document.XmlResolver = null;
			document.LoadXml(ResourceUtil.load<TextAsset>(path).text);
			XmlElement documentElement = document.DocumentElement;
			foreach(XmlNode node in documentElement.ChildNodes) {
				if(node is XmlElement) {
					pathList.Add(node.Attributes["path"].Value);
				}
			}
			return pathList;
		}

		/// <summary>
		/// Loads the whole document the way deserialize does, without stripping, and returns its
		/// root; parse errors become SerializationException with the path.
		/// </summary>
		public static XmlElement getDocumentElement(string path) {
			try {
				XmlDocument document = loadXmlDocument(null, path);
				return document.DocumentElement;
			} catch(XmlException exception) {
				throw new SerializationException(path, exception.Message);
			}
		}

		/// <summary>
		/// Checks the same two sources that loadXmlDocument tries, in the same order.
		/// </summary>
		public static bool pathExists(string path) {
			return File.Exists(path) || Resources.Load<TextAsset>(path) != null;
		}
		
		/// <summary>
		/// Source order is the given bytes, then a file on disk, then a Resources TextAsset, with
		/// SerializationException when neither file nor resource exists.
		/// </summary>
		private static XmlDocument loadXmlDocument(byte[] data, string path, string stripNode = null) {
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;

			if(data == null) {
				if(File.Exists(path)) {
					data = File.ReadAllBytes(path);
				}
				else {
					TextAsset file = Resources.Load<TextAsset>(path);
					if(file == null) {
						throw new SerializationException(path, "Could not find file or resource");
					}
					data = file.bytes;
				}
			}
			
			// Every source goes through Util.decompressData, including bytes supplied by the
			// caller.
			data = Util.decompressData(data);
			string text = System.Text.Encoding.UTF8.GetString(data);

			// When stripping cannot find both tags, the text is treated as corrupt.
			if(stripNode != null) {
				text = removeNode(text, stripNode);
				if(text == null) {
					throw new SerializationException(path, "Corrupted file");
				}
			}

			document.LoadXml(text);
			return document;
		}

		/// <summary>
		/// Cuts from the first opening tag to just past the last closing tag. For example, with
		/// stripNode "sig" and "&lt;/sig&gt;" found at index 40, end becomes 40 + 3 + 3 = 46,
		/// because "&lt;/" and "&gt;" add three characters to the name. Returns null if either tag
		/// is absent.
		/// </summary>
		private static string removeNode(string text, string stripNode) {
			int start = text.IndexOf("<" + stripNode + ">");
			int end = text.LastIndexOf("</" + stripNode + ">");
			if(start == -1 || end == -1) {
				return null;
			}
			end += stripNode.Length + 3;
			return text.Substring(0, start - 1) + text.Substring(end);
		}

		/// <summary>
		/// A field with neither a child element nor an attribute keeps its current value, so
		/// callers can pre-fill defaults.
		/// </summary>
		public void deserializeObject(object serializable, XmlNode node) {
			Type type = serializable.GetType();
			FieldInfo[] fields = type.GetFields();
			for(int i = 0; i < fields.Length; i++) {
				deserializeField(serializable, fields[i], node);
			}
		}
		
		/// <summary>
		/// The element form wins over the attribute form. The type tests run in order, so a type
		/// that fits several branches takes the first one; for example, arrays also implement IList
		/// but reach the array branch first.
		/// </summary>
		private void deserializeField(object serializable, FieldInfo field, XmlNode node) { 
			string name = Util.camelCaseToLowerCase(field.Name);
			// The indexer returns the first child element with this name, so later duplicates are
			// ignored.
			XmlNode propertyNode = node[name];
			Type type = field.FieldType;
			if(propertyNode != null) {
				if(BaseTypeUtil.isBaseType(type) || type.IsEnum) {
					deserializeBaseType(propertyNode, serializable, field);
				}
				else if(BaseTypeUtil.isBaseTypeCollection(type)) {
					deserializeBaseTypeCollection(propertyNode, serializable, field);
				}
				else if(AssetUtil.isAssetType(type)) {
					deserializeAsset(propertyNode, serializable, field);
				}
				else if(AssetUtil.isAssetTypeArray(type)) {
					deserializeAssetArray(propertyNode, serializable, field);
				}
				else if(typeof(SelfSerializable).IsAssignableFrom(type)) {
					deserializeSelfSerializable(propertyNode, serializable, field);
				}
				else if(type.IsArray) {
					deserializeArray(propertyNode, serializable, field);
				}
 				else if(typeof(IList).IsAssignableFrom(type)) {
					deserializeList(propertyNode, serializable, field);
				}
				else if(typeof(IDictionary).IsAssignableFrom(type)) {
					deserializeDictionary(propertyNode, serializable, field);
				} else {
					// A plain object already held by the field is filled in place; otherwise a new
					// instance from the parameterless constructor is stored first.
					object value = field.GetValue(serializable);
					if(value == null) {																	
						value = Activator.CreateInstance(type);
						field.SetValue(serializable, value);
					}

					deserializeObject(value, propertyNode);
				}
			}
			else {
				XmlAttribute attribute = node.Attributes[name];
				if(attribute != null) {
					// In attribute form, arrays come from a single string parsed by
					// stringToValueCollection.
					if(type.IsArray) {
						field.SetValue(serializable, BaseTypeUtil.stringToValueCollection(type, attribute.Value));
					}
					else {
						field.SetValue(serializable, BaseTypeUtil.stringToValue(type, attribute.Value));
					}
				}
			}
		}

		/// <summary>
		/// A null from BaseTypeUtil counts as failure, so a base-type field cannot be set to null
		/// from a node.
		/// </summary>
		private void deserializeBaseType(XmlNode node, object serializable, FieldInfo field) {
			object value = BaseTypeUtil.deserializeBaseType(node, field.FieldType);
			if(value == null) {
				throw new SerializationException(mPath, "Could not deserialize base type in node: " + node.Name);
			}
			field.SetValue(serializable, value);
		}
		
		private void deserializeBaseTypeCollection(XmlNode node, object serializable, FieldInfo field) {
			IList value = BaseTypeUtil.deserializeBaseTypeCollection(node, field.FieldType);
			if(value == null) {
				throw new SerializationException(mPath, "Could not deserialize base type collection in node: " + node.Name);
			}
			field.SetValue(serializable, value);
		}
		
		/// <summary>
		/// Unlike the other handlers, a null asset is stored without an error.
		/// </summary>
		private void deserializeAsset(XmlNode node, object serializable, FieldInfo field) {
			Object value = AssetUtil.deserializeAsset(node);
			field.SetValue(serializable, value);
		}
		
		private void deserializeAssetArray(XmlNode node, object serializable, FieldInfo field) {
			Array value = AssetUtil.deserializeAssetArray(node, field.FieldType);
			if(value == null) {
				throw new SerializationException(mPath, "Could not deserialize asset array in node: " + node.Name);
			}
			field.SetValue(serializable, value);
		}
		
		/// <summary>
		/// The node's type attribute picks a subclass only when the field is null; an existing
		/// instance is reused and keeps its own type.
		/// </summary>
		private void deserializeSelfSerializable(XmlNode node, object serializable, FieldInfo field) {
			Type type = getNodeType(node, field.FieldType);
			SelfSerializable value = (SelfSerializable)field.GetValue(serializable);
			if(value == null) {
				value = (SelfSerializable)Activator.CreateInstance(type);
				field.SetValue(serializable, value);
			}
			value.deserialize(this, new DeserializerState(node));
		}

		/// <summary>
		/// Makes two passes over the children. The first counts element nodes to size the array,
		/// skipping text and comments; the second creates one instance per element, so the element
		/// type must be a reference type for the object[] cast.
		/// </summary>
		private void deserializeArray(XmlNode node, object serializable, FieldInfo field) {
			int size = 0;
			foreach(XmlNode child in node.ChildNodes) {
				if(child.NodeType == XmlNodeType.Element) {
					size++;
				}
			}
			
			object[] value = (object[])Activator.CreateInstance(field.FieldType, new object[]{ size });
			int index = 0;
			foreach(XmlNode child in node.ChildNodes) {
				if(child.NodeType == XmlNodeType.Element) {
					value[index] = Activator.CreateInstance(getNodeType(child, field.FieldType.GetElementType()));
					deserializeCollectionElement(value[index], child);
					index++;
				}
			}

			field.SetValue(serializable, value);
		}
		
		/// <summary>
		/// Reuses an existing list and its items: the n-th element node fills the n-th item, and
		/// items are added only past the current count. With 3 items and 5 child elements, items 0
		/// to 2 are updated and two are appended; with 2 child elements, item 2 stays untouched.
		/// </summary>
		private void deserializeList(XmlNode node, object serializable, FieldInfo field) {
			IList value = (IList)field.GetValue(serializable);
			if(value == null) {
				value = (IList)Activator.CreateInstance(field.FieldType);
				field.SetValue(serializable, value);
			}
			
			int index = 0;
			foreach(XmlNode child in node.ChildNodes) {
				if(child is XmlElement) {
					// getNodeType runs for every child, but for a reused item its result only
					// validates the type attribute and is not applied.
					Type type = getNodeType(child, value.GetType().GetGenericArguments()[0]);
					if(index >= value.Count) {
						value.Add(Activator.CreateInstance(type));
					}
					deserializeCollectionElement(value[index], child);
					index++;
				}
			}
		}
		
		private void deserializeDictionary(XmlNode node, object serializable, FieldInfo field) {
			// Builds a new dictionary each time: each child element's name becomes a key and its
			// "value" attribute the value, both as strings, and a repeated name makes Add throw.
			IDictionary value = (IDictionary)Activator.CreateInstance(field.FieldType);
			
			foreach(XmlNode child in node.ChildNodes) {
				if(child is XmlElement) {
					value.Add(child.Name, child.Attributes["value"].Value);
				}
			}
			
			field.SetValue(serializable, value);
		}

		/// <summary>
		/// Shared by arrays and lists, so items take the same SelfSerializable or reflection path
		/// as fields.
		/// </summary>
		private void deserializeCollectionElement(object element, XmlNode elementNode) {
			if(element is SelfSerializable) {
				((SelfSerializable)element).deserialize(this, new DeserializerState(elementNode));
			} else {
				deserializeObject(element, elementNode);
			}
		}

		/// <summary>
		/// Without a type attribute, defaultType is returned; a node with no attribute collection,
		/// such as a text node, yields null.
		/// </summary>
		private Type getNodeType(XmlNode node, Type defaultType) {
			Type type = null;
			if(node.Attributes != null) {
				XmlAttribute attribute = node.Attributes["type"];
				if(attribute != null) {
					if(!mTypes.TryGetValue(attribute.Value, out type)) {
						type = Type.GetType(attribute.Value);
						if(type != null && !defaultType.IsAssignableFrom(type)) {
							throw new GameException("Type '" + attribute.Value + "' is not assignable to '" + defaultType + "'");
						}
					}
					if(type == null) {
						throw new GameException("Could not find type: '" + attribute.Value + "'");
					}
				} else {
					type = defaultType;
				}
			}
			return type;
		}

		/// <summary>
		/// Must run before deserialize for ids to be found; registering the same id twice throws
		/// from Dictionary.Add.
		/// </summary>
		public void registerType<T>(string id) {
			mTypes.Add(id, typeof(T));
		}
	}
}
