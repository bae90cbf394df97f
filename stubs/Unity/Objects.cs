// Stand-in for the Unity engine: objects, the object tree, cloning, coroutines and time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

public class Object
{
	internal bool destroyed;

	public virtual string name { get; set; } = "";

	// A destroyed object compares as null, as in the engine.
	private static bool IsNull(Object o) => o is null || o.destroyed;
	public static implicit operator bool(Object o) => !IsNull(o);
	public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
	public static bool operator !=(Object a, Object b) => !(a == b);
	public override bool Equals(object other) => ReferenceEquals(this, other);
	public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

	public static void DestroyImmediate(Object obj)
	{
		switch (obj)
		{
			case GameObject go:
				go.transform.parent?.children.Remove(go.transform);
				foreach (var c in go.GetComponentsInChildren<Component>(true))
				{
					c.destroyed = c.gameObject.destroyed = true;
				}
				break;
			case Component c:
				c.gameObject.components.Remove(c);
				break;
		}
		if (obj != null)
		{
			obj.destroyed = true;
		}
	}

	public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

	public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
		Copy(original, null, position, rotation);

	public static T Instantiate<T>(T original, Transform parent) where T : Object =>
		Copy(original, parent, null, null);

	/// <summary>
	/// Copies a GameObject tree: each component field by field, references into the tree pointed
	/// at the copy, [Serializable] plain data copied, everything else shared. The copy is placed,
	/// then wakes up when it is active in the world.
	/// </summary>
	private static T Copy<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
	{
		var source = original as GameObject ?? ((Component)(Object)original).gameObject;
		var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
		var pairs = new List<(Component, Component)>();
		var root = CopyTree(source, map, pairs);
		root.name = source.name + "(Clone)";
		foreach (var (from, to) in pairs)
		{
			CopyFields(from, to, map);
		}
		if (parent != null)
		{
			root.transform.parent = parent;
		}
		root.transform.localPosition = position ?? root.transform.localPosition;
		root.transform.localRotation = rotation ?? root.transform.localRotation;
		root.Wake();
		return (T)map[original];
	}

	private static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
	{
		var copy = new GameObject(source.name) { layer = source.layer, activeSelf = source.activeSelf };
		map[source] = copy;
		map[source.transform] = copy.transform;
		copy.transform.localPosition = source.transform.localPosition;
		copy.transform.localRotation = source.transform.localRotation;
		copy.transform.localScale = source.transform.localScale;
		foreach (var c in source.components.Skip(1))
		{
			var made = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType());
			copy.components.Add(made);
			map[c] = made;
			pairs.Add((c, made));
		}
		foreach (var child in source.transform.children)
		{
			CopyTree(child.gameObject, map, pairs).transform.parent = copy.transform;
		}
		return copy;
	}

	/// <summary>
	/// Unlike Unity, which copies only public or [SerializeField] fields, this copies every
	/// instance field not marked [NonSerialized], including private and auto-property backing
	/// fields.
	/// </summary>
	private static void CopyFields(object from, object to, Dictionary<object, object> map)
	{
		for (var type = from.GetType(); type != typeof(object); type = type.BaseType)
		{
			foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (field.IsDefined(typeof(NonSerializedAttribute)))
				{
					continue;
				}
				field.SetValue(to, CopyValue(field.GetValue(from), map));
			}
		}
	}

	private static object CopyValue(object value, Dictionary<object, object> map)
	{
		if (value == null)
		{
			return null;
		}
		if (map.TryGetValue(value, out var mapped))
		{
			return mapped;
		}
		var type = value.GetType();
		if (value is Array array)
		{
			var copy = Array.CreateInstance(type.GetElementType(), array.Length);
			map[value] = copy;
			for (var i = 0; i < array.Length; i++)
			{
				copy.SetValue(CopyValue(array.GetValue(i), map), i);
			}
			return copy;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			var copy = (IList)Activator.CreateInstance(type);
			map[value] = copy;
			foreach (var item in (IList)value)
			{
				copy.Add(CopyValue(item, map));
			}
			return copy;
		}
		if (value is Object || !type.IsClass || !type.IsDefined(typeof(SerializableAttribute), false) || type.Namespace?.StartsWith("System") == true)
		{
			return value;
		}
		var data = RuntimeHelpers.GetUninitializedObject(type);
		map[value] = data;
		CopyFields(value, data, map);
		return data;
	}
}

public sealed class GameObject : Object
{
	internal readonly List<Component> components = new();

	public GameObject(string name)
	{
		this.name = name;
		components.Add(new Transform { gameObject = this });
	}

	public Transform transform => (Transform)components[0];
	public int layer { get; set; }
	public bool activeSelf { get; internal set; } = true;
	public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

	public void SetActive(bool value)
	{
		activeSelf = value;
		Wake();
	}

