// Stands in for Unity's UnityEngine (not rebuilt): Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform and RectTransform, as far as the game calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityHost;

namespace UnityEngine {
  public class Object {
    [NonSerialized] internal bool destroyed;

    public virtual string name { get; set; }

    // A destroyed Object compares equal to null, as in Unity.
    public static bool operator ==(Object a, Object b) {
      bool aNull = ReferenceEquals(a, null) || a.destroyed;
      bool bNull = ReferenceEquals(b, null) || b.destroyed;
      return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) {
      return !(a == b);
    }

    public override bool Equals(object other) {
      return other is Object o ? this == o : other == null && destroyed;
    }

    public override int GetHashCode() {
      return base.GetHashCode();
    }

    /// <summary>
    /// Copies the hierarchy and its components' field values; fields that point inside the
    /// original point at the copies.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Transform parent = null, bool instantiateInWorldSpace = false) {
      Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
      GameObject copy = CloneTree(original, copies);
      foreach (KeyValuePair<Object, Object> pair in copies) {
        if (pair.Key is Component) {
          for (Type t = pair.Key.GetType(); t != typeof(Object); t = t.BaseType) {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
              // Every instance field without NonSerialized is copied, including private ones
              // without SerializeField, and a list or array field ends up with the same instance
              // in both objects. Unity copies only serialized fields and gives the clone its own
              // lists and arrays.
              if (!f.IsDefined(typeof(NonSerializedAttribute))) {
                object value = f.GetValue(pair.Key);
                f.SetValue(pair.Value, value is Object o && copies.TryGetValue(o, out Object c) ? c : value);
              }
            }
          }
        }
      }
      copy.name = original.name + "(Clone)";
      copy.transform.SetParent(parent, instantiateInWorldSpace);
      Engine.Awaken(copy);
      return copy;
    }

    private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> copies) {
      GameObject copy = new GameObject(original.name);
      copy.activeSelf = original.activeSelf;
      copies[original] = copy;
      if (original.transform is RectTransform) {
        copy.AddComponent<RectTransform>();
      }
      copies[original.transform] = copy.transform;
      foreach (Component c in original.components.Skip(1)) {
        copies[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
      }
      foreach (Transform child in original.transform.children) {
        CloneTree(child.gameObject, copies).transform.SetParent(copy.transform, false);
      }
      return copy;
    }

    /// <summary>
    /// The object and its children leave the scene at once; OnDestroy runs on each awoken script.
    /// </summary>
    public static void Destroy(Object obj) {
      if (obj is GameObject go && obj != null) {
        go.transform.SetParent(null, false);
        DestroyTree(go);
      } else if (obj is Component c && obj != null) {
        c.gameObject.components.Remove(c);
        DestroyComponent(c);
      } else if (obj != null) {
        obj.destroyed = true;
      }
    }

    private static void DestroyTree(GameObject go) {
      foreach (Transform child in go.transform.children.ToArray()) {
        DestroyTree(child.gameObject);
      }
      foreach (Component c in go.components) {
        DestroyComponent(c);
      }
      go.destroyed = true;
      Engine.objects.Remove(go);
    }

    private static void DestroyComponent(Component c) {
      // Only OnDestroy is sent here, while Unity first sends OnDisable to a script that is enabled
      // and active.
      if (c is MonoBehaviour mb && mb.awoken) {
        Engine.Send(mb, "OnDestroy");
      }
      c.destroyed = true;
    }

    public static T FindObjectOfType<T>() where T : Object {
      return FindObjectsOfType<T>().FirstOrDefault();
    }

    public static T[] FindObjectsOfType<T>() where T : Object {
      // Only components are searched, so FindObjectsOfType<GameObject> gives an empty array,
      // whereas Unity returns the active GameObjects.
      return Engine.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();
    }
  }

  public sealed class GameObject : Object {
    [NonSerialized] internal readonly List<Component> components = new List<Component>();
    [NonSerialized] internal bool inScene = true;

    public GameObject(string name = "New Game Object") {
      this.name = name;
      Attach(new Transform());
      Engine.objects.Add(this);
    }

    public bool activeSelf { get; internal set; } = true;

    public bool activeInHierarchy {
      get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
    }

    public Transform transform {
      get { return (Transform)components[0]; }
    }

    public void SetActive(bool value) {
      activeSelf = value;
      Engine.Awaken(this);
    }

    internal Component Attach(Component c) {
      c.go = this;
      components.Add(c);
      return c;
    }

    public T AddComponent<T>() where T : Component {
      return (T)AddComponent(typeof(T));
    }

    public Component AddComponent(Type type) {
      foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true)) {
        if (GetComponent(required.m_Type0) == null) {
          AddComponent(required.m_Type0);
        }
      }
      Component c = (Component)Activator.CreateInstance(type, true);
      if (c is Transform t) {
        // A RectTransform takes the place of the Transform, as in Unity.
        Transform old = transform;
        t.go = this;
        components[0] = t;
        t.localPosition = old.localPosition;
        t.localRotation = old.localRotation;
        t.localScale = old.localScale;
        t.children.AddRange(old.children);
        t.children.ForEach(child => child.parentTransform = t);
        t.parentTransform = old.parentTransform;
        if (t.parentTransform != null) {
          List<Transform> siblings = t.parentTransform.children;
          siblings[siblings.IndexOf(old)] = t;
        }
        return t;
      }
      Attach(c);
      Engine.Awaken(this);
      return c;
    }

    public T GetComponent<T>() {
      return components.OfType<T>().FirstOrDefault();
    }

    public Component GetComponent(Type type) {
      return components.FirstOrDefault(type.IsInstanceOfType);
    }

    /// <summary>
    /// Calls the named method, private ones too, on every script of this object.
    /// </summary>
    public void SendMessage(string methodName, object value = null) {
      foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray()) {
        Engine.Send(mb, methodName, value);
      }
    }
  }

  public class Component : Object {
    [NonSerialized] internal GameObject go;

    public GameObject gameObject {
      get { return go; }
    }

    public Transform transform {
      get { return go.transform; }
    }

    public override string name {
      get { return go.name; }
      set { go.name = value; }
    }

    public T GetComponent<T>() {
      return go.GetComponent<T>();
    }

    public void SendMessage(string methodName, object value = null) {
      go.SendMessage(methodName, value);
    }
  }

  public class Behaviour : Component {
    /// <summary>
    /// This is a plain field, so changing it sends no OnEnable or OnDisable, unlike Unity, where
    /// setting enabled does.
    /// </summary>
    public bool enabled = true;
  }

  public class MonoBehaviour : Behaviour {
    [NonSerialized] internal bool awoken;
    [NonSerialized] internal bool started;
  }

  public class Transform : Component {
    [NonSerialized] internal Transform parentTransform;
    [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public Transform parent {
      get { return parentTransform; }
    }

    public int childCount {
      get { return children.Count; }
    }

    public Transform GetChild(int index) {
      return children[index];
    }

    public void SetParent(Transform newParent) {
      SetParent(newParent, true);
    }

    public void SetParent(Transform newParent, bool worldPositionStays) {
      Vector3 worldPosition = position;
      Quaternion worldRotation = rotation;
      Vector3 worldScale = lossyScale;
      if (parentTransform != null) {
        parentTransform.children.Remove(this);
      }
      parentTransform = newParent;
      if (newParent != null) {
        newParent.children.Add(this);
      }
      if (worldPositionStays) {
        position = worldPosition;
        rotation = worldRotation;
        Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
        localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
      }
    }

    public Vector3 position {
      get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
      set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
    }

    public Quaternion rotation {
      get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
      set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
    }

    public Vector3 lossyScale {
      get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
    }

    public Vector3 localEulerAngles {
      get { return localRotation.eulerAngles; }
      set { localRotation = Quaternion.Euler(value); }
    }

    public void Rotate(float xAngle, float yAngle, float zAngle) {
      localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
    }

    public void Rotate(Vector3 axis, float angle) {
      localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
    }

    public Vector3 TransformPoint(Vector3 point) {
      Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
      return parentTransform == null ? p : parentTransform.TransformPoint(p);
    }

    public Vector3 InverseTransformPoint(Vector3 point) {
      Vector3 p = Quaternion.Inverse(localRotation) * ((parentTransform == null ? point : parentTransform.InverseTransformPoint(point)) - localPosition);
      return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
    }
  }

  public class RectTransform : Transform {
    public Vector2 anchoredPosition {
      // The stub has no anchors or pivot, so this is simply localPosition's x and y. In Unity the
      // two agree only when the anchors sit at the parent's pivot.
      get { return localPosition; }
      set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
    }
  }
}
