/*
 * Part of the stand-in for the Unity engine: Object with Unity's fake null, GameObject with its
 * components, Component, Behaviour and MonoBehaviour, and the attributes the game's scripts carry.
 * Destroy is deferred to the end of the frame; Instantiate deep-copies a GameObject tree and copies
 * meshes and materials. The scene itself (every live object and behaviour) is kept by Engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unity's enum also has Plane and Quad, which this stub leaves out, so CreatePrimitive can
    /// make only these four shapes.
    /// </summary>
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }
    public enum RuntimeInitializeLoadType { AfterSceneLoad }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrderAttribute : Attribute
    {
        public DefaultExecutionOrderAttribute(int order) { this.order = order; }
        public int order { get; }
    }

    /// <summary>Marks a static method that the player calls once the scene has loaded.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        /// <summary>
        /// The load type is ignored in this stub; Unity keeps it in the attribute's loadType
        /// property and also offers a constructor without one.
        /// </summary>
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    public class Object
    {
        static int lastId;
        internal int id = ++lastId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return id; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object target) { if (target) Engine.QueueDestroy(target); }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (T)original.Copy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = source.CloneTree(map, parent);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map) if (pair.Value is Component c) c.Remap(map);
            clone.WakeTree();
            return (T)map[original];
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var o in Engine.Live<T>()) return o;
            return null;
        }

        /// <summary>A copy of a plain asset (mesh, material, texture); GameObjects go through CloneTree.</summary>
        internal virtual Object Copy()
        {
            var copy = (Object)MemberwiseClone();
            copy.id = ++lastId;
            return copy;
        }
        /// <summary>Called once when the object is really destroyed, at the end of the frame.</summary>
        internal virtual void OnDestroyed() { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.objects.Add(this);
        }
        GameObject(string name, Transform transform)
        {
            this.name = name;
            this.transform = transform;
            Engine.objects.Add(this);
        }

        /// <summary>A model asset: a GameObject that is not part of the scene, only copied by Instantiate.</summary>
        internal static GameObject Asset(string name)
        {
            var asset = new GameObject(name);
            Engine.objects.Remove(asset);
            return asset;
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        /// <summary>
        /// Unlike Unity, no OnDisable runs when the object is deactivated and no OnEnable runs when
        /// it is activated. Activation only awakes the behaviours in the tree that were never
        /// awoken.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (value && activeInHierarchy) WakeTree();
        }

        void Attach(Component component)
        {
            component.go = this;
            components.Add(component);
            component.OnAttached();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.Register(behaviour);
                if (activeInHierarchy) behaviour.Wake();
            }
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (var c in components) if (c is T found && !c.destroyed) return found;
            return null;
        }
        public T GetComponentInChildren<T>() where T : class
        {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : null;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }
        internal void Collect<T>(List<T> found, bool includeInactive) where T : class
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components) if (c is T item && !c.destroyed) found.Add(item);
            foreach (var child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
            }
            return go;
        }

        /// <summary>
        /// Awakes the behaviours of this active tree that were added while it was inactive, parents
        /// first, as Unity does on activation.
        /// </summary>
        internal void WakeTree()
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToArray()) if (c is MonoBehaviour b && !b.destroyed) b.Wake();
            foreach (var child in transform.children.ToArray()) child.gameObject.WakeTree();
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map, Transform parent)
        {
            var transformCopy = (Transform)transform.CloneFor(null);
            var copy = new GameObject(name, transformCopy) { layer = layer, tag = tag, active = active };
            map[this] = copy;
            map[transform] = transformCopy;
            transformCopy.go = copy;
            copy.components.Add(transformCopy);
            transformCopy.SetParent(parent, false);
            foreach (var c in components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = c.CloneFor(copy);
                map[c] = cc;
                copy.components.Add(cc);
                cc.OnAttached();
                if (cc is MonoBehaviour b) Engine.Register(b);
            }
            foreach (var child in transform.children.ToArray()) child.gameObject.CloneTree(map, transformCopy);
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }

        public T GetComponent<T>() where T : class { return go.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class { return go.GetComponentsInChildren<T>(includeInactive); }

        /// <summary>Called when the component joins its GameObject (after AddComponent or a clone).</summary>
        internal virtual void OnAttached() { }

        internal Component CloneFor(GameObject owner)
        {
            var copy = (Component)Copy();
            copy.go = owner;
            copy.CopyState();
            return copy;
        }
        /// <summary>Replaces the shared lists and arrays a memberwise clone took with its own copies.</summary>
        internal virtual void CopyState() { }

        /// <summary>
        /// Points the copy's references to objects inside the copied tree at their copies, as
        /// Instantiate does in Unity.
        /// </summary>
        internal void Remap(Dictionary<Object, Object> map)
        {
            for (var type = GetType(); type != typeof(Component) && type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly && type.Assembly == typeof(Object).Assembly) continue;
                    var value = field.GetValue(this);
                    if (value is Object o && map.TryGetValue(o, out var replacement)) field.SetValue(this, replacement);
                    else if (value is Object[] array)
                    {
                        var copy = (Object[])array.Clone();
                        for (var i = 0; i < copy.Length; i++) if (copy[i] != null && map.TryGetValue(copy[i], out var r)) copy[i] = r;
                        field.SetValue(this, copy);
                    }
                }
            }
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        /// <summary>
        /// Setting enabled only stores the flag in this stub, whereas Unity calls OnEnable or
        /// OnDisable on the change while the object is active.
        /// </summary>
        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
        public bool isActiveAndEnabled { get { return isEnabled && go != null && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal int order;
        internal Action update, lateUpdate, onGUI, onDestroy, onApplicationQuit;
        internal Action<bool> onApplicationFocus;

        internal void Bind()
        {
            order = GetType().GetCustomAttribute<DefaultExecutionOrderAttribute>()?.order ?? 0;
            update = Callback<Action>("Update");
            lateUpdate = Callback<Action>("LateUpdate");
            onGUI = Callback<Action>("OnGUI");
            onDestroy = Callback<Action>("OnDestroy");
            onApplicationQuit = Callback<Action>("OnApplicationQuit");
            onApplicationFocus = Callback<Action<bool>>("OnApplicationFocus");
        }

        T Callback<T>(string method) where T : Delegate
        {
            var parameters = typeof(T) == typeof(Action) ? Type.EmptyTypes : new[] { typeof(bool) };
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                if (info != null && info.ReturnType == typeof(void)) return (T)Delegate.CreateDelegate(typeof(T), this, info);
            }
            return null;
        }

        internal void Wake()
        {
            if (awoken) return;
            awoken = true;
            var awake = Callback<Action>("Awake");
            if (awake != null) Engine.Invoke(awake);
        }

        internal bool Runs { get { return awoken && !destroyed && enabled && go.activeInHierarchy; } }

        /// <summary>
        /// Unity refuses to start a coroutine on an inactive GameObject and logs an error. This
        /// stub starts it anyway and runs it to its first yield at once, whatever the state of the
        /// object or behaviour.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A running coroutine with the scaled time it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        float resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Waiting { get { return Time.time < resumeAt; } }

        /// <summary>Runs to the next yield: null waits a frame, WaitForSeconds its scaled time.</summary>
        internal void Step()
        {
            if (done) return;
            bool advanced;
            try { advanced = routine.MoveNext(); }
            catch (Exception error) { Debug.LogException(error); done = true; return; }
            // Only WaitForSeconds sets a wait here. A yielded Coroutine or any other instruction
            // is not waited on, unlike Unity, which waits until a yielded Coroutine finishes.
            if (!advanced) done = true;
            else if (routine.Current is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
        }
    }
}
