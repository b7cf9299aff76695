/*
 * Converts primitive-like values to and from text stored in XML attributes: numbers, strings,
 * Unity vectors, colors and quaternions, enums, FloatRange, Vector2i and StringSerializable types.
 * Single values go in a "value" attribute, while arrays and generic lists become one
 * space-separated "values" attribute. valueToString and stringToValue are the paired codecs that
 * the other methods route through, so every format one writes must be parsed by the other.
 */
using System;
using System.Xml;

using System.Collections;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using UnityEngine;
using System.Collections.Generic;

namespace MeldeMex {
public static class BaseTypeUtil {
    /// <summary>
    /// Types are compared exactly. isBaseType also accepts any enum and any type implementing
    /// StringSerializable.
    /// </summary>
    private static readonly Type[] BaseTypes = {
        typeof(bool), typeof(int), typeof(float), typeof(double), typeof(string),
        typeof(Vector2), typeof(Vector3),
        typeof(Vector2i),
        typeof(Quaternion), typeof(Color), typeof(Color32), typeof(FloatRange)
    };

    public static bool isBaseType(Type type) {
        return type.IsEnum || Array.IndexOf(BaseTypes, type) != -1 ||
            typeof(StringSerializable).IsAssignableFrom(type);
    }

    /// <summary>
    /// Uses the same test as isBaseTypeCollection: true for arrays or generic IList types whose
    /// first type argument is a base type.
    /// </summary>
    public static bool isBaseTypeDictionary(Type type) {
        if (type.IsArray && isBaseType(type.GetElementType())) {
            return true;
        } else if (typeof(IList).IsAssignableFrom(type) && 
                type.IsGenericType && isBaseType(type.GetGenericArguments()[0])) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// List&lt;int&gt; and float[] pass. A non-generic ArrayList fails, and so does int[][], since
    /// int[] is not itself a base type.
    /// </summary>
    public static bool isBaseTypeCollection(Type type) {
        if (type.IsArray && isBaseType(type.GetElementType())) {
            return true;
        } else if (typeof(IList).IsAssignableFrom(type) && 
                type.IsGenericType && isBaseType(type.GetGenericArguments()[0])) {
            return true;
        }
        return false;
    }

    public static void serializeBaseType(SerializationWriter writer, string name, object value) {
        writer.writeElementStart(name);
        writer.writeAttribute("value", valueToString(value));
        writer.writeElementEnd();
    }

    public static void serializeBaseTypeCollection(SerializationWriter writer, string name, IList values) {
        string valueList = "";
        for (int i = 0; i < values.Count - 1; i++) {
            // Elements are separated by spaces, so a string's spaces (and its percent signs) are
            // escaped, and stringToValueCollection unescapes them.
            valueList += elementToString(values[i]) + " ";
        }

        // The last element is appended without a separator, so [1,2,3] writes "1 2 3" and an empty
        // list writes "".
        if (values.Count > 0) {
            valueList += elementToString(values[values.Count - 1]);
        }

        writer.writeElementStart(name);
        writer.writeAttribute( "values", valueList );
        writer.writeElementEnd();
    }

    /// <summary>
    /// Percent is replaced before space so that an original "%20" cannot be mistaken for an escape:
    /// "a b%" becomes "a%20b%25".
    /// </summary>
    private static string elementToString(object value) {
        string text = valueToString(value);
        return value is string ? text.Replace("%", "%25").Replace(" ", "%20") : text;
    }

    public static object deserializeBaseType(XmlNode node, Type type) {
        // Find the value
        XmlAttribute attribute = node.Attributes["value"];
        // A missing attribute yields null rather than a default value, while
        // deserializeBaseTypeCollection throws in the same case.
        if (attribute == null) {
            return null;
        }
        string value = attribute.Value;
        object result = stringToValue(type, value);
        return result;
    }
    
    public static IList deserializeBaseTypeCollection(XmlNode node, Type type) {
        // Find the values
        XmlAttribute attribute = node.Attributes["values"];
        if (attribute == null) {
            throw new Exception("Could not find 'values' attribute in node: " + node.Name);
        }
        return stringToValueCollection(type, attribute.Value);
    }

    public static IList stringToValueCollection(Type type, string value) {
        // Arrays report their element type directly. For generic lists it is null, so the first
        // type argument is used and the list is built via Activator, which needs a parameterless
        // constructor.
        Type elementType = type.GetElementType();
        if (elementType == null) {
            // A generic list
            elementType = type.GetGenericArguments()[0];
        }

        // An empty string would split into one empty element, so it maps to zero elements instead.
        string[] values = value.Length > 0 ? value.Split(' ') : new string[] {};
        if (elementType == typeof(string)) {
            for (int i = 0; i < values.Length; i++) {
                // Decodes the escapes added by elementToString. Since every percent sign was
                // escaped on write, "a%20b%25" returns to "a b%".
                values[i] = Uri.UnescapeDataString(values[i]);
            }
        }
        IList result = null;

        if (type.IsArray) {
            result = Array.CreateInstance(elementType, values.Length);
            if (value.Length > 0) {
                for (int i = 0; i < values.Length; i++) {
                    result[i] = stringToValue(elementType, values[i]);
                }
            }
        } else {
            result = (IList) Activator.CreateInstance(type);
            if (value.Length > 0) {
                for (int i = 0; i < values.Length; i++) {
                    result.Add(stringToValue(elementType, values[i]));
                }
            }
        }
        return result;
    }

    public static string valueToString(object value) {
        // Expects a non-null value. Color is stored as 0 to 255 bytes via Color32, so
        // Color(1,0,0,1) writes "255,0,0,255" and reads back only in steps of 1/255.
        if (value.GetType() == typeof(Color)) {
			Color32 instance = (Color32) (Color) value;
            return instance.r + "," + instance.g + "," + instance.b + "," + instance.a;
        } else if (value.GetType() == typeof(Color32)) {
            Color32 instance = (Color32) value;
            return instance.r + "," + instance.g + "," + instance.b + "," + instance.a;
        } else if (value.GetType() == typeof(Vector2)) {
            Vector2 instance = (Vector2) value;
            return instance.x + "," + instance.y;
        } else if (value.GetType() == typeof(Vector3)) {
            Vector3 instance = (Vector3) value;
            return instance.x + "," + instance.y + "," + instance.z;
        } else if (value.GetType() == typeof(Vector2i)) {
            Vector2i instance = (Vector2i) value;
            return instance.x + "," + instance.y;
        } else if (value.GetType() == typeof(Quaternion)) {
            Quaternion instance = (Quaternion) value;
            return instance.x + "," + instance.y + "," + instance.z + "," + instance.w;
        } else if (value.GetType() == typeof(FloatRange)) {
            FloatRange instance = (FloatRange) value;
            return instance.Min + "," + instance.Max;
        } else if (typeof(StringSerializable).IsAssignableFrom (value.GetType ())) {
            StringSerializable ss = (StringSerializable)value;
            return ss.toString ();
        } else {
            return value.ToString();
        }
    }

    public static object stringToValue(Type type, string value) {
        if (type == typeof(Vector2)) {
            string[] values = value.Split(',');
            float x = float.Parse(values[0]);
            float y = float.Parse(values[1]);
            return new Vector2(x, y);
        } else if (type == typeof(Vector3)) {
            string[] values = value.Split(',');
            // Vector3 checks the part count up front and reports a ConversionException. The other
            // comma formats index the split parts directly.
            if (values.Length < 3) {
                throw new ConversionException(typeof(Vector3), value);
            }
            float x = float.Parse(values[0]);
            float y = float.Parse(values[1]);
            float z = float.Parse(values[2]);
            return new Vector3(x, y, z);
        } else if (type == typeof(Vector2i)) {
            string[] values = value.Split(',');
            int x = int.Parse(values[0]);
            int y = int.Parse(values[1]);
            return new Vector2i(x, y);
        } else if (type == typeof(Quaternion)) {
            string[] values = value.Split(',');
            float x = float.Parse(values[0]);
            float y = float.Parse(values[1]);
            float z = float.Parse(values[2]);
            float w = float.Parse(values[3]);
            return new Quaternion(x, y, z, w);
        } else if (type == typeof(Color)) {
            // Extracting from hex
            if (value[0] == '#') {
                Color c = new Color();
                if (!ColorUtility.TryParseHtmlString(value, out c)) {
                    throw new ConversionException(typeof(Color), value);
                }
                return c;
            } else {
                string[] values = value.Split(',');
                byte b_r = byte.Parse(values[0]);
                byte b_g = byte.Parse(values[1]);
                byte b_b = byte.Parse(values[2]);
                byte b_a = values.Length > 3 ? byte.Parse(values[3]) : (byte)255;
                Color32 b = new Color32(b_r, b_g, b_b, b_a);
                Color32 g = b;
                return (Color) g;
            }
        } else if (type == typeof(Color32)) {
            // Extracting from hex
            if (value[0] == '#') {
                Color c = new Color();
                if (!ColorUtility.TryParseHtmlString(value, out c)) {
                    throw new ConversionException(typeof(Color), value);
                }
                return (Color32) c;
            } else {
                string[] values = value.Split(',');
                byte r = byte.Parse(values[0]);
                byte g = byte.Parse(values[1]);
                byte b = byte.Parse(values[2]);
                byte a = values.Length > 3 ? byte.Parse(values[3]) : (byte)255;
                return new Color32(r, g, b, a);
            }
        } else if (type == typeof(FloatRange)) {
            string[] values = value.Split(',');
            float min = float.Parse(values[0]);
            float max = float.Parse(values[1]);
            return new FloatRange(min, max);
        } else if (type.IsEnum) {
            try {
                // Enum.Parse accepts member names, as written by valueToString, or numeric text.
                // Any failure becomes a ConversionException.
                return Enum.Parse(type, value);
            } catch (Exception) {
                throw new ConversionException(type, value);
            }
        } else if (typeof(StringSerializable).IsAssignableFrom(type)) {
            // The type needs a parameterless constructor, and the new instance fills itself from
            // the text.
            StringSerializable result = (StringSerializable) Activator.CreateInstance(type);
            result.fromString(value);
            return result;
        } else {
            // Check if there is a converter
            try {
                // Covers bool, int, float, double and string through their standard type
                // converters. Any failure, including a type without a usable converter, is
                // rethrown with the text and the type name.
                TypeConverter converter = TypeDescriptor.GetConverter(type);
                return converter.ConvertFromString(value);
            } catch (Exception) {
                throw new Exception("Could not convert from string: '" + value + "' to " + type.Name);
            }
        }
    }
}

}