	/// <summary>Runs Awake once on each behaviour that is now active in the world.</summary>
	internal void Wake()
	{
		if (!activeInHierarchy)
		{
			return;
		}
		foreach (var b in components.OfType<MonoBehaviour>().ToList())
		{
			b.Wake();
		}
		foreach (var child in transform.children.ToList())
		{
			child.gameObject.Wake();
		}
	}

	public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

	public Component AddComponent(Type type)
	{
		var c = (Component)Activator.CreateInstance(type, true);
		c.gameObject = this;
		components.Add(c);
		if (activeInHierarchy)
		{
			(c as MonoBehaviour)?.Wake();
		}
		return c;
	}

	public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	public T[] GetComponents<T>() => components.OfType<T>().ToArray();
	public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

	public T[] GetComponentsInChildren<T>(bool includeInactive = false)
	{
		var found = new List<T>();
		Collect(this, includeInactive, found);
		return found.ToArray();
	}

	private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
	{
		if (!includeInactive && !go.activeSelf)
		{
			return;
		}
		found.AddRange(go.components.OfType<T>());
		foreach (var child in go.transform.children)
		{
			Collect(child.gameObject, includeInactive, found);
		}
	}
}

public class Component : Object
{
	public GameObject gameObject { get; internal set; }
	public Transform transform => gameObject.transform;

	public override string name
	{
		get => gameObject.name;
		set => gameObject.name = value;
	}

	public T GetComponent<T>() => gameObject.GetComponent<T>();
	public T[] GetComponents<T>() => gameObject.GetComponents<T>();
	public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
	public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
}

public sealed class Transform : Component, IEnumerable
{
	internal readonly List<Transform> children = new();
	private Transform _parent;

	public Vector3 localPosition { get; set; }
	public Quaternion localRotation { get; set; } = Quaternion.identity;
	public Vector3 localScale { get; set; } = Vector3.one;

	public Vector3 localEulerAngles
	{
		get => localRotation.eulerAngles;
		set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
	}

	/// <summary>Setting the parent keeps the local values.</summary>
	public Transform parent
	{
		get => _parent;
		// In Unity, setting parent keeps the world position and changes the local values; here the
		// locals stay, so the object moves with its new parent.
		set
		{
			_parent?.children.Remove(this);
			_parent = value;
			value?.children.Add(this);
		}
	}

	/// <summary>
	/// worldPositionStays is ignored; in Unity, true keeps the world position.
	/// </summary>
	public void SetParent(Transform value, bool worldPositionStays) => parent = value;

	/// <summary>
	/// Only the parent's own localScale scales this offset, so a scaled grandparent has no effect,
	/// unlike Unity, which applies every ancestor's scale.
	/// </summary>
	public Vector3 position => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.localScale, localPosition);
	public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
	public Vector3 forward => rotation * Vector3.forward;

	/// <summary>
	/// Only a direct child with that exact name is found; Unity's Find also takes paths such as
	/// "a/b".
	/// </summary>
	public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

	public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
}

public class Behaviour : Component
{
	public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
	[NonSerialized]
	private bool _awake;

	/// <summary>
	/// Only Awake is run; OnEnable, Start, Update and OnDisable are never called in this stub,
	/// unlike Unity.
	/// </summary>
	internal void Wake()
	{
		if (_awake || destroyed)
		{
			return;
		}
		_awake = true;
		for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
		{
			var awake = type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
			if (awake != null)
			{
				awake.Invoke(this, null);
				return;
			}
		}
	}

	/// <summary>Runs the routine to its first yield now; the game loop resumes it when it is due.</summary>
	public Coroutine StartCoroutine(IEnumerator routine)
	{
		Coroutine.Resume(this, routine);
		return new Coroutine();
	}
}

public sealed class Coroutine
{
	private static readonly List<(MonoBehaviour owner, IEnumerator routine, float due)> Waiting = new();

	internal static void Resume(MonoBehaviour owner, IEnumerator routine)
	{
		// Only a destroyed owner drops the routine; Unity also stops it when the owner's
		// GameObject is deactivated.
		if (owner && routine.MoveNext())
		{
			// Any yielded value other than WaitForSeconds, including a nested coroutine, waits
			// only until the next Step; Unity waits for a nested routine to end.
			Waiting.Add((owner, routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0f)));
		}
	}

	/// <summary>Resumes the routines whose wait is over; one that yields null waits for the next step.</summary>
	internal static void RunDue()
	{
		var due = Waiting.Where(w => w.due <= Time.time).ToList();
		Waiting.RemoveAll(due.Contains);
		foreach (var (owner, routine, _) in due)
		{
			Resume(owner, routine);
		}
	}
}

public sealed class WaitForSeconds(float seconds)
{
	internal readonly float seconds = seconds;
}

public class ScriptableObject : Object
{
	/// <summary>
	/// Awake is not run here, unlike Unity's CreateInstance.
	/// </summary>
	public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
}

public static class Time
{
	/// <summary>Game time in seconds, moved on only by the game loop.</summary>
	public static float time { get; internal set; }
}
