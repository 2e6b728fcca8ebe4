// Stand-in for the Unity engine: plain objects and components, a frame loop
// that the host drives, an immediate-mode GUI whose boxes the host can see,
// and the localization settings, with only the members that the mod calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.Injection;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }

    public class Object
    {
        private static int _lastId;
        private int _id = ++_lastId;

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _id;

        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>A copy of the object and its components, last in the parent's children.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.Components.AddRange(original.Components.Select(c => c.CopyTo(copy)));
            copy.transform.SetParent(parent);
            return copy;
        }

        private protected Object Copy()
        {
            var copy = (Object)MemberwiseClone();
            copy._id = ++_lastId;
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.Objects.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>As IL2CPP, refuses a mod class that was not registered.</summary>
        public T AddComponent<T>() where T : Component
        {
            if (typeof(T).Assembly != typeof(Engine).Assembly
                && !ClassInjector.Registered.Contains(typeof(T)))
                throw new InvalidOperationException(typeof(T) + " is not registered in IL2CPP");
            var component = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero);
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        /// <summary>A copy of the component for the given object.</summary>
        internal virtual Component CopyTo(GameObject owner)
        {
            var copy = (Component)Copy();
            copy.gameObject = owner;
            return copy;
        }
    }

    /// <summary>The object's place among its parent's children.</summary>
    public class Transform : Component
    {
        private readonly List<Transform> _children = new();

        public Transform parent { get; private set; }
        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public Transform Find(string name) => _children.FirstOrDefault(c => c.gameObject.name == name);

        public void SetParent(Transform value)
        {
            parent?._children.Remove(this);
            parent = value;
            value._children.Add(this);
        }

        public int GetSiblingIndex() => parent._children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            parent._children.Remove(this);
            parent._children.Insert(index, this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour(IntPtr ptr) : Behaviour;

    /// <summary>The frame loop, driven by the host.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new();

        /// <summary>
        /// One frame: the time moves on, then the private Update and OnGUI of
        /// every enabled component run.
        /// </summary>
        public static void Frame(float seconds)
        {
            Time.unscaledTime += seconds;
            GUI.Boxes.Clear();
            foreach (string method in new[] { "Update", "OnGUI" })
                foreach (var component in Objects.SelectMany(o => o.Components).ToList())
                    if (component is Behaviour { enabled: true })
                        component.GetType().GetMethod(method,
                            BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(component, null);
        }

        /// <summary>Forgets every object, as a new start of the game.</summary>
        public static void Reset() => Objects.Clear();
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public record struct Vector2(float x, float y);

    public record struct Rect(float x, float y, float width, float height);

    public class GUIContent(string text)
    {
        public string text = text;
    }

    public class GUIStyle
    {
        /// <summary>Plain: 8 pixels a character, with a margin.</summary>
        public Vector2 CalcSize(GUIContent content) =>
            new Vector2(content.text.Length * 8f + 16f, 24f);
    }

    public class GUISkin
    {
        public GUIStyle box = new();
    }

    public static class GUI
    {
        /// <summary>The boxes drawn in the last frame, text and place.</summary>
        public static readonly List<(string Text, Rect Place)> Boxes = new();

        public static GUISkin skin { get; } = new();

        public static void Box(Rect position, GUIContent content) =>
            Boxes.Add((content.text, position));
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void Invoke() => _listeners.ForEach(l => l());
    }
}

namespace UnityEngine.UI
{
    public class Button(IntPtr ptr) : Behaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent;

        public ButtonClickedEvent onClick { get; private set; } = new();

        /// <summary>As Unity, the listeners added while the game runs are not copied.</summary>
        internal override Component CopyTo(GameObject owner)
        {
            var copy = (Button)base.CopyTo(owner);
            copy.onClick = new();
            return copy;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI(IntPtr ptr) : UnityEngine.Behaviour
    {
        public string text { get; set; }
    }
}

namespace UnityEngine.Localization
{
    public record struct LocaleIdentifier(string Code);

    public class Locale
    {
        public LocaleIdentifier Identifier;
    }
}

namespace UnityEngine.Localization.Tables
{
    public record struct TableReference(string TableCollectionName)
    {
        public static implicit operator TableReference(string name) => new(name);
    }

    public record struct TableEntryReference(string Key)
    {
        public static implicit operator TableEntryReference(string key) => new(key);
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        public static Locale SelectedLocale { get; set; }
        public static LocalizedStringDatabase StringDatabase { get; } = new();
    }

    public class LocalizedStringDatabase
    {
        /// <summary>The game's strings, by locale code, table and key.</summary>
        public readonly Dictionary<(string, string, string), string> Strings = new();

        /// <summary>The game's string for the selected locale, empty where it has none.</summary>
        public string GetLocalizedString(TableReference table, TableEntryReference entry) =>
            Strings.GetValueOrDefault((LocalizationSettings.SelectedLocale?.Identifier.Code,
                table.TableCollectionName, entry.Key), "");
    }
}
