// Stands in for Unity's UnityEngine (not rebuilt): the components and assets the game uses. Nothing
// is drawn or heard: a renderer holds its material, an AudioSource logs what it plays.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityHost;

namespace UnityEngine {
  public class Camera : Behaviour {
    // World units from the screen's centre to its top edge; the camera looks along +z.
    private const float orthographicSize = 5f;

    public static Camera main {
      // Whichever active camera comes first; Unity returns the first enabled one tagged
      // MainCamera.
      get { return FindObjectOfType<Camera>(); }
    }

    private float PixelsPerUnit {
      get { return Screen.height / (2 * orthographicSize); }
    }

    public Vector3 WorldToScreenPoint(Vector3 position) {
      Vector3 p = (position - transform.position) * PixelsPerUnit;
      return new Vector3(Screen.width / 2f + p.x, Screen.height / 2f + p.y, p.z / PixelsPerUnit);
    }

    internal Vector3 ScreenToWorldPoint(Vector3 screen) {
      return transform.position + new Vector3(screen.x - Screen.width / 2f, screen.y - Screen.height / 2f, 0) * (1 / PixelsPerUnit);
    }
  }

  public static class RectTransformUtility {
    // Screen-space UI: a canvas root at the origin measures in pixels.
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
      // cam is ignored and the result is always true; Unity projects through cam for camera-space
      // canvases.
      localPoint = rect.InverseTransformPoint(screenPoint);
      return true;
    }
  }

  public class Material : Object {
    private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

    public Material(string name) {
      this.name = name;
    }

    public void SetFloat(string propertyName, float value) {
      floats[propertyName] = value;
    }

    public float GetFloat(string propertyName) {
      return floats.TryGetValue(propertyName, out float value) ? value : 0;
    }
  }

  public class Mesh : Object {
    private List<Vector3> vertices = new List<Vector3>();
    private List<Vector3> normals = new List<Vector3>();
    private List<int> triangles = new List<int>();

    public void GetVertices(List<Vector3> result) {
      result.Clear();
      result.AddRange(vertices);
    }

    public void GetNormals(List<Vector3> result) {
      result.Clear();
      result.AddRange(normals);
    }

    /// <summary>
    /// submesh is ignored and all triangles come back, unlike Unity, which returns that submesh's.
    /// </summary>
    public void GetTriangles(List<int> result, int submesh) {
      result.Clear();
      result.AddRange(triangles);
    }

    public void Clear() {
      vertices.Clear();
      normals.Clear();
      triangles.Clear();
    }

    public void SetVertices(List<Vector3> inVertices) {
      vertices = new List<Vector3>(inVertices);
    }

    public void SetTriangles(List<int> inTriangles, int submesh) {
      if (inTriangles.Any(i => i < 0 || i >= vertices.Count)) {
        throw new ArgumentException("Mesh.SetTriangles: an index refers to a vertex the mesh does not hold");
      }
      triangles = new List<int>(inTriangles);
    }

    public void RecalculateNormals() {
      Vector3[] sums = new Vector3[vertices.Count];
      for (int i = 0; i + 2 < triangles.Count; i += 3) {
        Vector3 a = vertices[triangles[i]];
        Vector3 n = Vector3.Cross(vertices[triangles[i + 1]] - a, vertices[triangles[i + 2]] - a);
        for (int j = 0; j < 3; j++) {
          sums[triangles[i + j]] += n;
        }
      }
      normals = sums.Select(n => n.normalized).ToList();
    }
  }

  public class MeshFilter : Component {
    public Mesh mesh;
  }

  public class MeshRenderer : Component {
    public Material material;
  }

  public class Collider : Behaviour {
    public bool isTrigger;
  }

  public class BoxCollider : Collider {
    public Vector3 size = Vector3.one;
  }

  public class SphereCollider : Collider {
  }

  public class MeshCollider : Collider {
    public bool convex;
  }

  public class Rigidbody : Component {
    public bool isKinematic;
  }

  public class TextAsset : Object {
    public TextAsset(string text) {
      this.text = text;
    }

    public string text { get; }
  }

  public class AudioClip : Object {
    public AudioClip(string name) {
      this.name = name;
    }
  }

  public class AudioSource : Behaviour {
    public AudioClip clip;
    public bool loop;

    private bool isPlaying;

    public void Play() {
      isPlaying = true;
      Debug.Log("Sound: plays " + clip.name + (loop ? " (looping)" : ""));
    }

    public void Stop() {
      if (isPlaying) {
        isPlaying = false;
        Debug.Log("Sound: stops " + clip.name);
      }
    }

    public void PlayOneShot(AudioClip oneShot) {
      Debug.Log("Sound: plays " + oneShot.name);
    }
  }

  public class CanvasGroup : Behaviour {
    public float alpha = 1f;
  }

  public static class RenderSettings {
    private static Material currentSkybox;

    public static Material skybox {
      get { return currentSkybox; }
      set {
        currentSkybox = value;
        Debug.Log("Skybox: " + value.name);
      }
    }
  }
}

namespace UnityEngine.UI {
  public class Text : Behaviour {
    public string text;

    public RectTransform rectTransform {
      get { return (RectTransform)transform; }
    }
  }
}
