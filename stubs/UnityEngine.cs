// Stand-in for UnityEngine's object model: Object, Component, Behaviour, MonoBehaviour,
// ScriptableObject, GameObject, Transform, RectTransform and Time, with Unity's lifecycle messages,
// and Frame, the host's entry point that plays one frame. Only what the plug-in, the game
// stand-ins and the start call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        /// <summary>
        /// Unlike Unity, this destroys at once: there is no end of frame to defer it to.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                obj.Release();
            }
        }

        /// <summary>
        /// Copies the fields, as Unity does for a ScriptableObject; GameObjects are not cloned here.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            T copy = (T)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        internal virtual void Release()
        {
            destroyed = true;
        }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            return (aNull && bNull) || ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Identity, so that dictionaries keyed by objects keep destroyed ones apart.
        /// </summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        internal override void Release()
        {
            Detach();
        }

        internal virtual void Detach()
        {
            gameObject.components.Remove(this);
            base.Release();
        }
    }

    /// <summary>
    /// Carries Unity's messages (Awake, OnEnable, OnDisable, OnDestroy, Update, LateUpdate): every
    /// behaviour here is a MonoBehaviour in Unity.
    /// </summary>
    public class Behaviour : Component
    {
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private bool isEnabled = true;
        private bool awoken;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (gameObject.activeInHierarchy)
                {
                    Send(value ? "OnEnable" : "OnDisable");
                }
            }
        }

        /// <summary>
        /// Called when the behaviour's hierarchy becomes active or inactive. Awake comes once, the
        /// first time the behaviour is live.
        /// </summary>
        internal void SetLive(bool live)
        {
            if (live && !awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (isEnabled && !destroyed)
            {
                Send(live ? "OnEnable" : "OnDisable");
            }
        }

        internal override void Release()
        {
            if (isEnabled && gameObject.activeInHierarchy)
            {
                Send("OnDisable");
            }
            Detach();
        }

        internal override void Detach()
        {
            if (awoken)
            {
                Send("OnDestroy");
            }
            base.Detach();
        }

        /// <summary>
        /// Unity's messages are private methods found by name, the most derived one first.
        /// </summary>
        internal void Send(string message)
        {
            var key = (GetType(), message);
            MethodInfo method;
            if (!messages.TryGetValue(key, out method))
            {
                for (Type type = GetType(); type != null && method == null; type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            if (method != null)
            {
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        /// <summary>
        /// A RectTransform among the types becomes the object's transform, as in Unity.
        /// </summary>
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            bool rect = Array.Exists(types, t => typeof(RectTransform).IsAssignableFrom(t));
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            all.Add(this);
            foreach (Type type in types)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public int layer { get; set; }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy && component is Behaviour behaviour)
            {
                behaviour.SetLive(true);
            }
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return null;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy)
            {
                SetLive(!was);
            }
        }

        /// <summary>
        /// Tells every behaviour below this object, down to the children that are themselves
        /// inactive, that the hierarchy went live or not.
        /// </summary>
        internal void SetLive(bool live)
        {
            foreach (Component component in components.ToArray())
            {
                if (component is Behaviour behaviour)
                {
                    behaviour.SetLive(live);
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.SetLive(live);
                }
            }
        }

        internal override void Release()
        {
            // Unity disables the whole hierarchy before it destroys it.
            SetActive(false);
            ReleaseHierarchy();
        }

        private void ReleaseHierarchy()
        {
            if (destroyed)
            {
                return;
            }
            foreach (Component component in components.ToArray())
            {
                if (!(component is Transform))
                {
                    component.Detach();
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.ReleaseHierarchy();
            }
            if (transform.parent != null)
            {
                transform.parent.children.Remove(transform);
            }
            all.Remove(this);
            transform.destroyed = true;
            base.Release();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        internal Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        /// <summary>
        /// There is no world space here, so worldPositionStays changes nothing.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            if (parent != null)
            {
                parent.children.Remove(this);
            }
            parent = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            if (was != gameObject.activeInHierarchy)
            {
                gameObject.SetLive(!was);
            }
        }

        /// <summary>
        /// A direct child by name.
        /// </summary>
        public Transform Find(string childName)
        {
            return children.Find(child => child.gameObject.name == childName);
        }

        /// <summary>
        /// True for the transform itself too, as in Unity.
        /// </summary>
        public bool IsChildOf(Transform ancestor)
        {
            for (Transform current = this; current != null; current = current.parent)
            {
                if (current == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive) where T : class
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in gameObject.components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }
            foreach (Transform child in children)
            {
                child.Collect(found, includeInactive);
            }
        }
    }

    /// <summary>
    /// The anchors are taken to sit at the parent's pivot, so the anchored position is the local
    /// position and the rect follows from the size and the pivot alone.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect
        {
            get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    /// <summary>
    /// The host's player loop: what Unity's engine does between frames.
    /// </summary>
    public static class Frame
    {
        /// <summary>
        /// Advances the clock, calls Update and then LateUpdate on every enabled behaviour of an
        /// active object, then regenerates the texts that changed, inside a graphics rebuild.
        /// </summary>
        public static void Play(float seconds)
        {
            Time.unscaledTime += seconds;
            SendToLive("Update");
            SendToLive("LateUpdate");
            UI.CanvasUpdateRegistry.rebuildingGraphics = true;
            try
            {
                foreach (GameObject gameObject in GameObject.all.ToArray())
                {
                    var text = gameObject.GetComponent<TMPro.TMP_Text>();
                    if (text != null && text.enabled && text.changed && gameObject.activeInHierarchy)
                    {
                        text.ForceMeshUpdate();
                    }
                }
            }
            finally
            {
                UI.CanvasUpdateRegistry.rebuildingGraphics = false;
            }
        }

        /// <summary>
        /// Starts a new game: every object is destroyed and the clock goes back to zero.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in GameObject.all.ToArray())
            {
                if (gameObject.transform.parent == null)
                {
                    Object.Destroy(gameObject);
                }
            }
            Time.unscaledTime = 0f;
        }

        private static void SendToLive(string message)
        {
            foreach (GameObject gameObject in GameObject.all.ToArray())
            {
                foreach (Component component in gameObject.components.ToArray())
                {
                    if (component is Behaviour behaviour && behaviour != null && behaviour.enabled && gameObject.activeInHierarchy)
                    {
                        behaviour.Send(message);
                    }
                }
            }
        }
    }
}
