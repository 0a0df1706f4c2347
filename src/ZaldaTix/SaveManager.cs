using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace ZaldaTix {
  public interface ISaveable {
    string SaveId { get; }
    Dictionary<string, object> Save();
  }

  /// <summary>
  /// Keeps every registered saveable's data in one file, written when the scene unloads and when
  /// the application quits.
  /// </summary>
  public class SaveManager : SingletonComponent<SaveManager> {

    private readonly List<ISaveable> saveables = new List<ISaveable>();

    private string SavePath {
      get { return Path.Combine(Application.persistentDataPath, "save.json"); }
    }

    public void Register(ISaveable saveable) {
      saveables.Add(saveable);
    }

    /// <summary>
    /// Returns the data saved under the saveable's SaveId, or null when there is none.
    /// </summary>
    public JSONNode LoadSave(ISaveable saveable) {
      if (!File.Exists(SavePath)) {
        return null;
      }

      using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(SavePath))) {
        JsonElement data;
        return document.RootElement.TryGetProperty(saveable.SaveId, out data) ? new JSONNode(data.Clone()) : null;
      }
    }

    private void OnDestroy() {
      Save();
    }

    private void OnApplicationQuit() {
      Save();
    }

    private void Save() {
      Dictionary<string, object> data = new Dictionary<string, object>();
      foreach (ISaveable saveable in saveables) {
        data[saveable.SaveId] = saveable.Save();
      }

      Directory.CreateDirectory(Application.persistentDataPath);
      File.WriteAllText(SavePath, JsonSerializer.Serialize(data));
    }

  }
}
