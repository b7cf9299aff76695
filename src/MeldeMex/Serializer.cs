/*
 * Writes an object graph as indented XML by reflection, in the layout Deserializer reads back.
 * serialize names the root element after the object's lower-cased type name. serializeObject opens
 * an element, writes each public field through serializeField and closes it, while serializeValue
 * picks the output form by type. Self-serializable values call back into serializeCondensed or
 * serializeData on this instance, and a field's Tooltip or Header becomes an XML comment above it.
 * All output accumulates in one SerializationWriter, read with getData.
 */
namespace MeldeMex {
	using System;
	using System.IO;
	using System.Reflection;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using Object = UnityEngine.Object;
	
	public class Serializer {
		private SerializationWriter mWriter;
		/// <summary>
		/// Comment of the last field written; when consecutive fields both have comments, one blank
		/// line separates them instead of two.
		/// </summary>
		private string mPreviousComment;
		
		/// <summary>
		/// The XML declaration is written at construction, so one instance produces one document.
		/// </summary>
		public Serializer() {
			mWriter = new SerializationWriter();
			mWriter.writeHeader();
		}
		
		/// <summary>
		/// close runs before getData, which still works because the writer keeps its buffer.
		/// </summary>
		public static void serializePath(string path, object serializable) {	
			Serializer serializer = new Serializer();
			serializer.serialize(serializable);
			serializer.close();
			
			File.WriteAllBytes(path, serializer.getData());
		}

		/// <summary>
		/// A state without a property name, such as the default, is replaced by one naming the root
		/// after the type at indentation 0.
		/// </summary>
		public void serialize(object serializable, SerializerState serializerState = new SerializerState()) {
			Type type = serializable.GetType();
			if(serializerState.getPropertyName() == null) {
				serializerState = new SerializerState(Util.camelCaseToLowerCase(type.Name), null, 0);
			}

			serializeObject(serializable, serializerState);
		}

		/// <summary>
		/// Writes one self-closing element with an attribute per public field, turned into text by
		/// BaseTypeUtil.valueToString.
		/// </summary>
		public void serializeCondensed(object serializable, SerializerState serializerState) {
			if(serializable == null) {
				throw new GameException("Trying to serialize null serializable in property: " + serializerState.getPropertyName());
			}
			Type type = serializable.GetType();
			FieldInfo[] fields = type.GetFields();
			mWriter.writeIndentation(serializerState.getIndentation());
			mWriter.writeElementStart(serializerState.getPropertyName());
			for(int i = 0; i < fields.Length; i++) {
				mWriter.writeAttribute(Util.camelCaseToLowerCase(fields[i].Name), 
						 BaseTypeUtil.valueToString(fields[i].GetValue(serializable)));
			}
			
			mWriter.writeElementEnd();
		}

		public void serializeData(byte[] data, SerializerState serializerState) {
			int indentation = serializerState.getIndentation();
			string name = serializerState.getPropertyName();
			mWriter.writeIndentation(indentation);
			mWriter.writeCData(name, Convert.ToBase64String(data));
		}

		public void close() {
			mWriter.close();
		}

		/// <summary>
		/// A null object writes nothing, not even an empty element, so on reading the field keeps
		/// its existing value. The type attribute appears only when the state carries a type name,
		/// which serializeSelfSerializable sets for derived classes.
		/// </summary>
		public void serializeObject(object serializable, SerializerState serializerState) {        
			if(serializable != null) {
				Type type = serializable.GetType();
				mWriter.writeIndentation(serializerState.getIndentation());
				mWriter.writeElementStart(serializerState.getPropertyName());

				if(serializerState.getPropertyTypeName() != null) {
					mWriter.writeAttribute("type", serializerState.getPropertyTypeName());
				}
				mWriter.writeElementEndDontClose();
				FieldInfo[] fields = type.GetFields();
				for(int i = 0; i < fields.Length; i++) {
					serializeField(serializable, fields[i], serializerState.getIndentation() + 1);
				}
				mWriter.writeIndentation(serializerState.getIndentation());
				mWriter.writeClosingNode(serializerState.getPropertyName());
			}
		}
		
		/// <summary>
		/// A null field value writes no element, but its comment and line breaks still appear.
		/// </summary>
		private void serializeField(object serializable, FieldInfo field, int indentation) {
			string name = Util.camelCaseToLowerCase(field.Name);
			string comment = getComment(field);
			if(comment != null) {
				if(mPreviousComment == null) {
					mWriter.writeLineBreak();
				}
				mWriter.writeComment(comment, indentation);
			}
			object value = field.GetValue(serializable);
			if(value != null) {
				serializeValue(name, field.FieldType, value, indentation);
			}
			
			if(comment != null) {
				mWriter.writeLineBreak();
			}
			mPreviousComment = comment;
		}
		
