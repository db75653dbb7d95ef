// Stand-in for the Unity engine: only the members that the project's scripts call, so that they
// build and run outside the engine. There are no scenes and no frame loop: the host (the example or
// a test) creates the objects and delivers Update, OnApplicationPause and OnApplicationQuit with
// GameObject.SendMessage, as the engine would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		bool _destroyed;

		public string name { get; set; }

		/// <summary>As in the engine, a destroyed object counts as false, like null.</summary>
		public static implicit operator bool(Object obj)
		{
			return obj != null && !obj._destroyed;
		}

		/// <summary>A new GameObject with a copy of each component of the original; the copies wake and start.</summary>
		public static GameObject Instantiate(GameObject original)
		{
			GameObject copy = new GameObject(original.name + "(Clone)");
			foreach (Component component in original.Components)
			{
				if (!(component is Transform))
				{
					copy.Attach((Component)component.MemberwiseClone());
				}
			}
			return copy;
		}

		public static void Destroy(Object obj)
		{
			if (!obj)
				return;

			obj._destroyed = true;
			if (obj is GameObject gameObject)
			{
				foreach (Component component in gameObject.Components.ToArray())
				{
					Destroy(component);
				}
			}
			else if (obj is Component component)
			{
				component.gameObject.Components.Remove(component);
				component.Call("OnDestroy");
			}
		}

		/// <summary>There is no scene loading here, so every object already survives it.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> Components = new List<Component>();

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			AddComponent<Transform>();
		}

		public Transform transform
		{
			get { return GetComponent<Transform>(); }
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)Attach(Activator.CreateInstance<T>());
		}

		/// <summary>
		/// Like the engine's serializer, fills each public field of a [Serializable] class left null,
		/// then calls Awake, OnEnable and Start.
		/// </summary>
		internal Component Attach(Component component)
		{
			component.gameObject = this;
			component.name = name;
			foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Type type = field.FieldType;
				if (field.GetValue(component) == null && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
				{
					field.SetValue(component, Activator.CreateInstance(type));
				}
			}
			Components.Add(component);
			component.Call("Awake");
			component.Call("OnEnable");
			component.Call("Start");
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in Components)
			{
				if (component is T found)
					return found;
			}
			return default(T);
		}

		/// <summary>Calls the method of that name, public or not, on every component that has one.</summary>
		public void SendMessage(string methodName, object value = null)
		{
			foreach (Component component in Components.ToArray())
			{
				component.Call(methodName, value);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		internal void Call(string methodName, object value = null)
		{
			MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null)
			{
				object[] args = method.GetParameters().Length == 0 ? null : new[] { value };
				method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
		}
	}

	public class MonoBehaviour : Component
	{
	}

	public class Transform : Component
	{
		public Transform parent { get; private set; }

		public void SetParent(Transform p)
		{
			parent = p;
		}
	}

	/// <summary>An image asset; here always blank.</summary>
	public class Sprite : Object
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}

	public static class Debug
	{
		/// <summary>The stand-in runs as a development build.</summary>
		public static bool isDebugBuild
		{
			get { return true; }
		}

		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine("Exception: " + exception);
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor,
		OSXPlayer,
		WindowsPlayer,
		WindowsEditor,
		IPhonePlayer,
		Android,
		LinuxPlayer,
		LinuxEditor
	}

	public static class Application
	{
		/// <summary>The player of the operating system this runs on.</summary>
		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows())
					return RuntimePlatform.WindowsPlayer;
				return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			}
		}

		public static string persistentDataPath
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDomain.CurrentDomain.FriendlyName); }
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get { return Environment.MachineName; }
		}
	}
}
