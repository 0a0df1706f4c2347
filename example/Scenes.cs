// The host's part: builds the scenes "Menu" and "Main" as Unity would load them, their fields set
// before Awake (through reflection where they are private). Art is a blank placeholder: named
// materials and empty meshes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityHost;
using ZaldaTix;
using ZaldaTix.RollyBalls;
using ZaldaTix.WordBlocks;

public static class Scenes {
  public static void Register() {
    Engine.RegisterScene("Menu", BuildMenu);
    Engine.RegisterScene("Main", BuildMain);
  }

  private static void BuildMenu() {
    Transform canvas = Add<RectTransform>("Canvas");
    Add<MenuManager>("MenuManager").LevelText = AddText("LevelText", canvas);
    Add<MenuSpin>("MenuSpin");
    Add<SkyboxChanger>("SkyboxChanger").skyboxes = Skyboxes();
    Add<SkyboxRotator>("SkyboxRotator");
    Add<UICommunicator>("UICommunicator");
    AddSounds(Sound("music", SoundManager.SoundType.Music));

    SettingsPopup settings = Add<SettingsPopup>("SettingsPopup", canvas);
    // Private serialized fields go in by reflection, as the editor would fill them.
    Set(settings, "musicToggle", Add<ToggleSlider>("MusicToggle", settings.transform));
    Set(settings, "soundToggle", Add<ToggleSlider>("SoundToggle", settings.transform));
    AddPopups(("settings", settings));
  }

  private static void BuildMain() {
    Transform canvas = Add<RectTransform>("Canvas");
    GameManager game = Add<GameManager>("GameManager");
    game.skyboxes = Skyboxes();
    // The first skybox is shown from the start.
    RenderSettings.skybox = game.skyboxes[0];
    Set(game, "levelInfos", LevelInfos());

    Sphere ball = Add<Sphere>("Ball");
    ball.gameObject.AddComponent<MeshRenderer>();
    ball.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
    // The scene object itself goes to Engine.MakePrefab, and the field holds that same component.
    Set(game, "ballPrefab", Prefab(ball));
    MeshFilter cylinder = Add<MeshFilter>("Cylinder");
    cylinder.mesh = new Mesh();
    cylinder.gameObject.AddComponent<MeshRenderer>();
    // This field holds a GameObject, not a component.
    Set(game, "cylinderPrefab", Prefab(cylinder).gameObject);
    Set(game, "wallMaterial", new Material("Wall"));
    Set(game, "ballMaterials", new List<Material> { new Material("Ball 0"), new Material("Ball 1"), new Material("Ball 2") });

    Set(game, "levelNumberText", AddText("LevelNumberText", canvas));
    Set(game, "scoreText", AddText("ScoreText", canvas));
    Set(game, "ballsLeftText", AddText("BallsLeftText", canvas));
    // A null parent leaves the text at the scene root, outside the canvas.
    Set(game, "ballScoreTextPrefab", Prefab(AddText("BallScoreText", null)));
    Set(game, "ballScoreTextContainer", Add<RectTransform>("BallScoreTexts", canvas));
    LevelNotch notch = Add<LevelNotch>("LevelNotch");
    notch.active = Add<RectTransform>("Active", notch.transform).gameObject;
    notch.completed = Add<RectTransform>("Completed", notch.transform).gameObject;
    Set(game, "levelNotchPrefab", Prefab(notch));
    Set(game, "levelNotchContainer", Add<RectTransform>("LevelNotches", canvas));

    Add<Camera>("Main Camera").transform.localPosition = new Vector3(0, 0, -10);

    Pause pause = Add<Pause>("Pause", canvas);
    pause.Bg = Add<RectTransform>("Bg", pause.transform).gameObject;
    // The pause panel starts closed.
    pause.Bg.SetActive(false);
    pause.MusicOnObj = Add<RectTransform>("MusicOnObj", pause.transform).gameObject;
    pause.MusicOffObj = Add<RectTransform>("MusicOffObj", pause.transform).gameObject;
    // Only the music-on marker shows at the start.
    pause.MusicOffObj.SetActive(false);
    pause.BgMusic = new GameObject("BgMusic");
    // BgMusic is a root object of its own; its child carries the music source.
    Add<AudioSource>("Music", pause.BgMusic.transform).clip = new AudioClip("music");

    Add<SaveManager>("SaveManager");
    AddSounds(Sound("ball-out", SoundManager.SoundType.SoundEffect), Sound("level-complete", SoundManager.SoundType.SoundEffect), Sound("music", SoundManager.SoundType.Music));

    LevelCompletePopup popup = Add<LevelCompletePopup>("LevelCompletePopup", canvas);
    Set(popup, "levelNumberText", AddText("PopupLevelText", popup.transform));
    Set(popup, "scoreText", AddText("PopupScoreText", popup.transform));
    Set(popup, "ballIncreaseText", AddText("BallIncreaseText", popup.transform));
    AddPopups(("level_complete", popup));

    Add<MobileAdsManager>("MobileAdsManager");
    Add<SkyboxRotator>("SkyboxRotator");
  }

