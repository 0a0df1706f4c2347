/*
 * Plays the game headlessly under xUnit. Each test loads scenes through the UnityHost engine and
 * drives them with Program's text commands or with raw mouse input and frames. It then checks
 * shown Text values, object counts, transforms, stored prefs and the console log. The constructor
 * resets state shared across the process before every test: the registered scenes and current
 * scene, the console writer, the data folder variable and the time scale. That sharing is why
 * parallel runs are switched off for the assembly. LoadMain fakes a mid-level save, so a test can
 * start on any maze with any ball count and score.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityHost;
using Xunit;
using ZaldaTix;
using ZaldaTix.RollyBalls;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Every test starts on a fresh data folder and plays through the example's scenes and commands.
public class GameTests {
  /// <summary>
  /// Receives everything written to Console during a test, because sounds, ads and skybox changes
  /// are checked only as lines such as "Sound: plays ball-out" in this text.
  /// </summary>
  private readonly StringWriter log = new StringWriter();

  public GameTests() {
    // Scenes are registered before anything loads, and loading the empty scene clears what the
    // previous test left. Console is redirected only afterwards, so output from that unloading
    // goes to the previous test's writer.
    Scenes.Register();
    Engine.RegisterScene("Empty", () => { });
    SceneManager.LoadScene("Empty");
    // A new temp folder per test means PlayerPrefs and save.json start absent. The menu therefore
    // shows level 1, and Main opens on its first maze with 15 balls.
    Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "rollyballs-" + Guid.NewGuid()));
    Console.SetOut(log);
    // timeScale is static and some tests set it to 0, so every test must put it back to 1.
    Time.timeScale = 1;
  }

  private static void Load(string scene) {
    // One Engine.Frame runs after the load, so assertions see the scene after a first frame rather
    // than straight after building.
    SceneManager.LoadScene(scene);
    Engine.Frame();
  }

  // Starts Main from a save, as after quitting mid-level.
  private static void LoadMain(int level, int mazeIndex, int total, int ballsOut, int score = 0, int levelsTillIncrease = 10) {
    // Leaving for the empty scene first lets Main be built anew from this save. The JSON holds the
    // level index, the maze index within that level, total balls, balls already out, score and
    // levels left before the next ball increase. For example, LoadMain(1, 0, 15, 14) starts the
    // second level's first maze with one ball left to go.
    Load("Empty");
    Directory.CreateDirectory(Application.persistentDataPath);
    File.WriteAllText(Path.Combine(Application.persistentDataPath, "save.json"),
      $"{{\"game\":{{\"activeLevelIndex\":{level},\"activeLevelObjIndex\":{mazeIndex},\"numSpheresTotal\":{total},\"numSpheresOut\":{ballsOut},\"score\":{score},\"numLevelsLeftTillBallIncrease\":{levelsTillIncrease}}}}}");
    Load("Main");
  }

  private static string Shown(string textName) {
    // Only active objects are searched, so a hidden or destroyed text gives null, and some tests
    // assert exactly that.
    return Object.FindObjectsOfType<Text>().FirstOrDefault(t => t.name == textName)?.text;
  }

  private static Transform Maze(int index) {
    // Mazes are counted among active transforms in creation order, so index 0 is the current
    // level's first maze; ElementAt throws when there are fewer.
    return Object.FindObjectsOfType<Transform>().Where(t => t.name == "main-level-obj").ElementAt(index);
  }

  private static string LevelFile(string name) {
    // Level files are read from the copies placed beside the test binaries, not from the source
    // tree.
    return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ZaldaTix", "RollyBalls", "Levels", name));
  }

  [Fact]
  public void LevelFilesGiveTheirWallFlags() {
    // The flags are nested lists indexed [row][index]. This circle level has four rows, with four
    // removed circle walls in all, and a removed wall can sit next to one that stays.
    LevelData circle = new LevelData(new TextAsset(LevelFile("1-1.json")));
    Assert.Equal(LevelData.Type.Circle, circle.LevelType);
    Assert.Equal(4, circle.RemovedCircleWalls.Count);
    Assert.True(circle.RemovedCircleWalls[1][5] && circle.RemovedStraightWalls[2][3] && !circle.RemovedCircleWalls[1][4]);
    Assert.Equal(4, circle.RemovedCircleWalls.Sum(ring => ring.Count(removed => removed)));

    LevelData square = new LevelData(new TextAsset(LevelFile("2-1.json")));
    Assert.Equal(7, square.RemovedVerticalWalls.Count);
    Assert.True(square.RemovedVerticalWalls[6][4] && square.RemovedHorizontalWalls[3][6] && !square.RemovedHorizontalWalls[6][4]);

    LevelData triangle = new LevelData(new TextAsset(LevelFile("2-2.json")));
    Assert.Equal(6, triangle.RemovedLeftWalls.Count);
    Assert.True(triangle.RemovedLeftWalls[1][2] && triangle.RemovedRightWalls[0][4] && triangle.RemovedBottomWalls[2][3] && !triangle.RemovedLeftWalls[0][4]);

    // A triangle level whose removedLeftWalls string is empty and which has no removedRightWalls
    // key at all gives rows with no wall removed.
    LevelData whole = new LevelData(new TextAsset("{\"levelType\":2,\"innerTriangleSize\":3,\"numOuterTriangles\":0,\"removedLeftWalls\":\"\"}"));
    Assert.All(whole.RemovedLeftWalls.Concat(whole.RemovedRightWalls), row => Assert.DoesNotContain(true, row));
  }

  [Fact]
  public void OddCountOfSectionNumbersThrows() {
    // Section numbers are read in pairs, so three numbers leave the last one without a partner.
    // Constructing succeeds and only reading RemovedCircleWalls throws, which shows that the
    // string is parsed in the getter.
    LevelData level = new LevelData(new TextAsset("{\"levelType\":0,\"numInnerRings\":1,\"numStraightWalls\":4,\"removedCircleSections\":\"0_1_2\"}"));
    Assert.Throws<IndexOutOfRangeException>(() => level.RemovedCircleWalls);
  }

  [Fact]
  public void MenuShowsTheLevelAfterTheLastCompleted() {
    // With no saved progress the menu shows level 1. A stored _levelNum of 4, the last completed
    // level, makes it show level 5.
    Load("Menu");
    Assert.Equal("关卡 1", Shown("LevelText"));
    PlayerPrefs.SetInt("_levelNum", 4);
    Load("Menu");
    Assert.Equal("关卡 5", Shown("LevelText"));
  }

  [Fact]
  public void MenuSpinsAndTurnsTheSkyboxOnScaledTime() {
    Load("Menu");
    // After one second of scaled time the spinner has turned 50 degrees about z, and the skybox's
    // _Rotation equals Time.time. With timeScale at 0, a further second leaves the rotation where
    // it was.
    Transform spin = Object.FindObjectOfType<MenuSpin>().transform;
    float start = spin.localEulerAngles.z;
    Program.Frames(1);
    Assert.Equal(50, spin.localEulerAngles.z - start, 2);
    Assert.Contains(RenderSettings.skybox, Object.FindObjectOfType<SkyboxChanger>().skyboxes);
    Assert.Equal(Time.time, RenderSettings.skybox.GetFloat("_Rotation"));
    Time.timeScale = 0;
    float stopped = RenderSettings.skybox.GetFloat("_Rotation");
    Program.Frames(1);
    Assert.Equal(stopped, RenderSettings.skybox.GetFloat("_Rotation"));
  }

  [Fact]
  public void PlayLoadsMainWithTheFirstMaze() {
    Load("Menu");
    // The play command switches to Main on level 1 with all 15 balls in play.
    Program.Run("play");
    Assert.Equal("Main", Engine.SceneName);
    Assert.Equal("关卡 1", Shown("LevelNumberText"));
    Assert.Equal(15, Program.BallsInPlay().Count());
  }

  [Fact]
  public void QuitEndsTheProgram() {
    Load("Menu");
    Assert.False(Engine.HasQuit);
    Program.Run("quit");
    Assert.True(Engine.HasQuit);
  }

  [Fact]
  public void QuitMidLevelResumesTheSameBallsAndScore() {
    Load("Main");
    // Three balls out on the first level score one point each and leave 12. Quitting stores that
    // state, and a freshly built Main restores the score, the label and the ball count.
    Program.Run("out 3");
    Program.Run("quit");
    Assert.True(Engine.HasQuit);
    Load("Empty");
    Load("Main");
    Assert.Equal("分数: 3", Shown("ScoreText"));
    Assert.Equal("球 左: 12", Shown("BallsLeftText"));
    Assert.Equal(12, Program.BallsInPlay().Count());
  }

  [Fact]
  public void MazesAreBuiltFromTheLevelFiles() {
    Load("Main");
    // Circle: 4 rings of 8 sections less 4 removed, 10 pieces each; 3 rows of 8 radial walls less 3.
    Assert.Equal((4 * 8 - 4) * 10 + (3 * 8 - 3), Program.WallPieces(Maze(0)));
    // The single circle maze has six outside colliders and two solid box colliders.
    Assert.Equal(6, Object.FindObjectsOfType<OutsideCollider>().Length);
    Assert.Equal(2, Object.FindObjectsOfType<BoxCollider>().Count(b => !b.isTrigger));

    // The second level holds two mazes. The first lies flat and the second waits turned 90 degrees
    // about x, and together they give twelve outside colliders and two notches.
    LoadMain(1, 0, 15, 0);
    Assert.Equal(0, Maze(0).localEulerAngles.x, 3);
    Assert.Equal(90, Maze(1).localEulerAngles.x, 3);
    Assert.Equal(12, Object.FindObjectsOfType<OutsideCollider>().Length);
    Assert.Equal(2, Object.FindObjectsOfType<LevelNotch>().Length);
    Assert.Single(Object.FindObjectsOfType<MeshFilter>(), f => f.name == "Cylinder(Clone)");
  }

  [Fact]
  public void BallsTakeTheNextMaterialEveryIncrease() {
    // With 30 balls, the first 15 get the material Ball 0 and the next 15 get Ball 1.
    LoadMain(0, 0, 30, 0);
    var byMaterial = Program.BallsInPlay().GroupBy(b => b.GetComponent<MeshRenderer>().material.name).ToDictionary(g => g.Key, g => g.Count());
    Assert.Equal(15, byMaterial["Ball 0"]);
    Assert.Equal(15, byMaterial["Ball 1"]);
  }

  [Fact]
  public void DragTurnsTheActiveMazeButNotFromTheCentre() {
    Load("Main");
    // drag 90 turns the active maze 90 degrees about z. The hand-made drag then presses exactly on
    // screen centre (540, 960) and moves 200 pixels up. Because it starts from the centre, the
    // maze stays at 90.
    Program.Run("drag 90");
    Assert.Equal(90, Maze(0).localEulerAngles.z, 2);

    Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
    Engine.SetMouse(centre, true);
    Engine.Frame();
    Engine.SetMouse(centre + new Vector2(0, 200), true);
    Engine.Frame();
    Engine.SetMouse(centre + new Vector2(0, 200), false);
    Assert.Equal(90, Maze(0).localEulerAngles.z, 2);
  }

  [Fact]
  public void BallOutScoresFloatsItsTextAndFliesDown() {
    // On the second level one ball out logs the ball-out sound, scores 2 and floats a "+2" text.
    // It also leaves the ball with no parent at y -15. After 0.3 seconds the text is gone.
    LoadMain(1, 0, 15, 0);
    Program.Run("out 1");
    Assert.Contains("Sound: plays ball-out", log.ToString());
    Assert.Equal("分数: 2", Shown("ScoreText"));
    Assert.Equal("球 左: 14", Shown("BallsLeftText"));
    Assert.Equal("+2", Shown("BallScoreText(Clone)"));
    Assert.Equal(-15, Object.FindObjectsOfType<Sphere>().Single(s => s.transform.parent == null).transform.position.y, 3);
    Program.Frames(0.3f);
    Assert.Null(Shown("BallScoreText(Clone)"));
  }

  [Fact]
  public void BallOfAnotherMazeIsIgnored() {
    LoadMain(1, 0, 15, 0);
    // Maze(1).parent holds the second maze. A first-maze ball placed on that holder's outside
    // collider changes neither the score nor the balls left.
    Transform otherMaze = Maze(1).parent;
    Program.BallsInPlay().First().transform.position = Object.FindObjectsOfType<OutsideCollider>().First(o => o.transform.parent == otherMaze).transform.position;
    Program.Frames(0.1f);
    Assert.Equal("分数: 0", Shown("ScoreText"));
    Assert.Equal("球 左: 15", Shown("BallsLeftText"));
  }

  [Fact]
  public void LastBallMovesPlayToTheNextMaze() {
    // With 14 of 15 balls out, the last ball finishes maze 0. Its notch shows completed, the next
    // notch turns active, and all 15 balls move under Maze(1). A drag straight after leaves the
    // new maze unturned. After one second its grandparent is at y 15 and its tilt about x is back
    // to 0.
    LoadMain(1, 0, 15, 14);
    Program.Run("out 1");
    LevelNotch[] notches = Object.FindObjectsOfType<LevelNotch>();
    Assert.True(notches[0].completed.activeSelf && !notches[0].active.activeSelf && notches[1].active.activeSelf);
    Assert.Equal(15, Program.BallsInPlay().Count());
    Assert.Equal(Maze(1), Program.BallsInPlay().First().transform.parent);
    Program.Run("drag 45");
    Assert.Equal(0, Maze(1).localEulerAngles.z, 2);
    Program.Frames(1);
    Assert.Equal(15, Maze(1).parent.parent.position.y, 3);
    Assert.Equal(0, Maze(1).localEulerAngles.x, 3);
  }

  [Theory]
  [InlineData(15, "+15 球!", 30)]
  [InlineData(145, "+5 球!", 150)]
  [InlineData(150, null, 150)]
  public void LastMazeCompletesTheLevel(int total, string reward, int nextTotal) {
    LoadMain(0, 0, total, total - 1, 7, 1);
    Program.Run("out 1");
    Assert.Contains("Sound: plays level-complete", log.ToString());
    Assert.Equal("关卡 1", Shown("PopupLevelText"));
    Assert.Equal("分数:  8", Shown("PopupScoreText"));
    Assert.Equal(reward, Shown("BallIncreaseText"));
    Assert.Equal(1, PlayerPrefs.GetInt("_levelNum"));
    Program.Run("drag 45");
    Assert.Equal(0, Maze(0).localEulerAngles.z, 2);
    Program.Run("next");
    Assert.Equal("球 左: " + nextTotal, Shown("BallsLeftText"));
  }

  [Fact]
  public void NextLevelStartsWithANewSkyboxAndAnAdOnTheWrap() {
    LoadMain(0, 0, 15, 14);
    // The wall mesh is kept so the test can check that changing level destroys it. Assert.True on
    // == is used because a destroyed Object compares equal to null while the reference itself
    // stays set.
    Mesh wallMesh = Maze(0).GetChild(0).GetComponent<MeshFilter>().mesh;
    Program.Run("out 1");
    Program.Run("next");
    Assert.Equal("关卡 2", Shown("LevelNumberText"));
    Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "level-container");
    Assert.True(wallMesh == null);
    // Splitting on level-complete keeps only the log after the completion sound, so the skybox
    // line must come later. The first advance shows no ad, while wrapping from the second level's
    // last maze back to level 1 does.
    Assert.Contains("Skybox:", log.ToString().Split("level-complete")[1]);
    Assert.DoesNotContain("Ad:", log.ToString());

    LoadMain(1, 1, 15, 14);
    Program.Run("out 1");
    Program.Run("next");
    Assert.Equal("关卡 1", Shown("LevelNumberText"));
    Assert.Contains("Ad: interstitial shown", log.ToString());
  }

  [Fact]
  public void MenuFromThePopupShowsTheNextLevel() {
    // Choosing menu from the completion popup shows the level after the one just finished.
    LoadMain(0, 0, 15, 14);
    Program.Run("out 1");
    Program.Run("menu");
    Assert.Equal("Menu", Engine.SceneName);
    Assert.Equal("关卡 2", Shown("LevelText"));
  }

  [Fact]
  public void PauseStopsTimeAndTurning() {
    Load("Main");
    // While paused, Time.time does not move and a drag leaves the maze alone. After resuming, the
    // same drag turns it by 30 degrees and the pause background is hidden.
    Program.Run("pause");
    Assert.True(GameMange.Instance.IsStop && Object.FindObjectOfType<Pause>().Bg.activeSelf);
    float time = Time.time;
    Program.Run("drag 30");
    Assert.Equal(time, Time.time);
    Assert.Equal(0, Maze(0).localEulerAngles.z, 2);
    Program.Run("resume");
    Program.Run("drag 30");
    Assert.Equal(30, Maze(0).localEulerAngles.z, 2);
    Assert.False(Object.FindObjectOfType<Pause>().Bg.activeSelf);
  }

  [Fact]
  public void PauseMusicButtonsSwitchMusicAndIcons() {
    Load("Main");
    Pause pause = Object.FindObjectOfType<Pause>();
    // Music off hides the first child of BgMusic, swaps the on icon for the off icon and clears
    // GameMange's Music flag, and music on undoes all three.
    Program.Run("music off");
    Assert.False(pause.BgMusic.transform.GetChild(0).gameObject.activeSelf || pause.MusicOnObj.activeSelf || GameMange.Instance.Music);
    Assert.True(pause.MusicOffObj.activeSelf);
    Program.Run("music on");
    Assert.True(pause.BgMusic.transform.GetChild(0).gameObject.activeSelf && pause.MusicOnObj.activeSelf && GameMange.Instance.Music);
    Assert.False(pause.MusicOffObj.activeSelf);
  }

  [Fact]
  public void SettingsTogglesSwitchSoundsForLaterScenesAndRuns() {
    Load("Menu");
    // Both toggles start on, and nothing has been stopped yet. Music is switched once and sound
    // three times, so both end off, because an odd number of switches flips a toggle.
    Program.Run("settings");
    Assert.True(Object.FindObjectsOfType<ToggleSlider>().All(t => t.IsOn));
    Assert.DoesNotContain("stops", log.ToString());
    Program.Run("music");
    Assert.Contains("Sound: stops music", log.ToString());
    Program.Run("sound");
    Program.Run("sound");
    Program.Run("sound");
    Assert.False(SoundManager.Instance.IsMusicOn || SoundManager.Instance.IsSoundEffectsOn);

    // The log is cleared so that only output from the next scenes is checked. A ball out then
    // plays no sound, the menu's toggles come up off, and switching music again plays it.
    log.GetStringBuilder().Clear();
    Program.Run("play");
    Program.Run("out 1");
    Assert.DoesNotContain("Sound: plays", log.ToString());
    Load("Menu");
    Program.Run("settings");
    Assert.DoesNotContain(Object.FindObjectsOfType<ToggleSlider>(), t => t.IsOn);
    Program.Run("music");
    Assert.Contains("Sound: plays music", log.ToString());
  }

  [Fact]
  public void WallPieceCallbacksGetTheMouseMessages() {
    Load("Empty");
    // A camera sits 10 units behind a lone wall piece at the origin, so the screen centre is over
    // the piece and the corner (0, 0) is not.
    new GameObject("Camera").AddComponent<Camera>().transform.localPosition = new Vector3(0, 0, -10);
    GameObject piece = new GameObject("wall-piece");
    piece.AddComponent<BoxCollider>();
    piece.AddComponent<MeshRenderer>();
    WallPiece wallPiece = piece.AddComponent<WallPiece>();
    string calls = "";
    wallPiece.OnMouseEnterPiece = p => calls += p == wallPiece ? "enter " : "?";
    wallPiece.OnMouseOverPiece = p => calls += p == wallPiece ? "over " : "?";
    wallPiece.OnMouseExitPiece = p => calls += p == wallPiece ? "exit" : "?";
    // Frames at the corner, centre, centre and corner give nothing, then enter and over, then
    // over, then exit. A callback passed any other piece would add "?".
    Engine.SetMouse(new Vector2(0, 0), false);
    Engine.Frame();
    Engine.SetMouse(new Vector2(Screen.width / 2f, Screen.height / 2f), false);
    Engine.Frame();
    Engine.Frame();
    Engine.SetMouse(new Vector2(0, 0), false);
    Engine.Frame();
    Assert.Equal("enter over over exit", calls);

    // SetMaterial puts the very same Material instance on the piece's renderer.
    Material material = new Material("Highlight");
    wallPiece.SetMaterial(material);
    Assert.Same(material, piece.GetComponent<MeshRenderer>().material);
  }
}
