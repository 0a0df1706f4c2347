// The start: does Unity's part. Loads "Menu", then plays on the player's typed commands, one a
// line, each doing what a button or the mouse would, and prints what the screen shows after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityHost;
using ZaldaTix;
using ZaldaTix.RollyBalls;
using Object = UnityEngine.Object;

/// <summary>
/// Blank lines and extra spaces give no words, so an empty line runs no frame and leaves the screen
/// as it was.
/// </summary>
public static class Program {
  public static void Main() {
    Console.OutputEncoding = Encoding.UTF8;
    Scenes.Register();
    SceneManager.LoadScene("Menu");
    Engine.Frame();
    Console.WriteLine(Describe());

    string line;
    // Stops on quitting or at end of input; a line is read only after HasQuit has been checked.
    while (!Engine.HasQuit && (line = Console.ReadLine()) != null) {
      Console.WriteLine("> " + line);
      try {
        Run(line);
      } catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is IndexOutOfRangeException) {
        Console.WriteLine("Can't do that now: " + e.Message);
      }
      if (!Engine.HasQuit) {
        Console.WriteLine(Describe());
      }
    }
    // End of input quits as `quit` does.
    if (!Engine.HasQuit) {
      Run("quit");
    }
  }

  public static void Run(string command) {
    string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) {
      return;
    }
    // A missing argument reads as "", so a bare "music" toggles, while a bare "drag" or "wait"
    // fails to parse and is reported.
    string arg = words.Length > 1 ? words[1] : "";
    switch (words[0]) {
      case "play": Find<MenuManager>().StartGame(); break;
      case "settings": PopupManager.Instance.Show("settings", null, null); break;
      case "music" when arg == "on": Find<Pause>().MusicOn(); break;
      case "music" when arg == "off": Find<Pause>().MusicOff(); break;
      case "music": Toggle("MusicToggle").OnClick(); break;
      case "sound": Toggle("SoundToggle").OnClick(); break;
      case "quit":
        UICommunicator communicator = Object.FindObjectOfType<UICommunicator>();
        if (communicator != null) {
          communicator.QuitGame();
        } else {
          Application.Quit();
        }
        return;
      case "drag": Drag(float.Parse(arg, CultureInfo.InvariantCulture)); break;
      case "out": Out(int.Parse(arg)); break;
      case "wait": Frames(float.Parse(arg, CultureInfo.InvariantCulture)); break;
      case "pause": Find<Pause>().StopGame(); break;
      case "resume": Find<Pause>().GoOn(); break;
      case "next": Find<LevelCompletePopup>().Hide(false); break;
      case "menu": Find<LevelCompletePopup>().LoadMenu(); break;
      default: throw new InvalidOperationException("unknown command " + command);
    }
    // One frame after every command, so what it started has run once before the screen is printed;
    // quit returns before this.
    Engine.Frame();
  }

  public static void Frames(float seconds) {
    // Rounds to whole frames; zero or negative seconds run none.
    for (int i = 0; i < Math.Round(seconds / Engine.Step); i++) {
      Engine.Frame();
    }
  }

  // Presses off the screen centre, sweeps the angle around it, ten degrees a frame, and lets go.
  private static void Drag(float degrees) {
    Vector2 centre = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
    // Ten degrees a step, at least one: 95 degrees makes 10 steps of 9.5, and 0 makes one step
    // that never moves off the start, straight right of the centre.
    int steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(degrees) / 10));
    Vector2 mouse = centre;
    for (int i = 0; i <= steps; i++) {
      double angle = degrees * i / steps * Math.PI / 180;
      mouse = centre + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * (UnityEngine.Screen.height / 4f);
      Engine.SetMouse(mouse, true);
      Engine.Frame();
    }
    Engine.SetMouse(mouse, false);
  }

  // Stands in for physics: moves each ball past the maze's edge, into an escape trigger, and runs
  // frames until the fly-out animations end.
  private static void Out(int count) {
    Transform maze = Find<GameManager>().ActiveMainLevelObject.transform;
    // The OutsideCollider under the same parent as the maze; with none, First throws and the
    // command is reported.
    Transform edge = Object.FindObjectsOfType<OutsideCollider>().First(o => o.transform.parent == maze.parent).transform;
    // A count above the balls left moves them all.
    foreach (Sphere ball in BallsInPlay().Take(count)) {
      ball.transform.position = edge.position;
    }
    Frames(0.8f);
  }

  public static IEnumerable<Sphere> BallsInPlay() {
    Transform maze = Find<GameManager>().ActiveMainLevelObject.transform;
    return Object.FindObjectsOfType<Sphere>().Where(s => s.transform.parent == maze);
  }

  private static ToggleSlider Toggle(string name) {
    // Matches by object name, and only active objects are searched, so a closed popup's toggles
    // are not found.
    ToggleSlider toggle = Object.FindObjectsOfType<ToggleSlider>().FirstOrDefault(t => t.name == name);
    return toggle ?? throw new InvalidOperationException("the settings popup is not open");
  }

  private static T Find<T>() where T : Object {
    T found = Object.FindObjectOfType<T>();
    return found != null ? found : throw new InvalidOperationException("no " + typeof(T).Name + " on screen");
  }

  public static string Describe() {
    StringBuilder screen = new StringBuilder("[" + Engine.SceneName + "]\n");
    foreach (Text text in Object.FindObjectsOfType<Text>()) {
      screen.AppendLine("  " + text.name + ": " + text.text);
    }
    string[] popups = Object.FindObjectsOfType<Popup>().Select(p => p.name).ToArray();
    screen.AppendLine("  popups open: " + (popups.Length == 0 ? "none" : string.Join(", ", popups)));
    foreach (ToggleSlider toggle in Object.FindObjectsOfType<ToggleSlider>()) {
      screen.AppendLine("  " + toggle.name + ": " + (toggle.IsOn ? "on" : "off"));
    }
    Pause pause = Object.FindObjectOfType<Pause>();
    if (pause != null) {
      screen.AppendLine("  pause panel: " + (pause.Bg.activeSelf ? "open" : "closed") + ", music: " + (pause.MusicOnObj.activeSelf ? "on" : "off"));
    }
    GameManager game = Object.FindObjectOfType<GameManager>();
    if (game != null) {
      Transform maze = game.ActiveMainLevelObject.transform;
      screen.AppendLine("  maze turn: " + maze.localEulerAngles.z.ToString("0.#", CultureInfo.InvariantCulture) + "°, balls in play: " + BallsInPlay().Count() + ", wall pieces: " + WallPieces(maze));
    }
    return screen.ToString().TrimEnd();
  }

  public static int WallPieces(Transform parent) {
    // Counts MeshColliders in the whole subtree, the given transform included.
    int count = parent.GetComponent<MeshCollider>() != null ? 1 : 0;
    for (int i = 0; i < parent.childCount; i++) {
      count += WallPieces(parent.GetChild(i));
    }
    return count;
  }
}
