// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object and asset.
// Destroyed objects compare equal to null, as in the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int sNextID = 1;
		readonly int instanceID = sNextID++;
		internal bool destroyed;
		/// <summary>Destroy was asked for this frame.</summary>
		internal bool dying;

		public string name { get; set; }

		public int GetInstanceID() { return instanceID; }

		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsNull(obj)) return;
			FrameLoop.RequestDestroy(obj, t);
		}

		/// <summary>Copies an object; a GameObject or a component is copied with its whole object and children.</summary>
		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopySerialized(original, copy, new Dictionary<Object, Object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var clone = go.CloneTree(map);
			clone.name = go.name + "(Clone)";
			foreach (var pair in map) CopySerialized(pair.Key, pair.Value, map);
			clone.EnterScene();
			return original is GameObject ? clone : map[original];
		}

		/// <summary>The fields the engine serializes: public ones and [SerializeField] ones, on every class up to Object.</summary>
		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
				}
			}
		}

		static void CopySerialized(Object from, Object to, Dictionary<Object, Object> map)
		{
			foreach (var f in SerializedFields(from.GetType()))
			{
				if (!Serializable(f.FieldType)) continue;
				f.SetValue(to, CopyValue(f.GetValue(from), map));
			}
		}

		static bool Serializable(Type t)
		{
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			// A null reference to a [Serializable] class stays null in the copy here; Unity's
			// serializer has no null for such classes and gives the copy a new instance.
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out var copy) ? copy : o;
			var t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string) return value;
			if (value is Array array)
			{
				var result = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) result.SetValue(CopyValue(array.GetValue(i), map), i);
				return result;
			}
			if (value is IList list && t.IsGenericType)
			{
				var result = (IList)Activator.CreateInstance(t);
				foreach (var item in list) result.Add(CopyValue(item, map));
				return result;
			}
			if (!t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Length == 0) return value;
			var clone = t.IsValueType ? value : Activator.CreateInstance(t, true);
			// Every instance field of a [Serializable] class or struct is copied here, private
			// ones without [SerializeField] included, while Unity copies only the fields it
			// serializes and leaves the rest at the values the constructor gave.
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
				f.SetValue(clone, CopyValue(f.GetValue(value), map));
			}
			return clone;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}
}
