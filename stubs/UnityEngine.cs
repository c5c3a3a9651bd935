// Stand-in for Unity's engine (UnityEngine): a plain object model of game objects, components and
// transforms, with no scene, renderer or physics. Only what the plug-in and its hosts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }

    public class Object
    {
        /// <summary>Every object not yet destroyed, for Resources.FindObjectsOfTypeAll.</summary>
        internal static readonly List<Object> Live = new List<Object>();

        public Object() => Live.Add(this);

        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        public static void DestroyImmediate(Object obj)
        {
            // A component passed here leaves Live but stays on its GameObject, unlike Unity, which
            // removes it from the object.
            Live.Remove(obj);
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null, false);
                gameObject.components.ForEach(component => Live.Remove(component));
                gameObject.transform.children.ToList().ForEach(child => DestroyImmediate(child.gameObject));
            }
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        private static readonly Dictionary<PrimitiveType, Mesh> primitiveMeshes = new Dictionary<PrimitiveType, Mesh>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; }

        /// <summary>Runs the new component's Awake before returning it, as Unity does.</summary>
        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        /// <summary>Every object of the stand-in is active, so includeInactive changes nothing.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component =>
            components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var primitive = new GameObject(type.ToString());
            if (!primitiveMeshes.TryGetValue(type, out Mesh mesh))
            {
                primitiveMeshes[type] = mesh = new Mesh { name = type.ToString() };
            }

            primitive.AddComponent<MeshFilter>().sharedMesh = mesh;
            primitive.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Cube)
            {
                primitive.AddComponent<BoxCollider>();
            }
            else
            {
                // Sphere and Cylinder both get a CapsuleCollider here, whereas Unity gives a
                // sphere a SphereCollider.
                primitive.AddComponent<CapsuleCollider>();
            }

            return primitive;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component =>
            gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        private Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent == null)
                {
                    localPosition = value;
                    return;
                }

                Vector3 local = Quaternion.Inverse(parent.rotation) * (value - parent.position);
                Vector3 scale = parent.lossyScale;
                localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        /// <summary>Every caller keeps the local values; the stand-in does not recompute them.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (worldPositionStays)
            {
                // Unity accepts true and recomputes the local values so that the world position,
                // rotation and scale stay the same; this stub throws instead.
                throw new NotSupportedException("The stand-in Transform only keeps local values when parenting.");
            }

            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    /// <summary>The host sets both each frame.</summary>
    public static class Time
    {
        /// <summary>
        /// Both are read-only in Unity, which advances them itself; here they have setters and stay
        /// 0 until they are set.
        /// </summary>
        public static float time { get; set; }
        public static float deltaTime { get; set; }
    }

    public static class LayerMask
    {
        private static readonly string[] layers =
            ["Default", "TransparentFX", "Ignore Raycast", "Player", "Water", "UI", "Room", "Colliders", "Enemies", "ScanNode"];

        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
    }

    public sealed class Shader : Object
    {
        private static readonly Shader hdrpLit = new Shader { name = "HDRP/Lit" };

        /// <summary>The game is built on HDRP, so HDRP/Lit is found and other names are not.</summary>
        public static Shader Find(string name) => name == hdrpLit.name ? hdrpLit : null;
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader) => this.shader = shader;

        public Shader shader { get; }

        public void SetColor(string name, Color value) => colors[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
    }

    public sealed class Mesh : Object { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class MeshRenderer : Component
    {
        public Material sharedMaterial;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float height;
        public float radius;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size;
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }

    public sealed class Camera : Behaviour { }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public sealed class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
            new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
    }
}
