using System.Collections.Generic;
using UnityEngine;

namespace ZaldaTix {
  /// <summary>
  /// Reuses copies of a prefab. Returned objects go inactive and back under the pool's parent, so
  /// destroying whatever they were parented to never destroys them.
  /// </summary>
  public class ObjectPool {

    public enum PoolBehaviour {
      GameObject
    }

    /// <summary>
    /// Which pool made each object, for ReturnObjectToPool; entries are never removed.
    /// </summary>
    private static readonly Dictionary<GameObject, ObjectPool> owners = new Dictionary<GameObject, ObjectPool>();

    private readonly GameObject prefab;
    private readonly Transform parent;
    private readonly List<GameObject> objects = new List<GameObject>();

    public ObjectPool(GameObject prefab, int initialCount, Transform parent, PoolBehaviour poolBehaviour) {
      this.prefab = prefab;
      this.parent = parent;

      for (int i = 0; i < initialCount; i++) {
        CreateObject();
      }
    }

    public T GetObject<T>() where T : Component {
      // The first inactive copy is reused; a new one is made only when all are in use.
      GameObject obj = objects.Find(o => !o.activeSelf);
      if (obj == null) {
        obj = CreateObject();
      }

      obj.SetActive(true);
      return obj.GetComponent<T>();
    }

    public void ReturnAllObjectsToPool() {
      foreach (GameObject obj in objects) {
        Return(obj);
      }
    }

    public static void ReturnObjectToPool(GameObject obj) {
      // An object no pool made throws KeyNotFoundException.
      owners[obj].Return(obj);
    }

    private GameObject CreateObject() {
      GameObject obj = Object.Instantiate(prefab, parent, false);
      objects.Add(obj);
      owners[obj] = this;
      // New copies start inactive, like returned ones.
      Return(obj);
      return obj;
    }

    private void Return(GameObject obj) {
      obj.SetActive(false);
      obj.transform.SetParent(parent, false);
    }

  }
}
