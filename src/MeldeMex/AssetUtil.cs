/*
 * Writes Unity asset references to XML as resource-relative paths and reads them back by loading
 * those paths. Single assets go in a "value" attribute and arrays in a comma-joined "values"
 * attribute. cleanObjectPath turns an asset into the path that the deserialize methods later load.
 */
using System;
using System.Xml;

using UnityEngine;

namespace MeldeMex {
using static BaseTypeUtil;

public static class AssetUtil {
    
    /// <summary>
    /// Types are matched exactly, so a field declared as a subclass not listed here, such as Mesh,
    /// is not treated as an asset.
    /// </summary>
    private static readonly Type[] AssetTypes = {
        typeof(GameObject),
        typeof(Texture2D),
        typeof(UnityEngine.Object),
        typeof(Cubemap),
        typeof(Material)
    };
    
    public static bool isAssetType(Type type) {
        return !(Array.IndexOf(AssetTypes, type) == -1);
    }
    
    public static bool isAssetTypeArray(Type type) {
        return type.IsArray && isAssetType(type.GetElementType());
    }
    
    public static void serializeAssetType(SerializationWriter writer, string name, UnityEngine.Object value) {
        writer.writeElementStart(name);
        writer.writeAttribute("value", cleanObjectPath(value));
        writer.writeElementEnd();
    }
    
    /// <summary>
    /// Three assets become "A,B,C": the loop adds every asset but the last with a trailing comma,
    /// then adds the last one alone. An empty list writes an empty attribute.
    /// </summary>
    public static void serializeAssetTypeArray(SerializationWriter writer, string name, System.Collections.IList values) {
        string result = "";
        for (int i = 0; i < values.Count - 1; i++) {
            result += cleanObjectPath((UnityEngine.Object) values[i]) + ",";
        }
        
        if (values.Count > 0) {
            result += cleanObjectPath((UnityEngine.Object) values[values.Count - 1]);
        }
        
        writer.writeElementStart(name);
        writer.writeAttribute("values", result);
        writer.writeElementEnd();
    }
    
    /// <summary>
    /// Expects the node to carry a "value" attribute. An empty value yields null without a load.
    /// </summary>
    public static UnityEngine.Object deserializeAsset(XmlNode node) {
        string value = node.Attributes["value"].Value;
        if (value == "") {
            return null;
        } else {
            UnityEngine.Object resource = ResourceUtil.load<UnityEngine.Object>(value);
            return resource;
            
        }
    }
    
    public static Array deserializeAssetArray(XmlNode node, Type type) {
        XmlAttribute attribute = node.Attributes["values"];
        // A missing or empty list reads back as null, not as an empty array.
        if (attribute == null || attribute.Value == "") {
            return null;
        } else {
            Type elementType = type.GetElementType();
            string[] names = attribute.Value.Split(',');
            Array result = Array.CreateInstance(elementType, names.Length);
            for (int i = 0; i < names.Length; i++) {
                object resource = UnityEngine.Resources.Load(names[i]);
                result.SetValue(resource, i);
            }
            return result;
        }
    }

    /// <summary>
    /// Example: "Assets/Resources/Props/Crate.prefab" becomes "Props/Crate". The cut happens at the
    /// last dot of the file name, so "a.b/c.png" becomes "a.b/c".
    /// </summary>
    private static string cleanObjectPath(UnityEngine.Object value) {
        string result = EditorUtil.getAssetPath(value);

        int i = result.IndexOf( "/Resources/" );
        if (i != -1) {
            result = result.Substring( i + "/Resources/".Length ); 
        }

        // Remove the extension
        i = result.LastIndexOf( "." );
        // LastIndexOf yields -1 when there is no slash, so any dot then counts. "a.b/c" keeps its
        // text because its dot lies before the last slash.
        if (i > result.LastIndexOf( "/" )) {
            result = result.Substring( 0, i ); 
        }
        
        return result;
    }
}

}
