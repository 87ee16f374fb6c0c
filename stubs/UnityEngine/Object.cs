// A stand-in for the game engine (see README.md): objects, components and scripts, with the
// activation, copying and destroying that the scripts rely on. Not the engine's own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public override string ToString()
        {
            // Gives the bare name in this stub; Unity appends the type in brackets, as in "Ball
            // (UnityEngine.GameObject)".
            return name;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Copy(original, parent, copy =>
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            });
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Copy(original, parent, copy => { });
        }

        /// <summary>
        /// Removes the object and its children at the end of the frame, or before the next frame runs
        /// when called between frames, or after the delay.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            // Casts to GameObject, so destroying a component throws InvalidCastException in this
            // stub, whereas Unity removes just that component.
            Host.pendingDestroys.Add(((GameObject)obj, Host.now + t));
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        // The copy keeps the whole subtree; references into it point at the copies, others stay.
        private static T Copy<T>(T original, Transform parent, Action<GameObject> place) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            copy.transform.parent = parent;
            place(copy);
            copy.SetActive(source.activeSelf);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform.GetType());
            copy.activeSelf = false;
            copy.tag = source.tag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                map[c] = copy.AddComponent(c.GetType());
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.activeSelf = child.gameObject.activeSelf;
                childCopy.transform.parent = copy.transform;
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engine = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && (engine || f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    {
                        f.SetValue(to, Remap(f.GetValue(from), map));
                    }
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out Object mapped))
            {
                return mapped;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            // Plain class instances and lists keep the same reference in the copy, and arrays are
            // cloned only one level deep; Unity's Instantiate gives the copy its own serializable
            // objects and lists.
            return value;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;

        public string tag = "Untagged";

        public Transform transform { get; }

        /// <summary>With typeof(RectTransform) among the types the object gets a RectTransform.</summary>
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            // Only RectTransform among the types is looked at and the rest are ignored, whereas
            // Unity's constructor adds a component of every listed type.
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Host.objects.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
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
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour script)
            {
                Host.scripts.Add(script);
                SyncTree();
            }
            return component;
        }

        public void SetActive(bool value)
        {
            if (activeSelf != value)
            {
                // OnDisable comes while the objects still count as active, so that a script can
                // still find its children then.
                if (!value)
                {
                    Disable(Scripts().Where(s => s.enabledNow));
                }
                activeSelf = value;
                SyncTree();
            }
        }

        // Brings each script of the subtree in line with its object's activity: Awake (first time
        // only) for all of them, then OnEnable; OnDisable when it stops being active.
        internal void SyncTree()
        {
            MonoBehaviour[] scripts = Scripts().ToArray();
            Disable(scripts.Where(s => s.enabledNow && !s.gameObject.activeInHierarchy));
            foreach (MonoBehaviour script in scripts)
            {
                if (script.gameObject.activeInHierarchy && !script.awoken)
                {
                    script.awoken = true;
                    Host.Send(script, "Awake");
                }
            }
            foreach (MonoBehaviour script in scripts)
            {
                if (script.gameObject.activeInHierarchy && !script.enabledNow)
                {
                    script.enabledNow = true;
                    Host.Send(script, "OnEnable");
                }
            }
        }

        /// <summary>Sends OnDisable and stops the scripts' coroutines.</summary>
        internal static void Disable(IEnumerable<MonoBehaviour> scripts)
        {
            foreach (MonoBehaviour script in scripts.ToArray())
            {
                script.enabledNow = false;
                Host.routines.RemoveAll(r => r.owner == script);
                Host.Send(script, "OnDisable");
            }
        }

        internal IEnumerable<MonoBehaviour> Scripts()
        {
            return Tree().SelectMany(g => g.components.OfType<MonoBehaviour>());
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
            {
                foreach (GameObject g in child.gameObject.Tree())
                {
                    yield return g;
                }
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

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>Without includeInactive, inactive objects and what lies under them are left out.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(gameObject, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject g, bool includeInactive, List<T> found)
        {
            if (includeInactive || g.activeInHierarchy)
            {
                found.AddRange(g.components.OfType<T>());
                foreach (Transform child in g.transform.children)
                {
                    Collect(child.gameObject, includeInactive, found);
                }
            }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool enabledNow;
        internal bool started;

        /// <summary>Runs to the first yield at once; the rest runs in the frames, see Host.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var running = new Host.Routine { owner = this, body = routine };
            // The body runs even when the object is inactive; Unity refuses to start a coroutine
            // on an inactive object and logs an error.
            if (running.Advance())
            {
                Host.routines.Add(running);
            }
        }

        public void Invoke(string methodName, float time)
        {
            Host.invokes.Add((this, methodName, Host.now + time));
        }
    }
}
