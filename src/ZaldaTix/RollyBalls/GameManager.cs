/*
 * Builds levels out of stacked wall layouts that the player turns by dragging around the screen
 * centre. Each wall is generated at runtime as a box mesh from LevelData read from text assets.
 * Awake parses every level and restores counters from SaveManager, and Start creates the pools and
 * resumes with StartLevel. Each ball that touches an outside trigger reaches OnSphereExitedLevel.
 * When the last ball's exit animation finishes, NextLevelObject either fills the next object and
 * starts the one-second drop in Update, or completes the level. The completion popup's close
 * callback clears the level, starts the next one and picks a skybox.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZaldaTix;

namespace ZaldaTix.RollyBalls {
    /// <summary>
    /// A singleton component that also acts as an ISaveable. Awake registers it with SaveManager,
    /// and Save and LoadSave exchange its counters under matching keys.
    /// </summary>
    public class GameManager : SingletonComponent<GameManager>, ISaveable {

        /// <summary>
        /// Constant identifier returned to the save system for this object. The dictionary from
        /// Save is read back in LoadSave through SaveManager with this same object.
        /// </summary>
        public string SaveId {
            get {
                return "game";
            }
        }

        /// <summary>
        /// ChangeMySkybox picks one entry at random after each completed level. The array needs at
        /// least one material, because Random.Range(0, 0) returns 0 and that index would not exist.
        /// </summary>
        public Material[] skyboxes;

        
        /// <summary>
        /// Width over height of the layout the level sizes were set for. CreateLevelObjects scales
        /// each level by the screen aspect divided by this one. For example, 9:16 on a 3:4 screen
        /// gives 0.75 / 0.5625 ≈ 1.33.
        /// </summary>
        [Header("Game Settings")]
        [SerializeField]
        private Vector2 designAspectRatio = new Vector2(9.0f, 16.0f);

        /// <summary>
        /// Degrees the level turns per degree the pointer sweeps around the screen centre in
        /// Update.
        /// </summary>
        [SerializeField]
        private float rotationMultiplier = 1.0f;

        /// <summary>
        /// An interstitial is requested when the advanced level index is a multiple of this value.
        /// With 3, that happens when the next index is 3, 6 and so on, and also on wrapping to 0. A
        /// value of 0 would make the integer modulo throw.
        /// </summary>
        [SerializeField]
        private int numLevelsBetweenAds = 3;

        /// <summary>
        /// Ordered level list. Awake numbers the entries from 1, and ActiveLevelCompleted wraps the
        /// index back to 0 after the last one.
        /// </summary>
        [SerializeField]
        private List<LevelInfo> levelInfos;

        /// <summary>
        /// Ball count on a fresh game and the initial pool size. It is also how many spawned balls
        /// keep material 0.
        /// </summary>
        [SerializeField]
        private int startingBalls = 15;

        /// <summary>
        /// Completed levels between ball increases. The running countdown is
        /// numLevelsLeftTillBallIncrease.
        /// </summary>
        [SerializeField]
        private int numLevelsTillBallIncrease = 10;

        /// <summary>
        /// Balls added per increase. SpawnSpheres also uses it as the width of each later material
        /// band.
        /// </summary>
        [SerializeField]
        private int numBallsToIncrease = 15;

        /// <summary>
        /// Upper bound for numBallsTotal. The last increase is trimmed so the total lands exactly
        /// on it.
        /// </summary>
        [SerializeField]
        private int maxNumBalls = 150;
        

        /// <summary>
        /// Its local z scale is used as the spacing between balls in SpawnSpheres.
        /// </summary>
        [Header("Level Settings")]
        [SerializeField]
        private Sphere ballPrefab;

        /// <summary>
        /// Instantiated once per level, one spacing below the last level object.
        /// </summary>
        [SerializeField]
        private GameObject cylinderPrefab;

        [SerializeField]
        private Material wallMaterial;

        /// <summary>
        /// SpawnSpheres indexes this list modulo its count, so it must be non-empty.
        /// </summary>
        [SerializeField]
        private List<Material> ballMaterials;

        /// <summary>
        /// Half-width of every wall. Vertices are offset by this much on each side of a wall's
        /// centre line, so walls are twice this thick.
        /// </summary>
        [Header("Level Mesh Sizes")]
        [SerializeField]
        private float wallThickness = 0.25f;

        /// <summary>
        /// Half-depth of the walls along local z: they span -wallLength to +wallLength.
        /// SpawnSpheres stacks floor(2 * wallLength / ballSize) ball layers in that depth.
        /// </summary>
        [SerializeField]
        private float wallLength = 0.35f;

        /// <summary>
        /// Radius of the outermost ring. The outside triggers sit one unit beyond it.
        /// </summary>
        [SerializeField]
        private float circleLevelSize = 6.0f;

        /// <summary>
        /// Radius of the innermost ring. The radial walls start here.
        /// </summary>
        [SerializeField]
        private float circleInnerSize = 1.0f;

        /// <summary>
        /// Number of straight segments used to draw each ring section.
        /// </summary>
        [SerializeField]
        private float circleSmoothness = 10;

        /// <summary>
        /// Half the side of the square level. The grid spans -size to +size on x and y.
        /// </summary>
        [SerializeField]
        private float squareLevelSize = 5.0f;

        /// <summary>
        /// Half the base of the triangular level.
        /// </summary>
        [SerializeField]
        private float triangleLevelSize = 5.0f;

        /// <summary>
        /// Each level object sits this far below the previous one inside the container. The
        /// container is raised by the same amount per active index, so the active object is at
        /// world y 0.
        /// </summary>
        [SerializeField]
        // This will be multiplied by the level object index to get the y-position in world space
        private float spaceBetweenLevelObjects = 15.0f;


        [Header("UI Components")]
        [SerializeField]
        private Text levelNumberText = null;

        [SerializeField]
        private Text scoreText = null;

        [SerializeField]
        private Text ballsLeftText = null;

        /// <summary>
        /// Pooled floating "+N" label shown where a ball leaves.
        /// </summary>
        [SerializeField]
        private Text ballScoreTextPrefab = null;

        [SerializeField]
        private RectTransform ballScoreTextContainer = null;

        /// <summary>
        /// One notch per level object, showing which object is active and which are done.
        /// </summary>
        [SerializeField]
        private LevelNotch levelNotchPrefab = null;


        [SerializeField]
        private RectTransform levelNotchContainer = null;


        /// <summary>
        /// Enables drag input in Update. StartLevel sets it, and ActiveLevelCompleted clears it.
        /// </summary>
        private bool isLevelActive;

        /// <summary>
        /// Zero-based index into levelInfos. It is saved and restored.
        /// </summary>
        private int activeLevelIndex;
        private LevelInfo activeLevel;
        private GameObject activeLevelContainer;
        /// <summary>
        /// Every mesh made by CreateWallPieceMesh for the current level. Clear destroys them all.
        /// </summary>
        private List<Mesh> activeLevelMeshes = new List<Mesh>();
        /// <summary>
        /// One entry per LevelData of the active level, in the same order, rebuilt by
        /// CreateLevelObjects.
        /// </summary>
        private List<LevelObjects> activeLevelObjs;
        /// <summary>
        /// Object the balls are currently on. It is copied to each sphere's LevelObjIndex and
        /// saved.
        /// </summary>
        private int activeLevelObjIndex;
        /// <summary>
        /// Reset to zero for each object and set only by the triangle builder. CreateLevelObjects
        /// adds it to the edge collider positions so they follow the shifted triangle.
        /// </summary>
        private Vector3 activeLevelOffset;

        private List<Sphere> activeSpheres;

        /// <summary>
        /// Balls in play this run and how many have left the current object. The label shows the
        /// difference. Both are saved, so a resume spawns only the balls still in.
        /// </summary>
        private int numBallsTotal;
        private int numBallsOut;

        private int score;

        /// <summary>
        /// Drop animation state used by Update. The container lerps from fromObjIndex to toObjIndex
        /// over one second, with timer counting up.
        /// </summary>
        private bool isAnimating;
        private int fromObjIndex;
        private int toObjIndex;
        private float timer;

        /// <summary>
        /// Unit direction from the screen centre to the pointer on the previous frame while
        /// dragging.
        /// </summary>
        private Vector2 lastMouseDir;

        private ObjectPool spherePool;

        private ObjectPool ballTextPool;

        private ObjectPool levelNotchPool;

        /// <summary>
        /// Levels still to complete before the next ball increase.
        /// </summary>
        private int numLevelsLeftTillBallIncrease;
        /// <summary>
        /// Rotating object of the current level object. It indexes activeLevelObjs, so it is only
        /// valid after CreateLevelObjects and while the index is below the object count.
        /// </summary>
        public GameObject ActiveMainLevelObject {
            get { return activeLevelObjs[activeLevelObjIndex].mainLevelObject; }
        }

        //-----------------------------
        protected override void Awake() {
            base.Awake();
            // Registered before LoadSave below asks SaveManager for this object's data.
            SaveManager.Instance.Register(this);

            // Generate level data for all levels
            for(int i = 0; i < levelInfos.Count; i++) {
                // LevelNumber is one-based. LevelDatas is built with one LevelData per text asset,
                // in list order.
                LevelInfo li = levelInfos[i];
                li.LevelNumber = i + 1;
                li.LevelDatas = new List<LevelData>();

                for(int j = 0; j < li.levelFiles.Count; j++) {
                    li.LevelDatas.Add(new LevelData(li.levelFiles[j]));
                }
            }
            
            // With no save, play starts at level 0 with startingBalls and a full countdown.
            // activeLevelObjIndex and numBallsOut keep their default 0.
            if(!LoadSave()) {
                // Failed to load
                activeLevelIndex = 0;
                numBallsTotal = startingBalls;
                score = 0;

                numLevelsLeftTillBallIncrease = numLevelsTillBallIncrease;
            }

            scoreText.text = "分数: " + score.ToString();
        }
        /// <summary>
        /// Runs after Awake, so the loaded counters are in place. It resumes at the saved object
        /// with only the balls not yet out: 30 total with 12 out spawns 18.
        /// </summary>
        private void Start() {
            activeSpheres = new List<Sphere>();
            // The sphere pool has no parent, since SpawnSpheres reparents each ball to the level
            // object.
            spherePool = new ObjectPool(ballPrefab.gameObject, startingBalls, null, ObjectPool.PoolBehaviour.GameObject);
            ballTextPool = new ObjectPool(ballScoreTextPrefab.gameObject, startingBalls, ballScoreTextContainer, ObjectPool.PoolBehaviour.GameObject);
            levelNotchPool = new ObjectPool(levelNotchPrefab.gameObject, 3, levelNotchContainer, ObjectPool.PoolBehaviour.GameObject);

            StartLevel(activeLevelIndex, activeLevelObjIndex, numBallsTotal - numBallsOut);
        }

        private void Update() {
            if(isAnimating) {
                // Length of the drop animation in seconds.
                float time = 1.0f;

                timer += Time.deltaTime;
                // Clamping the timer makes the final frame land exactly on the end pose before the
                // animation stops.
                if(timer >= time) {
                    isAnimating = false;
                    timer = time;
                }

                // The container's y moves from fromIndex * spacing to toIndex * spacing. Each
                // object sits index * spacing below the container, so this brings the target
                // object to y 0. With spacing 15, going from 0 to 1 raises the container from 0 to
                // 15.
                float from = fromObjIndex * spaceBetweenLevelObjects;
                float to = toObjIndex * spaceBetweenLevelObjects;

                float p = Mathf.Lerp(from, to, timer / time);

                activeLevelContainer.transform.position = new Vector3(0, p, 0);

                Transform fromObj = activeLevelObjs[fromObjIndex].mainLevelObject.transform;
                Transform toObj = activeLevelObjs[toObjIndex].mainLevelObject.transform;

                // The leaving object tips from 0 to -90 degrees about x. The arriving one tips
                // from 90, the angle it was built with, down to 0. Both keep their current y and z
                // angles.
                fromObj.localEulerAngles = new Vector3(Mathf.Lerp(0.0f, -90.0f, timer / time), fromObj.localEulerAngles.y, fromObj.localEulerAngles.z);
                toObj.localEulerAngles = new Vector3(Mathf.Lerp(90.0f, 0.0f, timer / time), toObj.localEulerAngles.y, toObj.localEulerAngles.z);
            } else if(isLevelActive&&!(GameMange.Instance.IsStop)) {
                // On press, only the start direction is recorded, so the first drag frame turns
                // from the press point rather than from a stale direction.
                if(Input.GetMouseButtonDown(0)) {
                    lastMouseDir = GetMouseVector();

                } else if(Input.GetMouseButton(0)) {
                    Vector2 currentMouseDir = GetMouseVector();

                    // SignedAngle is positive counter-clockwise. A pointer moving from right of
                    // centre (1,0) to above it (0,1) gives +90, so the level turns 90 degrees
                    // times the multiplier.
                    float rotation = rotationMultiplier * Vector2.SignedAngle(lastMouseDir, currentMouseDir);

                    lastMouseDir = currentMouseDir;

                    // Rotate defaults to the object's own space, so this spins about its local z
                    // axis, the axis the walls are extruded along.
                    ActiveMainLevelObject.transform.Rotate(0, 0, rotation);
                }
            }
        }
        //-----------------------------
        private void StartLevel(int levelIndex) {
            StartLevel(levelIndex, 0, numBallsTotal);
        }

        /// <summary>
        /// Sets the level, builds all its objects, fills the given object with balls and enables
        /// input. It creates a new container every call, so OnLevelCompletePopupClosed runs Clear
        /// before it.
        /// </summary>
        private void StartLevel(int levelIndex, int objectIndex, int numSpheresToSpawn) {
            activeLevel = levelInfos[levelIndex];
            activeLevelObjIndex = objectIndex;

            // This must run before SpawnSpheres, because balls are parented to
            // ActiveMainLevelObject, which indexes the list built here.
            CreateLevelObjects(objectIndex);

            SpawnSpheres(numSpheresToSpawn);

            isLevelActive = true;

            levelNumberText.text = "关卡 " + activeLevel.LevelNumber;

            SetLevelNotches();
        }

        /// <summary>
        /// Unit vector from the screen centre to the pointer. Exactly at the centre, normalized
        /// gives the zero vector.
        /// </summary>
        private Vector2 GetMouseVector() {
            Vector2 mouseDir = Input.mousePosition;

            mouseDir -= new Vector2(Screen.width / 2.0f, Screen.height / 2.0f);

            return mouseDir.normalized;
        }
        //-----------------------------
        private void SpawnSpheres(int numBallsToSpawn) {
            // Recycles every ball, then fills the active object with numBallsToSpawn balls
            // arranged as a block. numBallsOut is derived so the label equals the spawned count.
            spherePool.ReturnAllObjectsToPool();
            activeSpheres.Clear();

            numBallsOut = numBallsTotal - numBallsToSpawn;
            SetBallsLeftText();

            // Create list of where to spawn spheres
            float size = ballPrefab.transform.localScale.z;

            // Number of ball layers that fit in the wall depth. wallLength 0.35 and ball size 0.2
            // give floor(3.5) = 3. A ball wider than the depth gives 0 layers, and the loop below
            // spawns nothing.
            int length = Mathf.FloorToInt(wallLength * 2 / size);

            // Balls per layer, and the side of the smallest square grid that holds them. For 15
            // balls in 3 layers, totalNum is 5 and order is 3, so each layer fills 5 cells of a 3
            // by 3 grid row by row.
            int totalNum = Mathf.CeilToInt((float)numBallsToSpawn / length);
            int order = Mathf.CeilToInt(Mathf.Sqrt(totalNum));

            int count = 0;

            // Centres the grid on x and y. The first layer is placed at the front, and later
            // layers step toward -z. With order 3 and size 0.2, x and y run from -0.2 to 0.2.
            float startX = -(order - 1) / 2.0f * size;
            float startY = -(order - 1) / 2.0f * size;
            float startZ = (length - 1) / 2.0f * size;
            Vector3 startPos = new Vector3(startX, startY, startZ);

            // count stops every loop once all balls are placed. num caps how many go in each
            // layer.
            for(int z = 0; z < length && count < numBallsToSpawn; z++) {
                int num = 0;

                for(int y = 0; y < order && count < numBallsToSpawn && num < totalNum; y++) {
                    for(int x = 0; x < order && count < numBallsToSpawn && num < totalNum; x++, count++, num++) {
                        Sphere sphere = spherePool.GetObject<Sphere>();

                        // Passing false keeps the local values, so the pose set next is in the
                        // level object's space and takes its scale and rotation.
                        sphere.transform.SetParent(ActiveMainLevelObject.transform, false);

                        sphere.transform.localEulerAngles = Vector3.zero;
                        sphere.transform.localPosition = startPos + new Vector3(x * size, y * size, -z * size);

                        // Index is the ball's position in activeSpheres.
                        sphere.Index = activeSpheres.Count;
                        sphere.LevelObjIndex = activeLevelObjIndex;

                        sphere.ResetObj();

                        int index = 0;
                        // The first startingBalls balls use material 0. After that the material
                        // changes every numBallsToIncrease balls and wraps around the material
                        // list. For example, with 15 and 15, counts 0..14 give index 0, 15..29
                        // give index 1 and 30 and on give index 2.
                        if(count >= startingBalls) {
                            index = 1 + (Mathf.FloorToInt((float)(count - startingBalls) / numBallsToIncrease));
                            index %= ballMaterials.Count;
                        }

                        sphere.SetMaterial(ballMaterials[index]);

                        activeSpheres.Add(sphere);
                    }
                }
            }
        }

        /// <summary>
        /// OutsideCollider triggers call this. Each exit adds one to numBallsOut, adds the level
        /// number to the score, shows the floating text and animates the ball to a point below the
        /// object. Only the ball that brings numBallsOut up to numBallsTotal passes NextLevelObject
        /// as its callback, so advancing waits for that ball's animation.
        /// </summary>
        private void OnSphereExitedLevel(Sphere sphere) {
            SoundManager.Instance.Play("ball-out");

            numBallsOut++;
            SetBallsLeftText();

            // Each ball is worth the one-based level number, so every ball on level 4 adds 4.
            IncScore(activeLevel.LevelNumber);

            ShowFloatingScoreIncText(sphere.transform.position);

            // Target height below the active object in world space, taken from the container's
            // current y.
            float endPosY = activeLevelContainer.transform.position.y - (activeLevelObjIndex + 1) * spaceBetweenLevelObjects;

            if(numBallsOut >= numBallsTotal) {
                sphere.AnimateTo(new Vector3(0, endPosY, 0), NextLevelObject);

            } else {
                sphere.AnimateTo(new Vector3(0, endPosY, 0), null);

            }
        }

        /// <summary>
        /// Converts the ball's world position to a local point in the text container, with a null
        /// camera as an overlay canvas expects. A pooled label is placed there and raised 100 units
        /// over one second. It fades out over the last quarter second and returns to the pool when
        /// the fade ends.
        /// </summary>
        private void ShowFloatingScoreIncText(Vector3 ballWorldPosition) {
            Vector2 pos;
            Vector3 screenPoint = Camera.main.WorldToScreenPoint(ballWorldPosition);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ballScoreTextContainer, screenPoint, null, out pos);

            Text textObj = ballTextPool.GetObject<Text>();

            textObj.text = "+" + activeLevel.LevelNumber;

            textObj.rectTransform.anchoredPosition = pos;

            UIAnimation.PositionY(textObj.rectTransform, pos.y + 100.0f, 1.0f).Play();

            UIAnimation a = UIAnimation.Alpha(textObj.gameObject, 1.0f, 0.0f, 0.25f);
            // The 0.75 delay plus the 0.25 fade end together with the one-second rise.
            a.startDelay = 0.75f;
            a.OnAnimationFinished = (GameObject obj) => {
                ObjectPool.ReturnObjectToPool(obj);
            };
            a.Play();
        }
        //-----------------------------
        private void NextLevelObject() {
            // Increment level object
            activeLevelObjIndex++;

            SetLevelNotches();

            // SetLevelNotches runs before this check. When the last object is done the index
            // equals the count, so every notch shows completed.
            if(activeLevelObjIndex >= activeLevel.LevelDatas.Count) {
                // Completed all level objects
                ActiveLevelCompleted();

            } else {
                // Spawn more spheres on next level object
                // Keep score the same
                SpawnSpheres(numBallsTotal);

                // Animate to next object
                isAnimating = true;
                // The balls are already parented to the new object, which Update tips upright
                // while the container rises one spacing.
                fromObjIndex = activeLevelObjIndex - 1;
                toObjIndex = activeLevelObjIndex;
                timer = 0.0f;
            }
        }

        /// <summary>
        /// Stops input, advances to the next level (wrapping to 0 after the last), resets the
        /// object and out counters, and counts down toward a ball increase.
        /// </summary>
        private void ActiveLevelCompleted() {
            SoundManager.Instance.Play("level-complete");

            isLevelActive = false;

            // Increase level counter
            activeLevelIndex = (activeLevelIndex + 1) % levelInfos.Count;
            activeLevelObjIndex = 0;
            numBallsOut = 0;

            numLevelsLeftTillBallIncrease--;
            // An increase happens when the countdown reaches zero and the total is not above the
            // cap. The amount is trimmed to reach the cap: cap 150, total 140 and step 15 add 10.
            // At exactly 150 the branch still runs, adds 0 and resets the countdown.
            bool hasIncreasedBalls = numLevelsLeftTillBallIncrease <= 0 && !(numBallsTotal > maxNumBalls);
            int numBallIncreased = 0;
            if(hasIncreasedBalls) {
                numLevelsLeftTillBallIncrease = numLevelsTillBallIncrease;

                if(numBallsTotal + numBallsToIncrease > maxNumBalls) {
                    numBallIncreased = maxNumBalls - numBallsTotal;
                } else {
                    numBallIncreased = numBallsToIncrease;
                }

                numBallsTotal += numBallIncreased;
            }

            // activeLevel still refers to the level just finished, so the popup gets its number,
            // the score, and the balls added (or 0).
            object[] outData = new object[] { activeLevel.LevelNumber, score, hasIncreasedBalls ? numBallIncreased : 0 };
            PopupManager.Instance.Show("level_complete", outData, OnLevelCompletePopupClosed);
        }

        /// <summary>
        /// Runs when the popup closes. The ad check uses the already advanced index.
        /// </summary>
        private void OnLevelCompletePopupClosed(bool cancelled, object[] outData) {
            if(activeLevelIndex % numLevelsBetweenAds == 0) {
                MobileAdsManager.Instance.ShowInterstitialAd();
            }

            // Clear has to come first, since StartLevel builds a new container and list without
            // removing the old ones.
            Clear();

            // Load the next level
            StartLevel(activeLevelIndex);

            // The pick is random, so the same skybox can come up again.
            ChangeMySkybox();
        }

        private void ChangeMySkybox() {
            int randomSkybox = Random.Range(0, skyboxes.Length);
			RenderSettings.skybox = skyboxes[randomSkybox];
        }
        //-----------------------------
        private void Clear() {
            // Drops the reference to the level, then returns pooled balls before the container
            // they are parented to is destroyed. The wall meshes made at runtime are not
            // destroyed with their objects, so they are destroyed here.
            activeLevel = null;
            spherePool.ReturnAllObjectsToPool();
            activeSpheres.Clear();

            Destroy(activeLevelContainer);
            activeLevelContainer = null;
            foreach(Mesh mesh in activeLevelMeshes) {
                Destroy(mesh);
            }
            activeLevelMeshes.Clear();
            // CreateLevelObjects assigns a new list on the next start anyway. Clearing here leaves
            // ActiveMainLevelObject without entries until then.
            activeLevelObjs.Clear();
            activeLevelObjIndex = 0;

            numBallsOut = 0;
        }

        private void IncScore(int scoreInc) {
            score += scoreInc;
            scoreText.text = "分数: " + score.ToString();
        }

        /// <summary>
        /// The label shows the balls still in play, total minus out.
        /// </summary>
        private void SetBallsLeftText() {
            ballsLeftText.text = "球 左: " + (numBallsTotal - numBallsOut).ToString();
        }
        //-----------------------------
        private void SetLevelNotches() {
            // Returns every notch, then takes one per level object. The current one is marked
            // active and earlier ones completed. With 3 objects and index 1: notch 0 is completed,
            // notch 1 is active and notch 2 shows neither.
            levelNotchPool.ReturnAllObjectsToPool();

            for(int i = 0; i < activeLevel.LevelDatas.Count; i++) {
                LevelNotch levelNotch = levelNotchPool.GetObject<LevelNotch>();

                levelNotch.active.SetActive(i == activeLevelObjIndex);
                levelNotch.completed.SetActive(i < activeLevelObjIndex);
            }
        }
        //-----------------------------
        public Dictionary<string, object> Save() {
            // Keys must match those read in LoadSave. The ball counters are stored under the
            // sphere key names.
            return new Dictionary<string, object> {
                { "activeLevelIndex", activeLevelIndex },
                { "activeLevelObjIndex", activeLevelObjIndex },
                { "numSpheresTotal", numBallsTotal },
                { "numSpheresOut", numBallsOut },
                { "score", score },
                { "numLevelsLeftTillBallIncrease", numLevelsLeftTillBallIncrease },
            };
        }

        /// <summary>
        /// Returns false when SaveManager has no data for this object, so Awake applies defaults.
        /// Otherwise it restores the six counters saved by Save.
        /// </summary>
        private bool LoadSave() {
            JSONNode jsonData = SaveManager.Instance.LoadSave(this);

            if(jsonData == null) {
                return false;
            }

            activeLevelIndex = jsonData["activeLevelIndex"].AsInt;
            activeLevelObjIndex = jsonData["activeLevelObjIndex"].AsInt;
            numBallsTotal = jsonData["numSpheresTotal"].AsInt;
            numBallsOut = jsonData["numSpheresOut"].AsInt;
            score = jsonData["score"].AsInt;

            numLevelsLeftTillBallIncrease = jsonData["numLevelsLeftTillBallIncrease"];

            return true;
        }

        //-----------------------------
        private void CreateLevelObjects(int activeObjectIndex) {
            // Builds one LevelObjects per LevelData under a new container. Each has a scaled,
            // stacked container holding a main object with the wall meshes and two edge colliders,
            // plus six triggers on the container itself. Only the object at activeObjectIndex
            // starts upright. The others are tipped 90 degrees about x until the drop animation
            // turns them.
            activeLevelObjs = new List<LevelObjects>();

            float aspect = (float)Screen.width / Screen.height;
            float referenceAspect = designAspectRatio.x / designAspectRatio.y;
            float scale = aspect / referenceAspect;

            activeLevelContainer = new GameObject("level-container");
            // Raises the container so the active object lands at y 0. For index 2 with spacing 15,
            // the container is at 30 and the object's local y is -30.
            activeLevelContainer.transform.position = new Vector3(0, activeObjectIndex * spaceBetweenLevelObjects, 0);

            GameObject cylObj = Instantiate(cylinderPrefab, activeLevelContainer.transform, false);
            // One spacing below the last object. With 3 objects the cylinder is at local -45,
            // while the last object is at -30.
            cylObj.transform.localPosition = new Vector3(0, -activeLevel.LevelDatas.Count * spaceBetweenLevelObjects, 0);

            for(int i = 0; i < activeLevel.LevelDatas.Count; i++) {
                LevelData levelData = activeLevel.LevelDatas[i];

                LevelObjects levelObjects = new LevelObjects();

                levelObjects.levelContainer = new GameObject("level-object-container");
                levelObjects.mainLevelObject = new GameObject("main-level-obj");

                levelObjects.levelContainer.transform.SetParent(activeLevelContainer.transform, false);
                levelObjects.mainLevelObject.transform.SetParent(levelObjects.levelContainer.transform, false);

                // Scaling the container scales the walls, edge colliders and balls inside it
                // together.
                levelObjects.levelContainer.transform.localScale = new Vector3(scale, scale, scale);
                levelObjects.levelContainer.transform.localPosition = new Vector3(0, -i * spaceBetweenLevelObjects, 0);

                // These starting angles match the ones Update tips between.
                levelObjects.mainLevelObject.transform.localEulerAngles = new Vector3((i == activeObjectIndex ? 0 : 90), 0, 0);

                // Reset here so that only the triangle builder's shift applies, and only to its
                // own object.
                activeLevelOffset = Vector3.zero;

                // Create level parts
                float levelSize = 0.0f;
                // An unmatched type leaves both sizes at 0, so the edge colliders and outside
                // triggers are built with zero extent.
                float outsideColliderSize = 0.0f;
                switch(levelData.LevelType) {
                    case LevelData.Type.Circle:
                        CreateCircleLevelMesh(levelData, levelObjects, out outsideColliderSize);
                        levelSize = circleLevelSize;
                        break;

                    case LevelData.Type.Square:
                        CreateSquareLevelMesh(levelData, levelObjects, out outsideColliderSize);
                        levelSize = squareLevelSize;
                        break;

                    case LevelData.Type.Triangle:
                        CreateTriangleLevelMesh(levelData, levelObjects, out outsideColliderSize);
                        levelSize = triangleLevelSize;
                        break;

                    default:
                        break;

                }

                // Create edge colliders
                GameObject edgeCollider1 = new GameObject("edge-collider-1");
                edgeCollider1.transform.SetParent(levelObjects.mainLevelObject.transform, false);
                // Two flat boxes cap the front and back of the wall depth. Each is one unit thick
                // and centred at ±(0.5 + wallLength), so its inner face lies exactly at
                // ±wallLength. Their width and height are 2.5 times the level size.
                edgeCollider1.transform.localPosition = new Vector3(0, 0, 0.5f + wallLength) + activeLevelOffset;
                
                BoxCollider boxCollider = edgeCollider1.AddComponent<BoxCollider>();
                boxCollider.size = new Vector3(levelSize * 2.5f, levelSize * 2.5f, 1);

                GameObject edgeCollider2 = new GameObject("edge-collider-2");
                edgeCollider2.transform.SetParent(levelObjects.mainLevelObject.transform, false);
                edgeCollider2.transform.localPosition = new Vector3(0, 0, -0.5f - wallLength) + activeLevelOffset;
                
                boxCollider = edgeCollider2.AddComponent<BoxCollider>();
                boxCollider.size = new Vector3(levelSize * 2.5f, levelSize * 2.5f, 1);

                // Create outside colliders
                CreateLevelOutsideColliders(levelObjects, outsideColliderSize, i);

                activeLevelObjs.Add(levelObjects);
            }
        }

        /// <summary>
        /// Surrounds the object with six trigger boxes, one unit thick, whose inner faces lie at
        /// ±size on each axis and which span 3 * size on the other two. They sit on the container,
        /// not the main object, so they do not turn with it. For a circle of 6, size is 7 and each
        /// box is 21 wide.
        /// </summary>
        private void CreateLevelOutsideColliders(LevelObjects levelObjects, float size, int index) {
            float colliderThickness = 1.0f;
            CreateOutsideCollider(index, levelObjects.levelContainer, new Vector3(-size - colliderThickness / 2.0f, 0, 0), new Vector3(colliderThickness, size * 3, size * 3));
            CreateOutsideCollider(index, levelObjects.levelContainer, new Vector3(size + colliderThickness / 2.0f, 0, 0), new Vector3(colliderThickness, size * 3, size * 3));
            CreateOutsideCollider(index, levelObjects.levelContainer, new Vector3(0, -size - colliderThickness / 2.0f, 0), new Vector3(size * 3, colliderThickness, size * 3));
            CreateOutsideCollider(index, levelObjects.levelContainer, new Vector3(0, size + colliderThickness / 2.0f, 0), new Vector3(size * 3, colliderThickness, size * 3));
            CreateOutsideCollider(index, levelObjects.levelContainer, new Vector3(0, 0, -size - colliderThickness / 2.0f), new Vector3(size * 3, size * 3, colliderThickness));
            CreateOutsideCollider(index, levelObjects.levelContainer, new Vector3(0, 0, size + colliderThickness / 2.0f), new Vector3(size * 3, size * 3, colliderThickness));
        }

        /// <summary>
        /// Makes one trigger box whose OutsideCollider reports to OnSphereExitedLevel and carries
        /// the object index it belongs to.
        /// </summary>
        private void CreateOutsideCollider(int index, GameObject parent, Vector3 position, Vector3 size) {
            GameObject outsideCollider = new GameObject("outside-collider-back");

            BoxCollider boxCollider = outsideCollider.AddComponent<BoxCollider>();
            outsideCollider.transform.SetParent(parent.transform);
            outsideCollider.transform.localPosition = position;
            boxCollider.size = size;
            boxCollider.isTrigger = true;

            OutsideCollider outsideHandler = outsideCollider.AddComponent<OutsideCollider>();
            outsideHandler.OnSphereCollided = OnSphereExitedLevel;
            outsideHandler.LevelObjIndex = index;
        }

        /// <summary>
        /// Draws ring 0 at the inner radius, then NumInnerRings + 1 rings evenly spaced out to
        /// circleLevelSize, with radial walls between each ring and the one inside it. Inner 1,
        /// size 6 and 4 inner rings give d = 1 and rings at radii 1 through 6. RemovedCircleWalls
        /// needs NumInnerRings + 2 lists, and RemovedStraightWalls needs NumInnerRings + 1.
        /// </summary>
        private void CreateCircleLevelMesh(LevelData levelData, LevelObjects levelObjects, out float outsideColliderSize) {
            CreateCircleRing(levelData, levelObjects.mainLevelObject, levelData.RemovedCircleWalls[0], circleInnerSize);

            float d = (circleLevelSize - circleInnerSize) / (levelData.NumInnerRings + 1);

            for(int i = 1; i <= levelData.NumInnerRings + 1; i++) {
                float distance = circleInnerSize + i * d;

                CreateCircleRing(levelData, levelObjects.mainLevelObject, levelData.RemovedCircleWalls[i], distance);
                CreateCircleStraightWalls(levelData, levelObjects.mainLevelObject, levelData.RemovedStraightWalls[i - 1], distance, circleInnerSize + (i - 1) * d);
            }

            outsideColliderSize = circleLevelSize + 1;
        }

        /// <summary>
        /// Splits the ring into NumStraightWalls equal sections, skips removed ones, and draws each
        /// remaining section as circleSmoothness straight segments. With 8 sections and smoothness
        /// 10, sections are 45 degrees and segments 4.5 degrees. With 0 sections the loop does not
        /// run.
        /// </summary>
        private void CreateCircleRing(LevelData levelData, GameObject parentObj, List<bool> removedSections, float distance) {
            float theta = 360f / levelData.NumStraightWalls;

            for(int j = 0; j < levelData.NumStraightWalls; j++) {
                if(removedSections[j]) {
                    continue;
                }

                float curTheta = j * theta;
                float smoothTheta = theta / circleSmoothness;

                for(float i = 1; i < circleSmoothness + 1; i++) {
                    float curTheta2 = curTheta + i * smoothTheta;
                    float curTheta1 = curTheta + (i - 1) * smoothTheta;

                    Vector3 dir1 = new Vector3(0, 1, 0);
                    Vector3 dir2 = new Vector3(0, 1, 0);

                    // Angles are measured from +y, counter-clockwise about z.
                    dir1 = (Quaternion.Euler(0, 0, curTheta2) * dir1).normalized;
                    dir2 = (Quaternion.Euler(0, 0, curTheta1) * dir2).normalized;

                    // p1 and p2 are the outer and inner corners at the segment's end angle, and p3
                    // and p4 the same at its start angle, each wallThickness from the radius.
                    Vector3 p1 = dir1 * (distance + wallThickness);
                    Vector3 p2 = dir1 * (distance - wallThickness);
                    Vector3 p3 = dir2 * (distance + wallThickness);
                    Vector3 p4 = dir2 * (distance - wallThickness);

                    Vector3 backTopRight = new Vector3(p1.x, p1.y, -wallLength);
                    Vector3 backBottomRight = new Vector3(p3.x, p3.y, -wallLength);
                    Vector3 backBottomLeft = new Vector3(p4.x, p4.y, -wallLength);
                    Vector3 backTopLeft = new Vector3(p2.x, p2.y, -wallLength);

                    Vector3 frontTopRight = new Vector3(p1.x, p1.y, wallLength);
                    Vector3 frontBottomRight = new Vector3(p3.x, p3.y, wallLength);
                    Vector3 frontBottomLeft = new Vector3(p4.x, p4.y, wallLength);
                    Vector3 frontTopLeft = new Vector3(p2.x, p2.y, wallLength);

                    GameObject wallPieceObj = CreateWallPieceMesh(parentObj);
                    SetupWallPieceMesh(wallPieceObj, backTopRight, backBottomRight, backBottomLeft, backTopLeft, frontTopRight, frontBottomRight, frontBottomLeft, frontTopLeft);
                }
            }
        }

        /// <summary>
        /// Draws one radial wall at each section boundary, angle i * 360 / n. It runs from the
        /// inner radius distance2 minus the thickness out to distance1 plus the thickness. dir2 is
        /// perpendicular to it and gives the sideways thickness. Nothing is drawn when there are no
        /// sections.
        /// </summary>
        private void CreateCircleStraightWalls(LevelData levelData, GameObject parentObj, List<bool> removedWalls, float distance1, float distance2) {
            if(levelData.NumStraightWalls == 0) {
                return;
            }

            float theta = 360.0f / levelData.NumStraightWalls;

            for(float i = 0; i < levelData.NumStraightWalls; i++) {
                if(removedWalls[(int)i]) {
                    continue;
                }

                float curTheta = i * theta;
                Vector3 dir1 = (Quaternion.Euler(0, 0, curTheta) * new Vector3(0, 1, 0)).normalized;
                Vector3 dir2 = (Quaternion.Euler(0, 0, 90) * dir1).normalized;

                Vector3 p1 = dir1 * (distance1 + wallThickness);
                Vector3 p2 = dir1 * (distance2 - wallThickness);

                Vector3 p3 = p1 + (dir2 * wallThickness);
                Vector3 p4 = p1 + (dir2 * -wallThickness);
                Vector3 p5 = p2 + (dir2 * wallThickness);
                Vector3 p6 = p2 + (dir2 * -wallThickness);

                Vector3 backTopLeft = new Vector3(p5.x, p5.y, -wallLength);
                Vector3 backTopRight = new Vector3(p3.x, p3.y, -wallLength);
                Vector3 backBottomRight = new Vector3(p4.x, p4.y, -wallLength);
                Vector3 backBottomLeft = new Vector3(p6.x, p6.y, -wallLength);

                Vector3 frontTopLeft = new Vector3(p5.x, p5.y, wallLength);
                Vector3 frontTopRight = new Vector3(p3.x, p3.y, wallLength);
                Vector3 frontBottomRight = new Vector3(p4.x, p4.y, wallLength);
                Vector3 frontBottomLeft = new Vector3(p6.x, p6.y, wallLength);

                GameObject wallPieceObj = CreateWallPieceMesh(parentObj);
                SetupWallPieceMesh(wallPieceObj, backTopLeft, backTopRight, backBottomRight, backBottomLeft, frontTopLeft, frontTopRight, frontBottomRight, frontBottomLeft);
            }
        }

        /// <summary>
        /// Lays an n by n grid across ±squareLevelSize, starting at the top-left corner with y
        /// growing downward. Each cell draws its left and top walls, and the last column and row
        /// also draw the right and bottom edges. The removed-wall arrays therefore need n + 1
        /// entries along the extra axis. The conditions skip the lines strictly inside the middle
        /// GridMiddleSize block, so only the band of outer cells gets walls.
        /// </summary>
        private void CreateSquareLevelMesh(LevelData levelData, LevelObjects levelObjects, out float outsideColliderSize) {
            int numGridItems = levelData.GridMiddleSize + levelData.GridOuterSize * 2;
            Vector2 origin = new Vector2(-squareLevelSize, squareLevelSize);
            float d = squareLevelSize * 2 / numGridItems;

            for(int x = 0; x < numGridItems; x++) {
                for(int y = 0; y < numGridItems; y++) {
                    // Outer 1 and middle 2 give n = 4. The vertical line at x = 2 is skipped for
                    // rows 1 and 2 only, which are the block's inner line.
                    if(x <= levelData.GridOuterSize || x >= levelData.GridOuterSize + levelData.GridMiddleSize || y <= levelData.GridOuterSize - 1 || y >= levelData.GridOuterSize + levelData.GridMiddleSize) {
                        if(!levelData.RemovedVerticalWalls[x][y]) {
                            Vector2 p1 = origin + new Vector2(x * d, y * -d);
                            Vector2 p2 = origin + new Vector2(x * d, (y + 1) * -d);

                            SetupSqaureVertWall(levelObjects.mainLevelObject, p1, p2);
                        }
                    }

                    // Remember to draw right wall on last iteration
                    if(x == (numGridItems - 1)) {
                        if(!levelData.RemovedVerticalWalls[x + 1][y]) {
                            Vector2 p1 = origin + new Vector2((x + 1) * d, y * -d);
                            Vector2 p2 = origin + new Vector2((x + 1) * d, (y + 1) * -d);

                            SetupSqaureVertWall(levelObjects.mainLevelObject, p1, p2);
                        }
                    }
                    //--------------------------
                    if(y <= levelData.GridOuterSize || y >= levelData.GridOuterSize + levelData.GridMiddleSize || x <= levelData.GridOuterSize - 1 || x >= levelData.GridOuterSize + levelData.GridMiddleSize) {
                        if(!levelData.RemovedHorizontalWalls[x][y]) {
                            Vector2 p1 = origin + new Vector2(x * d, y * -d);
                            Vector2 p2 = origin + new Vector2((x + 1) * d, y * -d);

                            SetupSqaureHorWall(levelObjects.mainLevelObject, p1, p2);
                        }
                    }

                    // Remember to draw bottom wall on last iteration
                    if(y == (numGridItems - 1)) {
                        if(!levelData.RemovedHorizontalWalls[x][y + 1]) {
                            Vector2 p1 = origin + new Vector2(x * d, (y + 1) * -d);
                            Vector2 p2 = origin + new Vector2((x + 1) * d, (y + 1) * -d);

                            SetupSqaureHorWall(levelObjects.mainLevelObject, p1, p2);
                        }
                    }
                }
            }

            // Half the square's diagonal: about 7.07 for a size of 5, so the triggers clear the
            // corners at any rotation.
            outsideColliderSize = Mathf.Sqrt(2 * squareLevelSize * squareLevelSize);
        }

        /// <summary>
        /// p1 is the top end and p2 the bottom end of a vertical line. The box extends
        /// wallThickness past both ends so it overlaps the crossing horizontal walls at the
        /// corners.
        /// </summary>
        private void SetupSqaureVertWall(GameObject parentObj, Vector2 p1, Vector2 p2) {
            Vector2 v1 = p1 + new Vector2(-wallThickness, wallThickness);
            Vector2 v2 = p1 + new Vector2(wallThickness, wallThickness);
            Vector2 v3 = p2 + new Vector2(-wallThickness, -wallThickness);
            Vector2 v4 = p2 + new Vector2(wallThickness, -wallThickness);

            Vector3 backTopLeft = new Vector3(v1.x, v1.y, -wallLength);
            Vector3 backTopRight = new Vector3(v2.x, v2.y, -wallLength);
            Vector3 backBottomRight = new Vector3(v4.x, v4.y, -wallLength);
            Vector3 backBottomLeft = new Vector3(v3.x, v3.y, -wallLength);

            Vector3 frontTopLeft = new Vector3(v1.x, v1.y, wallLength);
            Vector3 frontTopRight = new Vector3(v2.x, v2.y, wallLength);
            Vector3 frontBottomRight = new Vector3(v4.x, v4.y, wallLength);
            Vector3 frontBottomLeft = new Vector3(v3.x, v3.y, wallLength);

            GameObject wallPieceObj = CreateWallPieceMesh(parentObj);
            SetupWallPieceMesh(wallPieceObj, backTopLeft, backTopRight, backBottomRight, backBottomLeft, frontTopLeft, frontTopRight, frontBottomRight, frontBottomLeft);
        }

        /// <summary>
        /// Same as the vertical case, with p1 the left end and p2 the right end, extended past both
        /// ends by wallThickness.
        /// </summary>
        private void SetupSqaureHorWall(GameObject parentObj, Vector2 p1, Vector2 p2) {
            Vector2 v1 = p1 + new Vector2(-wallThickness, wallThickness);
            Vector2 v2 = p1 + new Vector2(-wallThickness, -wallThickness);
            Vector2 v3 = p2 + new Vector2(wallThickness, wallThickness);
            Vector2 v4 = p2 + new Vector2(wallThickness, -wallThickness);

            Vector3 backTopLeft = new Vector3(v1.x, v1.y, -wallLength);
            Vector3 backTopRight = new Vector3(v3.x, v3.y, -wallLength);
            Vector3 backBottomRight = new Vector3(v4.x, v4.y, -wallLength);
            Vector3 backBottomLeft = new Vector3(v2.x, v2.y, -wallLength);

            Vector3 frontTopLeft = new Vector3(v1.x, v1.y, wallLength);
            Vector3 frontTopRight = new Vector3(v3.x, v3.y, wallLength);
            Vector3 frontBottomRight = new Vector3(v4.x, v4.y, wallLength);
            Vector3 frontBottomLeft = new Vector3(v2.x, v2.y, wallLength);

            GameObject wallPieceObj = CreateWallPieceMesh(parentObj);
            SetupWallPieceMesh(wallPieceObj, backTopLeft, backTopRight, backBottomRight, backBottomLeft, frontTopLeft, frontTopRight, frontBottomRight, frontBottomLeft);
        }

        /// <summary>
        /// Builds an equilateral triangle with base 2 * size and height √3 * size; levelHeight is
        /// half that height. It is split into n rows, where row y holds columns y to n - 1, shifted
        /// left by y half-widths. The removed-wall arrays are indexed [row][column]. Walls are
        /// drawn for cells in the outer NumOuterTriangles band, and each wall kind uses slightly
        /// different bounds for skipping the inner block.
        /// </summary>
        private void CreateTriangleLevelMesh(LevelData levelData, LevelObjects levelObjects, out float outsideColliderSize) {
            float levelHeight = 0.5f * Mathf.Sqrt(3) * triangleLevelSize;

            int numTriangleItems = levelData.InnerTriangleSize + levelData.NumOuterTriangles * 3;
            float width = triangleLevelSize * 2 / numTriangleItems;
            float height = levelHeight * 2 / numTriangleItems;

            Vector2 bottomLeftOrigin = new Vector2(-triangleLevelSize, -levelHeight);
            Vector2 bottomRightOrigin = new Vector2(triangleLevelSize, -levelHeight);
            Vector2 topOrigin = new Vector2(0, levelHeight);

            Vector2 leftDir = (topOrigin - bottomLeftOrigin).normalized;
            Vector2 rightDir = (topOrigin - bottomRightOrigin).normalized;

            // The triangle is shifted up by levelHeight / 3, which puts its centroid on the
            // rotation axis. levelLowestY is then the centroid-to-vertex distance. For a size of
            // 5, levelHeight is about 4.33, the shift about 1.44 and the trigger distance about
            // 5.77.
            float levelLowestY = 4 * levelHeight / 3f;
            activeLevelOffset = new Vector3(topOrigin.x, -(topOrigin.y - levelLowestY), 0);
            outsideColliderSize = levelLowestY;

            GameObject triangleContainer = new GameObject("triangle-container");
            triangleContainer.transform.SetParent(levelObjects.mainLevelObject.transform, false);
            triangleContainer.transform.localPosition = activeLevelOffset;

            for(int y = 0; y < numTriangleItems; y++) {
                // y == row
                Vector2 rowBasedOffset = new Vector2(-y * width / 2f, 0);

                // Column offset, measured from the row start, where the right band of outer cells
                // begins.
                int rightBase = numTriangleItems - y - levelData.NumOuterTriangles;
                for(int x = y; x < numTriangleItems; x++) {
                    // x == column
                    Vector2 bottomLeft = bottomLeftOrigin + rowBasedOffset + new Vector2(x * width, y * height);
                    Vector2 bottomRight = bottomLeftOrigin + rowBasedOffset + new Vector2((x + 1) * width, y * height);
                    Vector2 top = bottomLeftOrigin + rowBasedOffset + new Vector2(x * width + width / 2, (y + 1) * height);

                    // Above the bottom row, the lower corners are moved inward along the slanted
                    // sides by wallThickness.
                    if(y > 0) {
                        bottomLeft += leftDir * wallThickness;
                        bottomRight += rightDir * wallThickness;
                    }

                    if(y < levelData.NumOuterTriangles || y >= (levelData.NumOuterTriangles + levelData.InnerTriangleSize) || (x - y) <= levelData.NumOuterTriangles || (x - y) >= rightBase) {
                        // Create left wall
                        if(!levelData.RemovedLeftWalls[y][x]) {
                            SetupTriangleLeftWall(triangleContainer, bottomLeft, top, leftDir, rightDir);
                        }
                    }

                    if(y < levelData.NumOuterTriangles || y >= (levelData.NumOuterTriangles + levelData.InnerTriangleSize) || (x - y) < levelData.NumOuterTriangles || (x - y) >= (rightBase - 1)) {
                        // Create right wall
                        if(!levelData.RemovedRightWalls[y][x]) {
                            SetupTriangleRightWall(triangleContainer, bottomRight, top, leftDir, rightDir);
                        }
                    }

                    if(y <= levelData.NumOuterTriangles || y >= (levelData.NumOuterTriangles + levelData.InnerTriangleSize) || (x - y) < levelData.NumOuterTriangles || (x - y) >= (rightBase)) {
                        // Create bottom wall
                        if(!levelData.RemovedBottomWalls[y][x]) {
                            SetupTriangleBottomWall(triangleContainer, bottomLeft, bottomRight, leftDir, rightDir);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Widens the line by wallThickness in x at both ends. The thickness is then laid along the
        /// slant directions, so the box ends line up with the adjoining left and right walls.
        /// </summary>
        private void SetupTriangleBottomWall(GameObject parentObj, Vector2 p1, Vector2 p2, Vector2 lDir, Vector2 rDir) {
            p1.x -= wallThickness;
            p2.x += wallThickness;

            Vector2 v1 = p1 + lDir * wallThickness;
            Vector2 v2 = p1 - lDir * wallThickness;
            Vector2 v3 = p2 + rDir * wallThickness;
            Vector2 v4 = p2 - rDir * wallThickness;

            Vector3 backTopLeft = new Vector3(v1.x, v1.y, -wallLength);
            Vector3 backTopRight = new Vector3(v3.x, v3.y, -wallLength);
            Vector3 backBottomRight = new Vector3(v4.x, v4.y, -wallLength);
            Vector3 backBottomLeft = new Vector3(v2.x, v2.y, -wallLength);

            Vector3 frontTopLeft = new Vector3(v1.x, v1.y, wallLength);
            Vector3 frontTopRight = new Vector3(v3.x, v3.y, wallLength);
            Vector3 frontBottomRight = new Vector3(v4.x, v4.y, wallLength);
            Vector3 frontBottomLeft = new Vector3(v2.x, v2.y, wallLength);

            GameObject wallPieceObj = CreateWallPieceMesh(parentObj);
            SetupWallPieceMesh(wallPieceObj, backTopLeft, backTopRight, backBottomRight, backBottomLeft, frontTopLeft, frontTopRight, frontBottomRight, frontBottomLeft);
        }

        /// <summary>
        /// Extends the slanted line by wallThickness along lDir at both ends. The bottom end gets
        /// horizontal thickness and the top end gets thickness along rDir.
        /// </summary>
        private void SetupTriangleLeftWall(GameObject parentObj, Vector2 p1, Vector2 p2, Vector2 lDir, Vector2 rDir) {
            p1 -= lDir * wallThickness;
            p2 += lDir * wallThickness;

            Vector2 v1 = p1 + new Vector2(-wallThickness, 0);
            Vector2 v2 = p1 + new Vector2(wallThickness, 0);
            Vector2 v3 = p2 + rDir * wallThickness;
            Vector2 v4 = p2 - rDir * wallThickness;

            Vector3 backTopLeft = new Vector3(v1.x, v1.y, -wallLength);
            Vector3 backTopRight = new Vector3(v3.x, v3.y, -wallLength);
            Vector3 backBottomRight = new Vector3(v4.x, v4.y, -wallLength);
            Vector3 backBottomLeft = new Vector3(v2.x, v2.y, -wallLength);

            Vector3 frontTopLeft = new Vector3(v1.x, v1.y, wallLength);
            Vector3 frontTopRight = new Vector3(v3.x, v3.y, wallLength);
            Vector3 frontBottomRight = new Vector3(v4.x, v4.y, wallLength);
            Vector3 frontBottomLeft = new Vector3(v2.x, v2.y, wallLength);

            GameObject wallPieceObj = CreateWallPieceMesh(parentObj);
            SetupWallPieceMesh(wallPieceObj, backTopLeft, backTopRight, backBottomRight, backBottomLeft, frontTopLeft, frontTopRight, frontBottomRight, frontBottomLeft);
        }

        /// <summary>
        /// Mirror of the left wall: extended along rDir, with horizontal thickness at the bottom
        /// and thickness along lDir at the top.
        /// </summary>
        private void SetupTriangleRightWall(GameObject parentObj, Vector2 p1, Vector2 p2, Vector2 lDir, Vector2 rDir) {
            p1 -= rDir * wallThickness;
            p2 += rDir * wallThickness;

            Vector2 v1 = p1 + new Vector2(-wallThickness, 0);
            Vector2 v2 = p1 + new Vector2(wallThickness, 0);
            Vector2 v3 = p2 - lDir * wallThickness;
            Vector2 v4 = p2 + lDir * wallThickness;

            Vector3 backTopLeft = new Vector3(v1.x, v1.y, -wallLength);
            Vector3 backTopRight = new Vector3(v3.x, v3.y, -wallLength);
            Vector3 backBottomRight = new Vector3(v4.x, v4.y, -wallLength);
            Vector3 backBottomLeft = new Vector3(v2.x, v2.y, -wallLength);

            Vector3 frontTopLeft = new Vector3(v1.x, v1.y, wallLength);
            Vector3 frontTopRight = new Vector3(v3.x, v3.y, wallLength);
            Vector3 frontBottomRight = new Vector3(v4.x, v4.y, wallLength);
            Vector3 frontBottomLeft = new Vector3(v2.x, v2.y, wallLength);

            GameObject wallPieceObj = CreateWallPieceMesh(parentObj);
            SetupWallPieceMesh(wallPieceObj, backTopLeft, backTopRight, backBottomRight, backBottomLeft, frontTopLeft, frontTopRight, frontBottomRight, frontBottomLeft);
        }

        /// <summary>
        /// Each wall piece gets its own new mesh, recorded in activeLevelMeshes so Clear can
        /// destroy it. The MeshFilter and MeshRenderer are added here, and the geometry is filled
        /// in later by SetupWallPieceMesh.
        /// </summary>
        private GameObject CreateWallPieceMesh(GameObject parentObj) {
            GameObject wallPieceObj = new GameObject("wall-piece");
            wallPieceObj.transform.SetParent(parentObj.transform, false);

            Mesh mesh = new Mesh();
            activeLevelMeshes.Add(mesh);

            MeshFilter meshFilter = wallPieceObj.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;

            MeshRenderer meshRenderer = wallPieceObj.AddComponent<MeshRenderer>();
            meshRenderer.material = wallMaterial;

            return wallPieceObj;
        }

        /// <summary>
        /// c1 to c4 are the back corners and c5 to c8 the front corners in matching order, and six
        /// quads close the box. Normals are recalculated from the triangles, and the convex
        /// MeshCollider is added only after the mesh is filled.
        /// </summary>
        private void SetupWallPieceMesh(GameObject wallPieceObj, Vector3 c1, Vector3 c2, Vector3 c3, Vector3 c4, Vector3 c5, Vector3 c6, Vector3 c7, Vector3 c8) {
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<int> triangles = new List<int>();

            Mesh mesh = wallPieceObj.GetComponent<MeshFilter>().mesh;

            mesh.GetVertices(vertices);
            mesh.GetNormals(normals);
            mesh.GetTriangles(triangles, 0);

            AddFace(vertices, normals, triangles, c1, c2, c3, c4);
            AddFace(vertices, normals, triangles, c1, c5, c6, c2);
            AddFace(vertices, normals, triangles, c2, c6, c7, c3);
            AddFace(vertices, normals, triangles, c3, c7, c8, c4);
            AddFace(vertices, normals, triangles, c1, c4, c8, c5);
            AddFace(vertices, normals, triangles, c6, c5, c8, c7);            

            mesh.Clear();
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();

            MeshCollider meshCollider = wallPieceObj.AddComponent<MeshCollider>();
            meshCollider.convex = true;
        }

        /// <summary>
        /// Appends the four corners as new vertices and two triangles, c1-c2-c4 and c2-c3-c4. Faces
        /// share no vertices, so recalculated normals stay flat per face. vertCount is the last
        /// existing index, so a box's second face gets indices 4 to 7.
        /// </summary>
        private void AddFace(List<Vector3> vertices, List<Vector3> normals, List<int> triangles, Vector3 c1, Vector3 c2, Vector3 c3, Vector3 c4) {
            int vertCount = vertices.Count - 1;

            Vector3 normal = CalcNormal(c1, c2, c4);

            AddVertices(vertices, c1, c2, c3, c4);
            AddNormals(normals, normal, normal, normal, normal);

            AddTriangle(triangles, vertCount + 1, vertCount + 2, vertCount + 4);
            AddTriangle(triangles, vertCount + 2, vertCount + 3, vertCount + 4);           
        }

        private void AddVertices(List<Vector3> vertsList, params Vector3[] verts) {
            for(int i = 0; i < verts.Length; i++) {
                vertsList.Add(verts[i]);
            }
        }

        private void AddNormals(List<Vector3> normalsList, params Vector3[] normals) {
            for(int i = 0; i < normals.Length; i++) {
                normalsList.Add(normals[i]);
            }
        }

        private void AddTriangle(List<int> triangles, int v1, int v2, int v3) {
            triangles.Add(v1);
            triangles.Add(v2);
            triangles.Add(v3);
        }
        
        /// <summary>
        /// Unnormalised cross product. Its direction follows the winding of the three points.
        /// </summary>
        private Vector3 CalcNormal(Vector3 p1, Vector3 p2, Vector3 p3) {
            Vector3 v1 = p2 - p1;
            Vector3 v2 = p3 - p1;

            return Vector3.Cross(v1, v2);
        }

        /// <summary>
        /// Writes each normal of the filter's mesh on its own line in a single log entry.
        /// </summary>
        private void PrintNormals(MeshFilter meshFilter) {
            List<Vector3> normals = new List<Vector3>();
            meshFilter.mesh.GetNormals(normals);

            string result = string.Empty;
            for(int i = 0; i < normals.Count; i++) {
                result += normals[i] + "\n";
            }

            Debug.Log(result);
        }

        /// <summary>
        /// Only levelFiles is serialized from the inspector. LevelNumber and LevelDatas are
        /// auto-properties that Unity does not serialize, so Awake fills them.
        /// </summary>
        [System.Serializable]
        private class LevelInfo {
            public List<TextAsset> levelFiles = null;
            public int LevelNumber { get; set; }
            public List<LevelData> LevelDatas { get; set; }
        }

        /// <summary>
        /// levelContainer holds the position, scale and outside triggers. mainLevelObject is its
        /// rotating child carrying the walls, edge colliders and balls.
        /// </summary>
        private class LevelObjects {
            public GameObject levelContainer;
            public GameObject mainLevelObject;
        }
    }
}
