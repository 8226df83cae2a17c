// Stand-in for UnityEngine's objects and components (Object, GameObject, Component, Transform,
// MonoBehaviour, SpriteRenderer, Camera, Canvas, AudioSource, Animator, assets): the members src/ calls,
// plus what the start needs to build a scene. No renderer and no audio: sprites, clips and materials
// are named blank placeholders, and renderers, cameras and sources only hold what is set on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>Throws as Unity does at the use of a destroyed object.</summary>
        internal void CheckAlive()
        {
            if (destroyed)
                throw new MissingReferenceException($"The object of type '{GetType().Name}' has been destroyed but you are still trying to access it.");
        }

        /// <summary>
        /// The rotation argument is ignored here, unlike Unity, which gives the copy that rotation.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => EngineHost.Instantiate(original, position);
        public static void Destroy(Object obj) => EngineHost.Destroy(obj, 0);
        public static void Destroy(Object obj, float t) => EngineHost.Destroy(obj, t);
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>Every live component of type T on an active object of the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object => EngineHost.Live.SelectMany(g => g.components).OfType<T>().ToArray();
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        internal bool isPrefab;
        public string tag = "Untagged";
        public int layer;

        /// <summary>A RectTransform among the types replaces the Transform, as for UI objects.</summary>
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            EngineHost.objects.Add(this);
            foreach (Type type in types.Where(t => t != typeof(RectTransform)))
                AddComponent(type);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            EngineHost.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            EngineHost.AwakeTree(this);
            return component;
        }

        public T GetComponent<T>()
        {
            CheckAlive();
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>
        /// A tag that is not defined gives the first live object carrying that string, or null,
        /// unlike Unity, which throws for a tag missing from the tag list.
        /// </summary>
        public static GameObject FindWithTag(string tag) => EngineHost.Live.FirstOrDefault(g => g.tag == tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform
        {
            get
            {
                CheckAlive();
                return gameObject.transform;
            }
        }

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
    }

    /// <summary>Positions compose through the parents' positions and scales; rotation stays local.</summary>
    public class Transform : Component
    {
        private Vector3 local;
        private Vector3 scale = Vector3.one;
        private Vector3 euler;
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent => parentTransform;
        public Vector3 localPosition { get => local; set => local = value; }
        public Vector3 localScale { get => scale; set => scale = value; }
        public Vector3 localEulerAngles { get => euler; set => euler = value; }
        public Vector3 lossyScale => parent == null ? scale : Vector3.Scale(parent.lossyScale, scale);

        public Vector3 position
        {
            get => parent == null ? local : parent.position + Vector3.Scale(parent.lossyScale, local);
            set
            {
                if (parent == null) { local = value; return; }
                Vector3 d = value - parent.position, s = parent.lossyScale;
                local = new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
            }
        }

        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            position = world;
        }

        internal virtual void CopyFrom(Transform other)
        {
            local = other.local;
            scale = other.scale;
            euler = other.euler;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        /// <summary>
        /// The rect is always centred on the object, as with a pivot of (0.5, 0.5), unlike Unity,
        /// whose rect is placed by the RectTransform's pivot.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            sizeDelta = ((RectTransform)other).sizeDelta;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
        public void StopAllCoroutines() => EngineHost.StopCoroutines(this);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineHost.InvokeRepeating(this, methodName, time, repeatRate);
    }

    public class Sprite : Object { }
    public class Material : Object { }
    public class AudioClip : Object { }

    public class Renderer : Behaviour
    {
        public Material material;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;

        public void PlayOneShot(AudioClip clip) { }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        /// <summary>
        /// The first live object tagged MainCamera decides the result even when its Camera is
        /// disabled or absent, unlike Unity, which returns the first enabled Camera so tagged.
        /// </summary>
        public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();
    }

    public class Canvas : Behaviour
    {
        /// <summary>The screen, 1920 by 1080.</summary>
        public Rect pixelRect => new Rect(0, 0, 1920, 1080);
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public class AnimationClip : Object
    {
        public float length;
        public bool loop;
        public AnimationEvent[] events = new AnimationEvent[0];
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    /// <summary>Plays one clip of its controller at a time; as the clip's time passes, each event calls its
    /// method on every script of the Animator's object. Parameters are only kept.</summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private AnimationClip clip;
        private float clipTime, firedUpTo;
        private int plays;

        public void Play(string stateName)
        {
            // States are found by clip name here, unlike Unity, which looks up the controller's
            // states, whose names need not match their clips.
            clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c.name == stateName);
            clipTime = 0;
            firedUpTo = -1;
            plays++;
        }

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[name] = true;

        internal void Advance(float deltaTime)
        {
            if (clip == null)
                return;
            int play = plays;
            clipTime += deltaTime;
            while (true)
            {
                float upTo = Math.Min(clipTime + 1e-4f, clip.length);
                foreach (AnimationEvent e in clip.events.Where(e => e.time > firedUpTo && e.time <= upTo).ToArray())
                {
                    foreach (MonoBehaviour script in gameObject.components.OfType<MonoBehaviour>().ToArray())
                        EngineHost.Send(script, e.functionName);
                    if (play != plays)
                        return;
                }
                firedUpTo = upTo;
                if (!clip.loop || clipTime + 1e-4f < clip.length || clip.length <= 0)
                    return;
                clipTime -= clip.length;
                firedUpTo = -1;
            }
        }
    }
}
