// Part of the stand-in for Unity's asset loading: a prefab kept as a plain XML file (Unity's own prefab
// format is not written). The root element is the prefab's GameObject:
//   <GameObject name="PrefabX" layer="0">
//     <TitleSceneSettings FogDensity="0.01"><Models><item><Prefab>Main/Title/PrefabAnimal</Prefab></item></Models></TitleSceneSettings>
//     <GameObject name="Child">...</GameObject>
//   </GameObject>
// A GameObject may be inactive (active="false"). Other elements are components, by class name; their
// attributes and child elements set the fields (or properties) of the same name. A value is text:
// numbers, enum names, vectors and colours as comma-separated numbers, assets as Resources paths, and a
// component (a bone's Transform, say) as the path of its object under the prefab's root ("Root/Spine").
// Arrays and lists hold <item> elements, and other classes nest. As Unity's serializer does, arrays and [Serializable] objects that the file
// leaves out are empty, never null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace UnityEngine
{
	internal static class Prefab
	{
		const int MaxDepth = 7;

		// The prefab being read: references to its own objects are resolved once all of it is there.
		[ThreadStatic] static GameObject mRoot;
		[ThreadStatic] static List<Action> mReferences;

		internal static GameObject read(string file)
		{
			XmlDocument document = new XmlDocument();
			document.Load(file);
			mReferences = new List<Action>();
			GameObject prefab = mRoot = readObject(document.DocumentElement, null);
			foreach (Action resolve in mReferences)
				resolve();
			prefab.makeAsset();
			return prefab;
		}

		static Component findComponent(string path, Type type)
		{
			Transform found = path.Length == 0 ? mRoot.transform : mRoot.transform.Find(path);
			if (found == null)
				throw new XmlException(mRoot.name + " has no object " + path);
			return type == typeof(Transform) ? found : (Component)found.gameObject.GetComponent(type);
		}

		static GameObject readObject(XmlElement element, Transform parent)
		{
			GameObject gameObject = new GameObject(element.GetAttribute("name"));
			if (element.HasAttribute("layer"))
				gameObject.layer = int.Parse(element.GetAttribute("layer"), CultureInfo.InvariantCulture);
			if (parent != null)
				gameObject.transform.SetParent(parent, false);
			if (element.GetAttribute("active") == "false")
				gameObject.SetActive(false);
			foreach (XmlNode node in element.ChildNodes)
			{
				if (!(node is XmlElement child))
					continue;
				if (child.Name == "GameObject")
					readObject(child, gameObject.transform);
				else
				{
					Component component = child.Name == "Transform" ? gameObject.transform : gameObject.AddComponent(componentType(child.Name));
					fill(component, child, 0);
				}
			}
			return gameObject;
		}

		static Type componentType(string name)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (Type type in assembly.GetTypes())
				{
					if ((type.Name == name || type.FullName == name) && typeof(Component).IsAssignableFrom(type))
						return type;
				}
			}
			throw new XmlException("No component class named " + name);
		}

		static void fill(object target, XmlElement element, int depth)
		{
			Type type = target.GetType();
			foreach (XmlAttribute attribute in element.Attributes)
				set(target, type, attribute.Name, member => parse(attribute.Value, member));
			foreach (XmlNode node in element.ChildNodes)
			{
				if (node is XmlElement child)
					set(target, type, child.Name, member => read(child, member, depth + 1));
			}
			fillDefaults(target, depth);
		}

		static void set(object target, Type type, string name, Func<Type, object> value)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			PropertyInfo property = field == null ? type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
			if (field == null && (property == null || !property.CanWrite))
				throw new XmlException(type.Name + " has no field " + name);
			Type valueType = field != null ? field.FieldType : property.PropertyType;
			Action assign = () =>
			{
				if (field != null)
					field.SetValue(target, value(valueType));
				else
					property.SetValue(target, value(valueType));
			};
			// References to the prefab's own components wait until all of it has been read.
			if (typeof(Component).IsAssignableFrom(valueType.IsArray ? valueType.GetElementType() : valueType))
				mReferences.Add(assign);
			else
				assign();
		}

		static object read(XmlElement element, Type type, int depth)
		{
			if (type.IsArray || isList(type))
			{
				Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
				foreach (XmlNode node in element.ChildNodes)
				{
					if (node is XmlElement item)
						items.Add(read(item, elementType, depth));
				}
				if (!type.IsArray)
					return items;
				Array array = Array.CreateInstance(elementType, items.Count);
				items.CopyTo(array, 0);
				return array;
			}
			if (isSimple(type))
				return parse(element.InnerText.Trim(), type);
			object value = create(type);
			fill(value, element, depth);
			return value;
		}

		static bool isList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

		static bool isSimple(Type type) => type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
			|| type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Quaternion)
			|| type == typeof(Color) || type == typeof(Color32) || type == typeof(Rect);

		static object create(Type type)
		{
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
		}

		static object parse(string text, Type type)
		{
			if (type == typeof(string))
				return text;
			if (typeof(Component).IsAssignableFrom(type))
				return findComponent(text, type);
			if (typeof(Object).IsAssignableFrom(type))
				return text.Length == 0 ? null : Resources.Load(text, type);
			if (type.IsEnum)
				return Enum.Parse(type, text);
			if (type.IsPrimitive)
				return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			float[] v = Array.ConvertAll(text.Split(','), part => float.Parse(part, CultureInfo.InvariantCulture));
			float at(int i, float otherwise) => i < v.Length ? v[i] : otherwise;
			if (type == typeof(Vector2)) return new Vector2(at(0, 0f), at(1, 0f));
			if (type == typeof(Vector3)) return new Vector3(at(0, 0f), at(1, 0f), at(2, 0f));
			if (type == typeof(Vector4)) return new Vector4(at(0, 0f), at(1, 0f), at(2, 0f), at(3, 0f));
			if (type == typeof(Quaternion)) return Quaternion.Euler(at(0, 0f), at(1, 0f), at(2, 0f));
			if (type == typeof(Color)) return new Color(at(0, 0f), at(1, 0f), at(2, 0f), at(3, 1f));
			if (type == typeof(Color32)) return (Color32)new Color(at(0, 0f), at(1, 0f), at(2, 0f), at(3, 1f));
			if (type == typeof(Rect)) return new Rect(at(0, 0f), at(1, 0f), at(2, 0f), at(3, 0f));
			throw new XmlException("Can't read a " + type.Name + " from '" + text + "'");
		}

		// Unity's serializer never leaves a serialized array, list or [Serializable] object null.
		static void fillDefaults(object target, int depth)
		{
			if (target is Component && !(target is MonoBehaviour))
				return;
			for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					if (field.GetValue(target) != null || field.IsInitOnly)
						continue;
					Type fieldType = field.FieldType;
					if (fieldType.IsArray)
						field.SetValue(target, Array.CreateInstance(fieldType.GetElementType(), 0));
					else if (isList(fieldType))
						field.SetValue(target, Activator.CreateInstance(fieldType));
					else if (fieldType.IsClass && (fieldType.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Object).IsAssignableFrom(fieldType) && fieldType != typeof(string) && depth < MaxDepth)
					{
						object value = create(fieldType);
						fillDefaults(value, depth + 1);
						field.SetValue(target, value);
					}
				}
			}
		}
	}
}