  // One level a group of files named LEVEL-OBJECT.json, in name order.
  private static IList LevelInfos() {
    // LevelInfo is a private nested type, so the list and its items are made through reflection;
    // CreateInstance with true allows a non-public constructor.
    Type infoType = typeof(GameManager).GetNestedType("LevelInfo", BindingFlags.NonPublic);
    IList infos = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(infoType));
    string folder = Path.Combine(AppContext.BaseDirectory, "ZaldaTix", "RollyBalls", "Levels");
    // Files group by the text before the first '-', in plain string order: 1-a.json, 1-b.json and
    // 2-a.json make two levels, and 10-a.json sorts before 2-a.json.
    foreach (IGrouping<string, string> level in Directory.GetFiles(folder, "*.json").OrderBy(f => f).GroupBy(f => Path.GetFileName(f).Split('-')[0])) {
      object info = Activator.CreateInstance(infoType, true);
      infoType.GetField("levelFiles").SetValue(info, level.Select(f => new TextAsset(File.ReadAllText(f))).ToList());
      infos.Add(info);
    }
    return infos;
  }

  private static Material[] Skyboxes() {
    return new[] { new Material("Skybox Dawn"), new Material("Skybox Dusk"), new Material("Skybox Night") };
  }

  private static SoundManager.SoundInfo Sound(string id, SoundManager.SoundType type) {
    return new SoundManager.SoundInfo { id = id, audioClip = new AudioClip(id), type = type };
  }

  private static void AddSounds(params SoundManager.SoundInfo[] sounds) {
    // Each scene gets its own SoundManager, holding only the sounds listed.
    Set(Add<SoundManager>("SoundManager"), "soundInfos", sounds.ToList());
  }

  // Popups stay inactive until shown.
  private static void AddPopups(params (string id, Popup popup)[] popups) {
    foreach ((string id, Popup popup) in popups) {
      // FindObjectsOfType skips inactive popups, so Describe lists only open ones.
      popup.gameObject.SetActive(false);
    }
    Set(Add<PopupManager>("PopupManager"), "popupInfos", popups.Select(p => new PopupManager.PopupInfo { popupId = p.id, popup = p.popup }).ToList());
  }

  private static T Add<T>(string name, Transform parent = null) where T : Component {
    GameObject go = new GameObject(name);
    // false keeps the new object's local position, rotation and scale as they are.
    go.transform.SetParent(parent, false);
    return go.AddComponent<T>();
  }

  private static Text AddText(string name, Transform parent) {
    return Add<RectTransform>(name, parent).gameObject.AddComponent<Text>();
  }

  private static T Prefab<T>(T component) where T : Component {
    Engine.MakePrefab(component.gameObject);
    return component;
  }

  private static void Set(object target, string field, object value) {
    // A misspelt name makes GetField return null and fails here with NullReferenceException;
    // private fields of a base class are not found.
    target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
  }
}
