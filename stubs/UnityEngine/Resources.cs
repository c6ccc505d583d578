// Stand-in for the Unity engine: Resources and the asset types. No art ships: a prefab is a blank
// object named after its path that carries the game's component of that name (or the objects,
// components and field values its ".prefab" text file lists), with each serialized component or
// GameObject field (also inside a serialized value) filled by a blank child, or by the component
// of a parent object when the field's type is one the prefab is filling further up; sprites,
// textures, sounds, materials and animator controllers are blank placeholders, and a sprite sheet
// holds the ten digits (the game's sheets are number fonts). Text and ScriptableObject assets are
// read from files under the Resources folder beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
	}

	public class Texture : Object { }
	public class Texture2D : Texture { }

	public class Sprite : Object
	{
		public Rect rect { get { return new Rect(0, 0, 100, 100); } }
	}

	public class AudioClip : Object { }
	public class RuntimeAnimatorController : Object { }
	public class Mesh : Object
	{
		public Bounds bounds { get { return new Bounds { size = Vector3.one }; } }
	}

	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Shader shader { get; set; }
		public bool HasProperty(string property) { return true; }
		public Color GetColor(string property) { return colors.TryGetValue(property, out var c) ? c : Color.white; }
		public void SetColor(string property, Color c) { colors[property] = c; }
		public void SetFloat(string property, float value) { }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
	}

	public static class Resources
	{
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		/// <summary>The Resources folder beside the program.</summary>
		public static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (type == typeof(GameObject))
			{
				if (!prefabs.TryGetValue(path, out var prefab)) prefabs[path] = prefab = BlankPrefab(path, name);
				return prefab;
			}
			if (type == typeof(TextAsset))
			{
				var file = FindFile(path);
				return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = name };
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				var file = FindFile(path);
				if (file == null) return null;
				var asset = (ScriptableObject)JsonSerializer.Deserialize(File.ReadAllText(file), type, new JsonSerializerOptions { IncludeFields = true });
				asset.name = name;
				return asset;
			}
			var placeholder = (Object)Activator.CreateInstance(type == typeof(Texture) ? typeof(Texture2D) : type, true);
			placeholder.name = name;
			return placeholder;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			if (typeof(T) != typeof(Sprite)) return new T[0];
			return Enumerable.Range(0, 10).Select(i => (T)(Object)new Sprite { name = i.ToString() }).ToArray();
		}

		static string FindFile(string path)
		{
			var dir = Path.GetDirectoryName(Path.Combine(Folder, path));
			if (!Directory.Exists(dir)) return null;
			return Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
		}

		/// <summary>
		/// A prefab: the file "(path).prefab" under Resources, where one is written, lists its objects
		/// as lines "child/path: Component, Component(field=value, field=value)" ("." is the root, and
		/// a path starting with "!" is inactive);
		/// otherwise the root carries the game's component of the prefab's name. A value is an enum
		/// name, a number, a vector "(x, y)", a string, a child path (for a component or GameObject
		/// field), a count of blank elements (components on children named after the field and the
		/// index) or a list "[a, b]" of placeholder names (for a list or array field), or
		/// nothing (the field stays empty). Then every other empty serialized component or GameObject
		/// field is filled with the child of the field's name, made blank where there is none, and a
		/// component array with the children of the child of its name.
		/// </summary>
		static GameObject BlankPrefab(string path, string name)
		{
			var go = new GameObject(name, false);
			var given = new HashSet<(Component, string)>();
			var file = Path.Combine(Folder, path + ".prefab");
			if (File.Exists(file))
			{
				foreach (var line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith("#")))
				{
					int colon = line.IndexOf(':');
					var childPath = colon < 0 ? line : line.Substring(0, colon).Trim();
					var target = Child(go, childPath.TrimStart('!'));
					if (childPath.StartsWith("!")) target.SetActive(false);
					if (colon < 0) continue;
					foreach (var entry in SplitTop(line.Substring(colon + 1)))
					{
						int open = entry.IndexOf('(');
						var typeName = open < 0 ? entry : entry.Substring(0, open).Trim();
						var type = GameComponentType(typeName) ?? throw new ArgumentException(file + ": no component " + typeName);
						var c = AddBlank(target, type);
						if (open < 0) continue;
						foreach (var assignment in SplitTop(entry.Substring(open + 1, entry.LastIndexOf(')') - open - 1)))
						{
							int eq = assignment.IndexOf('=');
							var field = Object.SerializedFields(type).FirstOrDefault(f => f.Name == assignment.Substring(0, eq).Trim())
								?? throw new ArgumentException(file + ": no field " + assignment + " in " + typeName);
							var text = assignment.Substring(eq + 1).Trim();
							field.SetValue(c, text == "" ? null : Value(target, field.FieldType, text, field.Name));
							given.Add((c, field.Name));
						}
					}
				}
			}
			else
			{
				var type = GameComponentType(name);
				if (type != null) AddBlank(go, type);
			}
			foreach (var c in go.GetComponentsInChildren<Component>(true).ToArray()) Fill(c.gameObject, c, new HashSet<Type> { c.GetType() }, given);
			return go;
		}

		/// <summary>What the engine's serializer gives a field with no value: an empty string, array or list, or a new serializable object.</summary>
		static object Empty(Type t)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null)
				return Activator.CreateInstance(t);
			return null;
		}

		/// <summary>A component array: the components of its type on the children of the child of its name, in order.</summary>
		static Array Elements(GameObject go, string name, Type t)
		{
			var parent = go.transform.Find(name);
			if (!t.IsArray || !typeof(Component).IsAssignableFrom(t.GetElementType()) || parent == null) return null;
			var parts = Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).GetComponent(t.GetElementType())).Where(p => p != null).ToArray();
			var array = Array.CreateInstance(t.GetElementType(), parts.Length);
			Array.Copy(parts, array, parts.Length);
			return array;
		}

		/// <summary>Splits at the commas outside brackets.</summary>
		static List<string> SplitTop(string s)
		{
			var parts = new List<string>();
			int depth = 0, start = 0;
			for (int i = 0; i <= s.Length; i++)
			{
				if (i < s.Length && (s[i] == '(' || s[i] == '[')) depth++;
				else if (i < s.Length && (s[i] == ')' || s[i] == ']')) depth--;
				else if (i == s.Length || s[i] == ',' && depth == 0)
				{
					var part = s.Substring(start, i - start).Trim();
					if (part != "") parts.Add(part);
					start = i + 1;
				}
			}
			return parts;
		}

		static object Value(GameObject go, Type type, string text, string name)
		{
			if (type.IsEnum) return Enum.Parse(type, text);
			if (type == typeof(GameObject)) return Child(go, text);
			if (type == typeof(Vector2))
			{
				var xy = text.Trim('(', ')').Split(',').Select(n => float.Parse(n, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
				return new Vector2(xy[0], xy[1]);
			}
			if (typeof(Component).IsAssignableFrom(type)) return AddBlank(Child(go, text), type);
			var element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
			if (element == null) return Convert.ChangeType(text.Trim('"'), type, System.Globalization.CultureInfo.InvariantCulture);
			var items = text.StartsWith("[")
				? SplitTop(text.Substring(1, text.Length - 2)).Select(n => Blank(element, n)).ToList()
				: typeof(Component).IsAssignableFrom(element)
				? Enumerable.Range(0, int.Parse(text)).Select(i => (object)AddBlank(Child(go, name + i), element)).ToList()
				: Enumerable.Range(0, int.Parse(text)).Select(i => Blank(element)).ToList();
			var list = (System.Collections.IList)Activator.CreateInstance(type.IsArray ? typeof(List<>).MakeGenericType(element) : type);
			foreach (var item in items) list.Add(item);
			if (!type.IsArray) return list;
			var array = Array.CreateInstance(element, list.Count);
			list.CopyTo(array, 0);
			return array;
		}

		/// <summary>A list element: a placeholder asset, or a value whose asset fields hold placeholders, named as given.</summary>
		static object Blank(Type type, string name = null)
		{
			var o = Activator.CreateInstance(type, true);
			if (o is Object asset)
			{
				asset.name = name;
				return o;
			}
			foreach (var f in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				if (typeof(Object).IsAssignableFrom(f.FieldType) && !typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(GameObject))
					f.SetValue(o, Blank(f.FieldType, name));
			}
			return o;
		}

		static GameObject Child(GameObject go, string path)
		{
			if (path == ".") return go;
			foreach (var part in path.Split('/'))
			{
				var next = go.transform.Find(part);
				if (next == null)
				{
					next = new GameObject(part, false).transform;
					next.SetParentInternal(go.transform);
				}
				go = next.gameObject;
			}
			return go;
		}

		static Component AddBlank(GameObject go, Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
			var c = go.GetComponent(type);
			if (c != null) return c;
			c = (Component)Activator.CreateInstance(type, true);
			go.AddInternal(c);
			return c;
		}

		static void Fill(GameObject go, Component c, HashSet<Type> path, HashSet<(Component, string)> given)
		{
			if (c.GetType().Assembly == typeof(Object).Assembly) return;
			foreach (var f in Object.SerializedFields(c.GetType()))
			{
				var t = f.FieldType;
				bool isObject = t == typeof(GameObject);
				if (IsNestedValue(t))
				{
					var value = f.GetValue(c) ?? Activator.CreateInstance(t, true);
					foreach (var nf in NestedObjectFields(t).Where(nf => nf.GetValue(value) == null))
					{
						var nested = Child(go, nf.Name);
						nf.SetValue(value, nf.FieldType == typeof(GameObject) ? nested : (object)AddBlank(nested, nf.FieldType));
					}
					f.SetValue(c, value);
					continue;
				}
				if (f.GetValue(c) == null && !given.Contains((c, f.Name)) && Empty(t) is object empty)
				{
					f.SetValue(c, Elements(go, f.Name, t) ?? empty);
					continue;
				}
				if (!isObject && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract)) continue;
				if (f.GetValue(c) != null || given.Contains((c, f.Name))) continue;
				if (path.Contains(t))
				{
					for (var p = go.transform.parent; p != null && f.GetValue(c) == null; p = p.parent) f.SetValue(c, p.gameObject.GetComponent(t));
					continue;
				}
				var child = Child(go, f.Name);
				if (isObject) { f.SetValue(c, child); continue; }
				var part = AddBlank(child, t);
				f.SetValue(c, part);
				path.Add(t);
				Fill(child, part, path, given);
				path.Remove(t);
			}
		}

		/// <summary>A serialized value (not an asset) holding component or GameObject fields: those are filled too.</summary>
		static bool IsNestedValue(Type t)
		{
			return !typeof(Object).IsAssignableFrom(t) && !t.IsPrimitive && !t.IsEnum && t.IsDefined(typeof(SerializableAttribute), false) && NestedObjectFields(t).Any();
		}

		static IEnumerable<System.Reflection.FieldInfo> NestedObjectFields(Type t)
		{
			return t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
				.Where(nf => nf.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(nf.FieldType) && !nf.FieldType.IsAbstract);
		}

		static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

		static Type GameComponentType(string name)
		{
			if (componentTypes.TryGetValue(name, out var found)) return found;
			found = AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => !a.IsDynamic)
				.SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
				.FirstOrDefault(t => t.Name == name && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(Component).IsAssignableFrom(t));
			return componentTypes[name] = found;
		}
	}
}
