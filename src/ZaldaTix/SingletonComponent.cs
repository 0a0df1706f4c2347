using UnityEngine;

namespace ZaldaTix {
  /// <summary>
  /// Hands out the scene's one component of type T. A destroyed instance compares equal to null,
  /// so one from an unloaded scene is never returned.
  /// </summary>
  public class SingletonComponent<T> : MonoBehaviour where T : Object {

    private static T instance;

    public static T Instance {
      get {
        if (instance == null) {
          instance = FindObjectOfType<T>();
        }
        return instance;
      }
    }

    protected virtual void Awake() {
      instance = this as T;
    }

  }
}
