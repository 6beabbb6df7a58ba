// Stand-in for the Unity engine: the members that the mod, loader and game call, on a plain
// object tree with no renderer behind it. Scale is kept but not applied to world positions.
namespace UnityEngine {
    public class Object {
        bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Destruction happens at once here: a GameObject leaves its parent, and every component
        /// and child is marked destroyed before the call returns, while Unity defers it to the end
        /// of the frame. A lone component is only marked and stays in its object's list, where
        /// Unity removes it.
        /// </summary>
        public static void Destroy(Object obj) {
            if (obj is GameObject gameObject) {
                gameObject.transform.SetParent(null);
                gameObject.components.ForEach(component => component.destroyed = true);
                gameObject.transform.children.ToList().ForEach(child => Destroy(child.gameObject));
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// Only a GameObject original is cloned here, while Unity also accepts a component, clones
        /// that component's whole object and returns the copy's matching component.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            var copy = Clone(original as GameObject);
            copy.name += "(Clone)";
            (copy.transform.position, copy.transform.rotation) = (position, rotation);
            return copy as T;
        }

        static GameObject Clone(GameObject original) {
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            var (from, to) = (original.transform, copy.transform);
            (to.localPosition, to.localRotation, to.localScale) = (from.localPosition, from.localRotation, from.localScale);
            foreach (var component in original.components.Skip(1)) {
                // Components are shallow copies here, so a copied renderer shares its material
                // list with the original until either one has its material set; in Unity the copy
                // gets its own materials array.
                var componentCopy = (Component)component.MemberwiseClone();
                componentCopy.gameObject = copy;
                copy.components.Add(componentCopy);
            }
            foreach (var child in from.children) {
                Clone(child.gameObject).transform.SetParent(to, false);
            }
            return copy;
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new();

        public GameObject(string name) {
            this.name = name;
            AddComponent<Transform>();
        }

        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent?.gameObject.activeInHierarchy ?? true);
        public Transform transform => (Transform)components[0];

        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        internal T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component =>
            !includeInactive && !gameObject.activeInHierarchy ? null
            : GetComponent<T>() ?? transform.children.Select(child => child.GetComponentInChildren<T>(includeInactive)).FirstOrDefault(found => found);
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public int childCount => children.Count;

        public Vector3 position {
            get => parent ? parent.position + parent.rotation * localPosition : localPosition;
            set => localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value;
        }

        public Quaternion rotation {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Transform GetChild(int index) => children[index];

        public Transform Find(string path) =>
            path.Split('/').Aggregate(this, (found, name) => found?.children.FirstOrDefault(child => child.name == name));

        public void SetParent(Transform newParent, bool worldPositionStays = true) {
            var (worldPosition, worldRotation) = (position, rotation);
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) {
                (position, rotation) = (worldPosition, worldRotation);
            }
        }
    }

    public struct Vector3(float x, float y, float z) {
        public float x = x, y = y, z = z;

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) {
            var d = a - b;
            return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion(float x, float y, float z, float w) {
        public float x = x, y = y, z = z, w = w;

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v) {
            var turned = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(turned.x, turned.y, turned.z);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion AngleAxis(float degrees, Vector3 axis) {
            var half = degrees * MathF.PI / 360;
            var v = axis * MathF.Sin(half);
            return new Quaternion(v.x, v.y, v.z, MathF.Cos(half));
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2}, {w:F2})";
    }

    public class Shader : Object {
        // The shaders the game ships.
        static readonly Dictionary<string, Shader> game = new() { ["Sons/HDRPLit"] = new Shader { name = "Sons/HDRPLit" } };

        public static Shader Find(string name) => game.GetValueOrDefault(name);
    }

    public class Material : Object {
        public Shader shader { get; set; }
    }

    public class SkinnedMeshRenderer : Component {
        public List<Material> sharedMaterials { get; private set; } = new();
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public uint renderingLayerMask { get; set; } = 1;
        public bool updateWhenOffscreen { get; set; }
        public Material sharedMaterial { get => sharedMaterials[0]; set => sharedMaterials = [value]; }
        /// <summary>
        /// Gives and sets the shared material itself, while Unity's material getter first replaces
        /// it with a copy owned by this renderer.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    /// <summary>
    /// Holds only F6, with the value Unity gives it.
    /// </summary>
    public enum KeyCode { F6 = 287 }

    public static class Input {
        internal static KeyCode? keyDown;

        public static bool GetKeyDown(KeyCode key) => keyDown == key;
    }

    public static class Time {
        public static float deltaTime { get; internal set; }
    }

    // A bundle in plain text, a line an asset or object, a child one space deeper than its parent:
    // "material NAME SHADER", else "NAME" or "NAME MATERIAL..." for one with a skinned renderer;
    // "#" starts a comment line.
    public class AssetBundle : Object {
        readonly Dictionary<string, Object> assets = new();

        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? Read(File.ReadAllText(path)) : null;

        public Object LoadAsset(string name, Type type) => type.IsInstanceOfType(assets.GetValueOrDefault(name)) ? assets[name] : null;

        internal static AssetBundle Read(string text) {
            var bundle = new AssetBundle();
            var path = new List<GameObject>();
            foreach (var line in text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Where(line => line[0] != '#')) {
                var words = line.Trim().Split(' ');
                var depth = line.Length - line.TrimStart().Length;
                if (words[0] == "material") {
                    bundle.assets[words[1]] = new Material { name = words[1], shader = Shader.Find(words[2]) ?? new Shader { name = words[2] } };
                    continue;
                }
                var gameObject = new GameObject(words[0]);
                if (words.Length > 1) {
                    gameObject.AddComponent<SkinnedMeshRenderer>().sharedMaterials.AddRange(words.Skip(1).Select(word => (Material)bundle.assets[word]));
                }
                path.RemoveRange(depth, path.Count - depth);
                path.Add(gameObject);
                if (depth == 0) {
                    bundle.assets[words[0]] = gameObject;
                } else {
                    gameObject.transform.SetParent(path[depth - 1].transform);
                }
            }
            return bundle;
        }
    }
}

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.SceneManagement {
    // The mod only names this namespace.
    public static class SceneManager { }
}
