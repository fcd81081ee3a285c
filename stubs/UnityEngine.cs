// Stand-in for the Unity engine, which does not run here: only the objects, components, frame,
// scene loading, preferences and UI that the game's scripts call. There is no renderer and no
// collision detection: the host reports contacts to the scripts through SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return obj != null;
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static GameObject Instantiate(GameObject original)
        {
            return original.Copy(null);
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            return original.Copy(parent);
        }

        /// <summary>
        /// Unlike Unity, which also applies the rotation, this stub ignores the rotation argument
        /// and sets only the position.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = original.Copy(null);
            copy.transform.position = position;
            return copy;
        }

        /// <summary>
        /// Unity destroys at the end of the frame and also removes a component passed to it. This
        /// stub destroys a GameObject at once and does nothing for a component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go && !go.destroyed)
            {
                go.transform.SetParent(null);
                go.Remove(true);
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            ((GameObject)obj).kept = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        bool active = true;
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            active = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            if (component is Transform t)
            {
                components.Remove(transform);
                transform = t;
            }
            components.Add(component);
            // Unity's serializer gives a new component empty lists where the scene holds none.
            foreach (FieldInfo field in type.GetFields())
            {
                if (field.GetValue(component) == null && field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    field.SetValue(component, Activator.CreateInstance(field.FieldType));
                }
            }
            // Unity calls Awake and OnEnable only when the object is active. This stub calls them
            // even on an inactive object.
            Engine.Call(component, "Awake");
            Engine.Call(component, "OnEnable");
            return component;
        }

        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (Component component in components.ToArray())
            {
                // A message with no receiver is ignored here, while Unity's SendMessage logs an
                // error by default.
                Engine.Call(component, methodName, value);
            }
        }

        internal GameObject Copy(Transform parent)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(parent, copies);
            copy.name = name + "(Clone)";
            // References that point inside the copied hierarchy are pointed at the copy.
            foreach (Component component in copies.Values.OfType<Component>())
            {
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object target && copies.TryGetValue(target, out Object moved))
                        {
                            field.SetValue(component, moved);
                        }
                    }
                }
            }
            foreach (Component component in copies.Values.OfType<Component>())
            {
                Engine.Call(component, "Awake");
                Engine.Call(component, "OnEnable");
            }
            return copy;
        }

        GameObject CopyTree(Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(name) { active = active, layer = layer, tag = tag };
            copies[this] = copy;
            copy.components.Clear();
            foreach (Component component in components)
            {
                Component clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                copies[component] = clone;
            }
            copy.transform = (Transform)copies[transform];
            copy.transform.children = new List<Transform>();
            copy.transform.parentTransform = null;
            copy.transform.SetParent(parent);
            foreach (Transform child in transform.children)
            {
                child.gameObject.CopyTree(copy.transform, copies);
            }
            return copy;
        }

        internal void Remove(bool destroy)
        {
            Engine.objects.Remove(this);
            destroyed = destroy;
            foreach (Component component in components)
            {
                component.destroyed = destroy;
                if (destroy)
                {
                    Engine.Call(component, "OnDisable");
                }
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Remove(destroy);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal Component Clone()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            Engine.coroutines.Remove(coroutine);
        }

        public void StopAllCoroutines()
        {
            Engine.coroutines.RemoveAll(c => c.owner == this);
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        int readyFrame;
        float readyTime;
        bool endOfFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready(bool endOfFramePass)
        {
            return endOfFrame == endOfFramePass && Engine.frame >= readyFrame && Time.time + 0.0001f >= readyTime;
        }

        internal void Step()
        {
            if (!routine.MoveNext())
            {
                Engine.coroutines.Remove(this);
                return;
            }
            endOfFrame = routine.Current is WaitForEndOfFrame;
            readyFrame = Engine.frame + (endOfFrame && !Engine.inEndOfFrame ? 0 : 1);
            readyTime = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    /// <summary>
    /// The host's side of the engine: the objects of the loaded scene, the running coroutines and
    /// one frame of the player loop.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        internal static int frame;
        internal static bool inEndOfFrame;

        /// <summary>Takes a prefab out of the scene: only its copies take part in frames.</summary>
        public static GameObject Prefab(GameObject prefab)
        {
            prefab.Remove(false);
            return prefab;
        }

        public static void Frame()
        {
            frame++;
            SceneManager.LoadPending();
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (started.Add(behaviour) && !behaviour.destroyed)
                {
                    Call(behaviour, "Start");
                }
            }
            Each(behaviours, "Update");
            Resume(false);
            // Unity runs physics before Update and pulls every dynamic body down. Here bodies move
            // after Update and the coroutines, with fixed gravity and no gravity scale.
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                // A body at rest stays where it was placed until something moves it.
                if (body.velocity.sqrMagnitude > 0)
                {
                    body.velocity += Vector2.down * 9.81f * Time.deltaTime;
                    body.transform.position += (Vector3)(body.velocity * Time.deltaTime);
                }
            }
            Each(behaviours, "LateUpdate");
            inEndOfFrame = true;
            Resume(true);
            inEndOfFrame = false;
        }

        static void Each(MonoBehaviour[] behaviours, string message)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    Call(behaviour, message);
                }
            }
        }

        static void Resume(bool endOfFramePass)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutines.Contains(coroutine))
                {
                    continue;
                }
                // A destroyed or deactivated object's coroutines stop.
                if (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(coroutine);
                }
                else if (coroutine.Ready(endOfFramePass))
                {
                    coroutine.Step();
                }
            }
        }

        internal static void Call(object target, string method, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                m?.Invoke(target, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Vector3 position
        {
            // Unlike Unity, the parent's rotation and scale are ignored, and only the parents'
            // positions add up.
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public Transform parent
        {
            get { return parentTransform; }
        }

        public int childCount { get { return children.Count; } }

        public void SetParent(Transform newParent)
        {
            // Unity's SetParent keeps the world position by default. This stub keeps
            // localPosition, so the world position changes with the new parent.
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void LookAt(Vector3 target)
        {
            Vector3 d = target - position;
            eulerAngles = new Vector3(-MathF.Atan2(d.y, MathF.Sqrt(d.x * d.x + d.z * d.z)) * 180 / MathF.PI, MathF.Atan2(d.x, d.z) * 180 / MathF.PI, 0);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public class Camera : Component
    {
        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera"); }
        }

        /// <summary>One screen pixel is one world unit.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1;

        public void AddForce(Vector2 force)
        {
            velocity += force * 0.02f / mass;
        }
    }

    public class Collider2D : Component
    {
        public bool isTrigger;
    }

    public class Collider : Component
    {
    }

    public class Collision2D
    {
        public Collision2D(GameObject gameObject)
        {
            this.gameObject = gameObject;
        }

        public GameObject gameObject { get; }
    }

    public class AudioSource : Component
    {
        float currentVolume = 1;

        public float volume
        {
            get { return currentVolume; }
            set { currentVolume = Math.Clamp(value, 0, 1); }
        }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Animation : Component
    {
        string playing;

        public bool isPlaying { get { return playing != null; } }

        /// <summary>Plays the default clip, named "" here.</summary>
        public void Play()
        {
            Play("");
        }

        public void Play(string animation)
        {
            playing = animation;
        }

        public void Stop()
        {
            playing = null;
        }

        public bool IsPlaying(string animation)
        {
            // A clip counts as playing until Stop or another Play, whereas Unity's ends when the
            // clip finishes.
            return playing == animation;
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }
    }

    public class SpriteRenderer : Component
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Sprite : Object
    {
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static Vector2 up { get { return new Vector2(0, 1); } }
        public static Vector2 down { get { return new Vector2(0, -1); } }
        public float sqrMagnitude { get { return x * x + y * y; } }
        public float magnitude { get { return MathF.Sqrt(sqrMagnitude); } }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        public static float Distance(Vector2 a, Vector2 b)
        {
            return (a - b).magnitude;
        }

        public override string ToString()
        {
            return "(" + x.ToString("F1") + ", " + y.ToString("F1") + ")";
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f, MidpointRounding.ToEven);
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0, 1);
        }

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed)
        {
            random = new System.Random(seed);
        }

        /// <summary>An int from min up to, but not including, max.</summary>
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Every frame is exactly 0.02 s here, where Unity measures it, so Time.time after 50
        /// frames is 1.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
        public static float time { get { return Engine.frame * deltaTime; } }
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        /// <summary>Set by the host for the frame in which the button goes down.</summary>
        public static bool mouseButtonDown;

        public static bool GetMouseButtonDown(int button)
        {
            // The button number is ignored, so any button reports the host's click.
            return mouseButtonDown;
        }
    }

    /// <summary>Kept in memory. As in Unity, a key read as another type than it was stored as
    /// gives the default.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0)
        {
            return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            values[key] = value;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>The host's builder of each scene, by build index.</summary>
        public static Action[] builders;
        static int active = -1;
        static int pending = -1;

        public static Scene GetActiveScene()
        {
            return new Scene { buildIndex = active };
        }

        /// <summary>The scene loads at the next frame.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            pending = sceneBuildIndex;
        }

        internal static void LoadPending()
        {
            if (pending < 0)
            {
                return;
            }
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.transform.parent == null && !go.kept)
                {
                    Object.Destroy(go);
                }
            }
            active = pending;
            pending = -1;
            builders[active]();
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction listeners;

        public void AddListener(UnityAction call)
        {
            listeners += call;
        }

        public void Invoke()
        {
            listeners?.Invoke();
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
        public Sprite sprite;
        public bool raycastTarget = true;
    }

    public class Button : Component, ISubmitHandler
    {
        public bool interactable = true;
        public Events.UnityEvent onClick = new Events.UnityEvent();

        public void OnSubmit(BaseEventData eventData)
        {
            // Unity's Button also requires the button to be active and enabled. This stub checks
            // only interactable.
            if (interactable)
            {
                onClick.Invoke();
            }
        }
    }

    public class Slider : Component
    {
        public float value;
    }

    public class Scrollbar : Component
    {
        public float size;
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public Vector2 delta;
    }

    public interface IEventSystemHandler
    {
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public static class ExecuteEvents
    {
        /// <summary>Sends an event to each of the object's handlers. It reaches the object only while
        /// its Image, where it has one, is a raycast target.</summary>
        public static void Execute<T>(GameObject target, Action<T> handler) where T : IEventSystemHandler
        {
            UI.Image image = target.GetComponent<UI.Image>();
            // Unity's ExecuteEvents.Execute does not look at raycastTarget, which only affects its
            // raycasts. This stub skips objects whose Image is not a raycast target.
            if (image != null && !image.raycastTarget)
            {
                return;
            }
            foreach (T h in target.components.OfType<T>().ToArray())
            {
                handler(h);
            }
        }
    }
}
