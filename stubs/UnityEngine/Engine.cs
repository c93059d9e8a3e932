// Stand-in for the Unity engine's player loop, scenes and instantiation. A host (the example, a
// test) registers scene builders, loads a scene, sets input and advances frames with Engine.Frame.
// Per frame: Start of new scripts, FixedUpdate steps each followed by the plain physics step,
// Update, due Invokes and coroutines, LateUpdate, deferred Destroy, then a pending scene load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Builders of the scenes a Unity project would hold, by name.</summary>
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();

        internal static Scene activeScene = new Scene("");
        static readonly Queue<string> pendingScenes = new Queue<string>();
        static bool loading;
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Empties the scene and the engine's state, as at a fresh start.</summary>
        public static void Reset()
        {
            foreach (var root in activeScene.roots.ToArray()) DestroyNow(root);
            activeScene = new Scene("");
            pendingScenes.Clear();
            pendingDestroy.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.DeleteAll();
            Resources.assets.Clear();
        }

        /// <summary>Runs frames of the given length for the given time.</summary>
        public static void Run(float seconds, float frameTime = 1f / 60f)
        {
            for (float t = 0; t < seconds - frameTime * 0.5f; t += frameTime) Frame(frameTime);
        }

        public static void Frame(float frameTime = 1f / 60f)
        {
            Input.BeginFrame();
            float delta = Math.Min(frameTime, Time.maximumDeltaTime), frameEnd = Time.time + delta;
            StartNew();
            while (Time.fixedTime + Time.fixedDeltaTime <= frameEnd + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.SetTime(Time.fixedTime, Time.fixedDeltaTime);
                StartNew();
                Broadcast("FixedUpdate");
                foreach (var body in Scripts<Rigidbody>()) body.Step(Time.fixedDeltaTime);
            }
            Time.SetTime(frameEnd, delta);
            StartNew();
            Broadcast("Update");
            foreach (var script in Scripts<MonoBehaviour>()) RunTimers(script);
            Broadcast("LateUpdate");
            foreach (var o in pendingDestroy.ToArray()) DestroyNow(o);
            pendingDestroy.Clear();
            while (pendingScenes.Count > 0) LoadNow(pendingScenes.Dequeue());
        }

        internal static void LoadScene(string name)
        {
            // An unknown scene name throws here at once, while Unity's SceneManager.LoadScene logs
            // an error and loads nothing.
            if (!SceneBuilders.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not among the host's scenes.");
            pendingScenes.Enqueue(name);
        }

        static void LoadNow(string name)
        {
            foreach (var root in activeScene.roots.ToArray()) DestroyNow(root);
            activeScene = new Scene(name);
            Time.LevelLoaded();
            // As in a loaded scene, every object exists before the first Awake.
            loading = true;
            try { SceneBuilders[name](); } finally { loading = false; }
            foreach (var root in activeScene.roots.ToArray()) Activate(root);
        }

        internal static void AddRoot(GameObject go) { if (!go.isAsset) activeScene.roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => activeScene.roots.Remove(go);

        /// <summary>Every object of the loaded scene, inactive ones too, parents before children.</summary>
        internal static IEnumerable<GameObject> SceneObjects()
        {
            var stack = new Stack<Transform>(activeScene.roots.Select(r => r.transform).Reverse());
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                yield return t.gameObject;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }

        /// <summary>The live components of type T on active objects of the loaded scene.</summary>
        internal static List<T> Scripts<T>() where T : Component =>
            SceneObjects().ToList().Where(go => go.activeInHierarchy && !go.destroyed)
                .SelectMany(go => go.components.ToArray()).OfType<T>().Where(c => !c.destroyed).ToList();

        static void StartNew()
        {
            foreach (var b in Scripts<MonoBehaviour>())
            {
                if (b.started || !b.enabled || b.destroyed) continue;
                b.started = true;
                Call(b, "Start");
            }
        }

        /// <summary>Sends a message to every enabled script of the loaded scene.</summary>
        public static void Broadcast(string message, object value = null)
        {
            foreach (var b in Scripts<MonoBehaviour>())
                if (b.enabled && !b.destroyed && b.owner.activeInHierarchy) Call(b, message, value);
        }

        /// <summary>Calls a method found by name, private ones too; false when the script has none.</summary>
        internal static bool Call(MonoBehaviour target, string name, object value = null)
        {
            var key = (target.GetType(), name);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var t = target.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                methods[key] = method;
            }
            if (method == null) return false;
            var parameters = method.GetParameters();
            object result;
            try
            {
                result = method.Invoke(target, parameters.Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                // An exception from a script is rethrown with its own stack and leaves Frame, so
                // the rest of that frame's calls are skipped; Unity logs such an exception and
                // goes on with the other scripts.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (result is IEnumerator routine) target.StartCoroutine(routine);
            return true;
        }

        static void RunTimers(MonoBehaviour script)
        {
            foreach (var inv in script.invocations.ToArray())
            {
                if (script.destroyed || inv.due > Time.time + 1e-5f) continue;
                if (inv.repeat < 0) script.invocations.Remove(inv); else inv.due += inv.repeat;
                Call(script, inv.method);
            }
            foreach (var r in script.routines.ToArray())
                if (!script.destroyed && r.resumeAt <= Time.time + 1e-5f) Step(script, r);
        }

        internal static void Step(MonoBehaviour script, MonoBehaviour.Routine r)
        {
            while (r.stack.Count > 0)
            {
                var top = r.stack.Peek();
                if (!top.MoveNext()) { r.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { r.stack.Push(nested); continue; }
                r.resumeAt = top.Current is WaitForSeconds wait ? Time.time + wait.seconds : Time.time + 1e-4f;
                return;
            }
            script.routines.Remove(r);
        }

        /// <summary>Awake and OnEnable for a script on an active object of the scene.</summary>
        internal static void Activate(Behaviour b)
        {
            if (loading || b.owner.isAsset || !b.owner.activeInHierarchy || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (b is MonoBehaviour m) Call(m, "Awake");
            }
            if (b.enabled && !b.enableCalled && !b.destroyed)
            {
                b.enableCalled = true;
                if (b is MonoBehaviour m) Call(m, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            if (loading || go.isAsset || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) if (c is Behaviour b) Activate(b);
            foreach (var child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.enableCalled) return;
            b.enableCalled = false;
            if (b is MonoBehaviour m) Call(m, "OnDisable");
        }

        /// <summary>OnDisable for the scripts of an object that is about to turn inactive.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray()) if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            foreach (var c in go.components.ToArray())
            {
                // An inactive object's coroutines stop; a disabled script's go on.
                if (c is MonoBehaviour m) m.routines.Clear();
                if (c is Behaviour b) Disable(b);
            }
        }

        internal static void Destroy(Object o)
        {
            if (o && !pendingDestroy.Contains(o)) pendingDestroy.Add(o);
        }

        static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyNow(c);
                if (go.transform.parent is null) RemoveRoot(go); else go.transform.parent.children.Remove(go.transform);
            }
            else if (o is Component c)
            {
                if (c is Behaviour b)
                {
                    Disable(b);
                    if (b.awoken && b is MonoBehaviour m) Call(m, "OnDestroy");
                }
                c.owner.components.Remove(c);
            }
            o.destroyed = true;
        }

        /// <summary>Makes an object a prefab asset: outside every scene, getting no messages.</summary>
        public static void MakeAsset(GameObject go)
        {
            if (go.transform.parent is null) RemoveRoot(go);
            foreach (var t in go.GetComponentsInChildren<Transform>()) t.gameObject.isAsset = true;
        }

        internal static Object Instantiate(Object original, bool placed = false, Vector3 position = default, Quaternion rotation = default)
        {
            // With two components of the same type on the object, this returns the copy's first
            // one, whereas Unity returns the copy of the very component that was passed.
            if (original is Component component)
                return ((GameObject)Instantiate(component.gameObject, placed, position, rotation)).GetComponent(component.GetType());
            var source = (GameObject)original;

            // The copy is built inactive, its references inside the hierarchy remapped, then woken.
            var map = new Dictionary<object, object>();
            var copy = CloneHierarchy(source, null, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
            copy.name = source.name + "(Clone)";
            if (placed) copy.transform.SetPositionAndRotation(position, rotation);
            if (source.activeSelf) copy.SetActive(true);
            return copy;
        }

        static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            if (parent is null) copy.SetActive(false); else copy.transform.SetParent(parent);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CloneHierarchy(child.gameObject, copy.transform, map);
                if (!child.gameObject.activeSelf) childCopy.SetActive(false);
            }
            return copy;
        }

        /// <summary>Serialized fields: all of the engine's own, and public or [SerializeField] ones of scripts.</summary>
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    bool engineType = t.Assembly == typeof(Engine).Assembly;
                    // Public readonly fields are copied here too, while Unity's serializer leaves
                    // readonly fields out.
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    f.SetValue(to, Copy(f.GetValue(from), map));
                }
        }

        static object Copy(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            if (value is Object) return value;
            var type = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(Copy(item, map));
                return copy;
            }
            if (type.IsValueType && type.Assembly == typeof(Engine).Assembly) return value;
            if (type.IsSerializable)
            {
                var copy = Activator.CreateInstance(type, true);
                // Recording the copy makes two fields that share one plain serializable object
                // share one copy in the clone; Unity serializes such objects inline by value, so
                // its clone gets separate copies.
                if (!type.IsValueType) map[value] = copy;
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }

}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// This is a class here, while Unity's Scene is a struct.
    /// </summary>
    public sealed class Scene
    {
        internal readonly List<GameObject> roots = new List<GameObject>();

        internal Scene(string name) { this.name = name; }

        public string name { get; }
        public GameObject[] GetRootGameObjects() => roots.ToArray();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => Engine.activeScene;

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}