		/// <summary>
		/// SelfSerializable is tested on the runtime value while the other tests use the declared
		/// type, and arrays reach the IList branch. In the last branch, value types are rejected
		/// and reference types are written as nested objects.
		/// </summary>
		private void serializeValue(string name, Type type, object value, int indentation) {
			if(BaseTypeUtil.isBaseType(type)) {
				serializeBaseType(name, value, indentation);
			}
			else if(BaseTypeUtil.isBaseTypeCollection(type)) {
				serializeBaseTypeArray(name, (IList)value, indentation);
			}
			else if(AssetUtil.isAssetType(type)) {
				serializeAssetType(name, (Object)value, indentation);
			}
			else if(AssetUtil.isAssetTypeArray(type)) {
				serializeAssetTypeArray(name, (IList)value, indentation);
			}
			else if(value is SelfSerializable) {
				serializeSelfSerializable(name, (SelfSerializable)value, indentation);
			}
			else if(typeof(IList).IsAssignableFrom(type)) {
				serializeCollection(name, (IList)value, indentation);
			} else {
				if(type.IsValueType) {
					throw new GameException("Value type is not base type: " + type.Name);
				}
				serializeObject(value, new SerializerState(name, null, indentation));
			}
		}

		private void serializeBaseType(string name, object value, int indentation) {
			mWriter.writeIndentation(indentation);
			BaseTypeUtil.serializeBaseType(mWriter, name, value);
		}

		public void serializeBaseTypeArray(string name, IList values, int indentation) {
			mWriter.writeIndentation(indentation);
			BaseTypeUtil.serializeBaseTypeCollection(mWriter, name, values);
		}

		private void serializeAssetType(string name, Object value, int indentation) {
			mWriter.writeIndentation(indentation);
			AssetUtil.serializeAssetType(mWriter, name, value);
		}
		
		private void serializeAssetTypeArray(string name, IList values, int indentation) {
			mWriter.writeIndentation(indentation);
			AssetUtil.serializeAssetTypeArray(mWriter, name, values);
		}
		
		private void serializeSelfSerializable(string name, SelfSerializable selfSerializable, int indentation) {
			// The full type name goes into the type attribute only for derived classes, so
			// Deserializer.getNodeType can create that subclass.
			selfSerializable.serialize(this, new SerializerState(name, isDerivedType(selfSerializable) ? selfSerializable.GetType().ToString() : null, indentation));
		}

		/// <summary>
		/// Element names come from each item's runtime type with backticks removed, so an item of
		/// type List`1 is named from "List1". Null items are skipped, and an empty list writes one
		/// self-closing element.
		/// </summary>
		public void serializeCollection(string name, IList values, int indentation) {
			if(values.Count > 0) {
				mWriter.writeIndentation(indentation);
				mWriter.writeOpeningNode(name);
				int i = 0;

				foreach(object element in values) {
					if(element != null) {
						Type type = element.GetType();
						string elementName = Util.camelCaseToLowerCase(type.Name.Replace("`", ""));
						serializeValue(elementName, type, element, indentation + 1);
					}
					i++;
				}

				mWriter.writeIndentation(indentation);
				mWriter.writeClosingNode(name);
			
			} else {
				mWriter.writeIndentation(indentation);
				mWriter.writeEmptyNode(name);
			}
		}
		
		/// <summary>
		/// Returns the first Tooltip or Header text found, in the order GetCustomAttributes returns
		/// the attributes.
		/// </summary>
		private static string getComment(FieldInfo field) {
			Attribute[] attributes = Attribute.GetCustomAttributes(field);
			foreach (Attribute attribute in attributes) {
				TooltipAttribute tooltipAttribute = attribute as TooltipAttribute;
				if(tooltipAttribute != null) {
					return tooltipAttribute.tooltip;
				}
				HeaderAttribute headerAttribute = attribute as HeaderAttribute;
				if(headerAttribute != null) {
					return headerAttribute.header;
				}
			}
			return null;
		}

		public byte[] getData() {
			return mWriter.getData();
		}

		/// <summary>
		/// A class that implements SelfSerializable directly on top of object counts as not derived
		/// and gets no type attribute.
		/// </summary>
		private static bool isDerivedType(SelfSerializable selfSerializable) {
			return (selfSerializable.GetType().BaseType != typeof(System.Object));
		}
	}
}
