// Stands in for Unity's UnityEngine (not rebuilt): time, input, screen, logging, PlayerPrefs,
// Application, scene loading and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityHost;

namespace UnityEngine {
  public static class Time {
    // Scaled: a timeScale of 0 stops both.
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
    public static float timeScale { get; set; } = 1f;
  }

  public static class Input {
    internal static bool buttonDown;
    internal static bool buttonWasDown;

    public static Vector3 mousePosition { get; internal set; }

    public static bool GetMouseButtonDown(int button) {
      return button == 0 && buttonDown && !buttonWasDown;
    }

    public static bool GetMouseButton(int button) {
      return button == 0 && buttonDown;
    }
  }

  public static class Screen {
    public static int width { get; } = 1080;
    public static int height { get; } = 1920;
  }

  public static class Debug {
    public static void Log(object message) {
      Console.WriteLine(message);
    }
  }

  /// <summary>
  /// Kept in a file under Application.persistentDataPath, so values last between runs.
  /// </summary>
  public static class PlayerPrefs {
    private static string FilePath {
      get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
    }

    private static Dictionary<string, int> Read() {
      return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(FilePath)) : new Dictionary<string, int>();
    }

    public static int GetInt(string key, int defaultValue = 0) {
      return Read().TryGetValue(key, out int value) ? value : defaultValue;
    }

    public static void SetInt(string key, int value) {
      Dictionary<string, int> values = Read();
      values[key] = value;
      Directory.CreateDirectory(Application.persistentDataPath);
      File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
    }
  }

  public static class Application {
    /// <summary>
    /// The folder named by UNITY_PERSISTENT_DATA_PATH, so tests and tries can use their own.
    /// </summary>
    public static string persistentDataPath {
      get {
        return Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
          ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", "RollyBalls");
      }
    }

    /// <summary>
    /// Sends OnApplicationQuit to every active script; the host then ends.
    /// </summary>
    public static void Quit() {
      foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>().Where(mb => mb.awoken)) {
        Engine.Send(mb, "OnApplicationQuit");
      }
      Engine.HasQuit = true;
    }
  }

  public class SerializeField : Attribute {
  }

  public class HeaderAttribute : Attribute {
    public HeaderAttribute(string header) {
    }
  }

  public class SpaceAttribute : Attribute {
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class RequireComponent : Attribute {
    public Type m_Type0;

    public RequireComponent(Type requiredComponent) {
      m_Type0 = requiredComponent;
    }
  }
}

namespace UnityEngine.SceneManagement {
  public static class SceneManager {
    /// <summary>
    /// Unloads the current scene's objects, then builds the named scene with the host's builder.
    /// </summary>
    public static void LoadScene(string sceneName) {
      Engine.LoadScene(sceneName);
    }
  }
}
