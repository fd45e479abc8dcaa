/*
 * Runs a turn-based shooter minigame and reads its level data from JSON. FixedUpdate cycles
 * gameState through MovingTiles, WaitingForInput, Aiming and RunningTurn. Each MovingTiles step
 * advances every Tile and moves the player. It also spawns a wave row on turns 0 to 7, spawns
 * nothing on turn 8 and spawns the boss on turn 9. Releasing the mouse while Aiming calls Fire,
 * which hands the burst to FenletecPlayer, and the turn ends once no Fireball remains. levelNum,
 * turnNum and the upgrade levels index arrays in the loaded config, and TryShowWin and GameOver
 * return the state to Menu and pass control to the UI manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenletec
{
    public class FenletecGameController : AbstractMinigameInterface
    {
        /// <summary>
        /// Drives the FixedUpdate state machine. No branch handles Menu, so Menu halts the cycle,
        /// and GameOver and TryShowWin act only when the state is not Menu.
        /// </summary>
        [HideInInspector]
        public GameState gameState;
        public FenletecConfig config;
        /// <summary>
        /// Seconds spent in RunningTurn, reset by Fire. A turn cannot end until this passes 0.2.
        /// </summary>
        private float turnTimer = 0f;
        /// <summary>
        /// Turn within the current level. CreateRow uses it to index the level's waves while it is
        /// below 8, so each level needs at least eight waves. Turn 8 is empty and turn 9 spawns the
        /// boss.
        /// </summary>
        [HideInInspector]
        public int turnNum = 0;
        /// <summary>
        /// Index into config.levels. StartNextLevel advances it and only PlayAgain resets it.
        /// </summary>
        [HideInInspector]
        public int levelNum = 0;
        /// <summary>
        /// StartLevel uses this to index config.wallHealthUpgrades. FenletecPlayer uses the front
        /// and back levels below to index config.fireballDamageValues, so each value must stay
        /// within its array.
        /// </summary>
        [HideInInspector]
        public int shieldUpgradeLevel;
        [HideInInspector]
        public int frontUpgradeLevel;
        [HideInInspector]
        public int backUpgradeLevel;
        /// <summary>
        /// Range for the random y that the player is sent to on every MovingTiles step.
        /// </summary>
        public float playerMin;
        public float playerMax;

        /// <summary>
        /// Grid size in tiles. Rows spawn in column gridWidth - 2 and the boss in column gridWidth
        /// - 3. gridHeight is the number of rows a wave can pick from.
        /// </summary>
        public int gridWidth = 9;
        public int gridHeight = 6;
        public float tileWidth = 1;
        public float tileHeight = 1;
        /// <summary>
        /// Boss row, scaled by tileHeight, so with the defaults the boss sits at y = 2.
        /// </summary>
        private float bossStartY = 2;

        public Wall wall;
        [SerializeField]
        private Grid _grid;
        [SerializeField]
        private Tile _tilePrefab;
        [SerializeField]
        private Tile _bossTilePrefab;
        [SerializeField]
        private Tile _enhnancedBossPrefab;
        [SerializeField]
        private Tile _shooterTilePrefab;
        [SerializeField]
        private Tile _strongTilePrefab;
        [SerializeField]
        private Tile _explodingTilePrefab;
        [SerializeField]
        private FenletecPlayer _player;
        [SerializeField]
        private AudioClip _bossMusic;
        [SerializeField]
        private AudioClip _enhancedBossMusic;
        /// <summary>
        /// CreateBoss sets this and the delayed PlayBossMusic reads it, so the boss must be created
        /// before that call runs.
        /// </summary>
        private AudioClip _currentBossMusic;
        [SerializeField]
        private AudioClip _moveEnemiesSound;

        [SerializeField]
        private AudioClip _gameMusic;
        [SerializeField]
        private AudioClip _winMusic;
        [SerializeField]
        private AudioClip _loseMusic;

        [SerializeField]
        private FenletecUIManager _uiManager;
        [SerializeField]
        private Transform _mouseMin;
        [SerializeField]
        private FenletecUIManager _fenletecUIManager;

        public Button exitButton;
        
        /// <summary>
        /// Combo for the current turn. ComboIncrease raises it and each MovingTiles step zeroes it.
        /// </summary>
        private int _comboCounter;
        /// <summary>
        /// Best combo, loaded from persistence in StartArea and saved again whenever a turn's combo
        /// beats it.
        /// </summary>
        private int _bestCombo;

        public override void SetupArea()
        {
            // The config is loaded here, before any level starts, because StartLevel, CreateRow
            // and CreateBoss all index into it.
            ConfigManager configManager = new ConfigManager();
            config = configManager.GetConfig();
            // Makes tweens ignore Time.timeScale, so they keep running while TogglePaused sets the
            // scale to 0. DisposeArea restores the default.
            DG.Tweening.DOTween.defaultTimeScaleIndependent = true;
            // Queues a download of the asset bundle for the favourite moshling before the base
            // setup runs.
            AddSetupTask(new BundleDownloadTask(_gameModel, new AssetBundleRequester(AssetBundleType.MOSHLING,
                _gameModel.MoshlingLibrary.favouriteMoshling.moshlingInfo.filename)));
            // Starting in Menu keeps FixedUpdate idle until StartGame or PlayAgain starts a level.
            gameState = GameState.Menu;
            base.SetupArea();
        }

        public override void SetupStandaloneParams()
        {
            DG.Tweening.DOTween.Init(new System.Nullable<bool>(false), new System.Nullable<bool>(true),
                new System.Nullable<DG.Tweening.LogBehaviour>(DG.Tweening.LogBehaviour.Verbose));
        }

        public override void HandleLoadComplete()
        {
            // Attaches the favourite moshling model under the player's target transform.
            GameObject moshling = MoshlingLoader.Load(
                _gameModel.MoshlingLibrary.favouriteMoshling.moshlingInfo, 
                _player.GetPlayerTarget(), 
                0.008f); 
            // Turns off the model's own view behaviour and freezes its clip on the "right"
            // sequence, so the model stays still instead of animating on its own.
            moshling.GetComponent<MoshlingView>().enabled = false;
            var gafBMC = moshling.GetComponent<GAF.Core.GAFBakedMovieClip>();
            gafBMC.settings.playAutomatically = false;
            gafBMC.settings.targetFPS = 0;
            gafBMC.setSequence("right");
            gafBMC.stop();
        }

        public override void StartArea()
        {
            Invoke("PlayMusic", .2f);
            _grid.RandomiseGrid();
            // The stored value must be an integer string. UpdateBestCombo writes it with ToString,
            // so the value round-trips.
            _bestCombo = int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.FENLETEC_COMBO));
            _uiManager.UpdateBestCombo(_bestCombo);
            exitButton.onClick.AddListener(ShowSettings);
            
            // Paired with RemoveReceiver in DisposeArea, so the back button stops calling
            // ShowSettings once the area is disposed.
            BackButtonManager.Instance.AddReceiver(ShowSettings);
        }

        public void PlayAgain()
        {
            // Unlike RestartGame, this also returns to the first level and drops every upgrade
            // back to level 0.
            levelNum = 0;
            shieldUpgradeLevel = 0;
            frontUpgradeLevel = 0;
            backUpgradeLevel = 0;
            RestartGame();
        }

        public override void TogglePaused(bool paused)
        {
            base.TogglePaused(paused);
            if (paused)
            {
                // Unity does not run FixedUpdate while timeScale is 0, which halts the turn state
                // machine and the player's movement.
                Time.timeScale = 0;
            }
            else
            {
                Time.timeScale = 1;
            }
        }

        public override void DisposeArea()
        {
            // Restores normal time and the tween default, so a pause that is active at disposal
            // does not carry over.
            Time.timeScale = 1;
            DG.Tweening.DOTween.defaultTimeScaleIndependent = false;
            BackButtonManager.Instance.RemoveReceiver(ShowSettings);
            base.DisposeArea();
            Destroy(this.gameObject);
        }

        private void PlayMusic()
        {
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _gameMusic, 1f));
        }

        private void PlayMusic(AudioClip clip, float volume)
        {
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, clip, volume));
        }

        private void PlayBossMusic()
        {
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _currentBossMusic, 0.6f));
        }
        
        private void PauseGame()
        {
            Time.timeScale = 0;
        }
        
        public void StartGame()
        {
            RestartGame();
        }

        void CreateTestGrid()
        {
            for (int i = 0; i < gridWidth; i++)
            {
                for (int j = 0; j < gridHeight; j++)
                {
                    Tile tile = Instantiate(_tilePrefab);
                    tile.transform.position = new Vector3(i * tileWidth, j * tileHeight, 0);
                }
            }
        }

        public void PlaySFX(AudioClip clip, float volume = 0.6f)
        {
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, clip, volume));
        }

        public void GameOver()
        {
            // The Menu guard means only the first call after a level starts plays the lose music
            // and shows the game-over screen. Later calls do nothing.
            if (gameState != GameState.Menu)
            {
                PlayMusic(_loseMusic, 0.6f);
                _uiManager.ShowGameOver();
                gameState = GameState.Menu;
            }
        }

        public void RestartGame()
        {
            // Keeps levelNum and the upgrade levels, so the current level restarts from turn 0.
            // Game music starts 0.2 seconds later.
            Invoke("PlayMusic", 0.2f);
            ClearLevel();
            _fenletecUIManager.UpdateText();
            StartLevel();
        }

        public void Fire()
        {
            _player.Fire();
            // RunningTurn makes FixedUpdate wait for the burst's fireballs to clear before the
            // tiles move again.
            gameState = GameState.RunningTurn;
            turnTimer = 0;
        }

        public void ComboIncrease()
        {
            _comboCounter += 1;
            _uiManager.UpdateCombo(_comboCounter);
        }

        public void StartLevel()
        {
            EventManager.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.FENLETEC_START, new Dictionary<string, object>{{"Level", levelNum}}));
            // Resets the turn count and refills the wall to the health for the current shield
            // level. Entering MovingTiles makes the next FixedUpdate spawn the first row.
            turnNum = 0;
            wall.health = config.wallHealthUpgrades[shieldUpgradeLevel];
            wall.startHealth = config.wallHealthUpgrades[shieldUpgradeLevel];
            gameState = GameState.MovingTiles;
            PlaySFX(_moveEnemiesSound, 0.6f);
        }

        public void CreateRow()
        {
            // Builds the row indices 0 to gridHeight - 1, then draws numTiles of them without
            // replacement, so no two tiles in a wave share a row.
            List<int> spawnLocations = new List<int>();
            List<int> finalSpawnLocations = new List<int>();
            for (int i = 0; i < gridHeight; i++)
            {
                spawnLocations.Add(i);
            }

            FenletecWave wave = config.levels[levelNum].waves[turnNum];

            // Integer Random.Range excludes its maximum, hence the +1. With minTiles 2 and
            // maxTiles 4 the count is 2, 3 or 4, and the same applies to the three type counts
            // below.
            int numTiles = UnityEngine.Random.Range(wave.minTiles, wave.maxTiles + 1);
            for (int i = 0; i < numTiles; i++)
            {
                int rand = UnityEngine.Random.Range(0, spawnLocations.Count);
                finalSpawnLocations.Add(spawnLocations[rand]);
                spawnLocations.Remove(spawnLocations[rand]);
            }

            int numShooters = UnityEngine.Random.Range(wave.minShooters, wave.maxShooters + 1);
            int numExploders = UnityEngine.Random.Range(wave.minExploders, wave.maxExploders + 1);
            int numToughs = UnityEngine.Random.Range(wave.minToughs, wave.maxToughs + 1);

            for (int i = 0; i < finalSpawnLocations.Count; i++)
            {
                // Types are handed out in order: shooters first, then toughs, then exploders, and
                // any remaining slots get plain tiles. With 5 tiles, 2 shooters, 1 tough and 3
                // exploders, the row is S, S, T, E, E and one exploder goes unused.
                Tile tilePrefab = _tilePrefab;
                
                if (numShooters > 0)
                {
                    tilePrefab = _shooterTilePrefab;
                    numShooters -= 1;
                }
                else if (numToughs > 0)
                {
                    tilePrefab = _strongTilePrefab;
                    numToughs -= 1;
                }
                else if (numExploders > 0)
                {
                    tilePrefab = _explodingTilePrefab;
                    numExploders -= 1;
                }
                
                Tile tile = Instantiate(tilePrefab);
                // With gridWidth 9 and tileWidth 1 the slot is at x = 7. targetPosition records
                // that slot, and the tile itself starts one unit to its right.
                tile.transform.position = new Vector3((gridWidth - 2) * tileWidth, finalSpawnLocations[i] * tileHeight, 0);
                tile.targetPosition = tile.transform.position;
                tile.transform.position += new Vector3(1, 0, 0);
            }
            
            PlaySFX(_moveEnemiesSound, 0.6f);
        }

        public void CreateBoss()
        {
            Tile prefab = _bossTilePrefab;
            if (config.levels[levelNum].enhancedBoss)
            {
                prefab = _enhnancedBossPrefab;
                _currentBossMusic = _enhancedBossMusic;
            }
            else
            {
                _currentBossMusic = _bossMusic;
            }

            Tile tile = Instantiate(prefab);
            // With the defaults the boss slot is (6, 2). As with rows, the boss starts one unit
            // right of its targetPosition.
            tile.transform.position = new Vector3((gridWidth - 3) * tileWidth, bossStartY * tileHeight, 0);
            tile.targetPosition = tile.transform.position;
            tile.transform.position += new Vector3(1, 0, 0);
        }

        private void MoveRow()
        {
            // The loop finds every Tile in the scene, so the boss advances along with the row
            // tiles.
            foreach (Tile tile in FindObjectsOfType<Tile>())
            {
                tile.Advance();
            }
            
            PlaySFX(_moveEnemiesSound, 0.6f);
        }

        private void MovePlayer()
        {
            Vector3 targetPosition = _player.transform.position;
            // Only y changes. The player lerps toward this target in its own FixedUpdate.
            targetPosition.y = UnityEngine.Random.Range(playerMin, playerMax);
            _player.targetPosition = targetPosition;
        }

        public void TryShowWin()
        {
            // A win is declared only once every Fireball is gone. Until then the check repeats
            // every second.
            if (FindObjectsOfType<Fireball>().Length == 0)
            {
                if (gameState != GameState.Menu)
                {
                    PlayMusic(_winMusic, 0.6f);
                    // Switches back to the game music 0.5 seconds before the win clip ends.
                    Invoke("PlayMusic", _winMusic.length - 0.5f);
                    ClearLevel();
                    int rox = config.levels[levelNum].roxAward;
                    EventManager.Instance.TriggerEvent(new AwardRoxEvent(rox, "Glumpagedon", false));
                    // Every level except the last shows the well-done screen, which leads through
                    // the upgrade screen to StartNextLevel. The last level shows the final win
                    // screen instead.
                    if (levelNum < config.levels.Length - 1)
                    {
                        _uiManager.WellDoneShow(rox);
                    }
                    else
                    {
                        _uiManager.ShowYouWin(rox);
                    }

                    _gameModel.HappinessModel.HappinessIncreased(HappinessIncreaseType.GAMES_COMPLETE);
                    
                    gameState = GameState.Menu;
                }
            }
            else
            {
                Invoke("TryShowWin", 1);
            }
        }

        public void HideWellDone()
        {
            // Between levels the flow runs from the well-done screen to the upgrade screen, and
            // then HideUpgrades starts the next level.
            _uiManager.ShowUpgrade();
        }

        public void HideUpgrades()
        {
            StartNextLevel();
        }

        private void ClearLevel()
        {
            // Removes tiles, enemy bullets and fireballs, then reshuffles the grid, so a restart
            // or a win leaves nothing over from the previous run.
            foreach (Tile tile in FindObjectsOfType<Tile>())
            {
                Destroy(tile.gameObject);
            }
            
            foreach (EnemyBullet bullet in FindObjectsOfType<EnemyBullet>())
            {
                Destroy(bullet.gameObject);
            }
            
            foreach (Fireball bullet in FindObjectsOfType<Fireball>())
            {
                Destroy(bullet.gameObject);
            }
            
            _grid.RandomiseGrid();
        }

        private void StartNextLevel()
        {
            // TryShowWin only offers the well-done path that leads here while levelNum is below
            // the last level index.
            levelNum++;
            _fenletecUIManager.UpdateText();
            PlayMusic();
            StartLevel();
        }

        void FixedUpdate()
        {
            //Cycle gamestates
            if (gameState == GameState.RunningTurn)
            {
                // Inside FixedUpdate, Time.deltaTime returns the fixed step.
                turnTimer += Time.deltaTime;

                // Requiring at least 0.2 seconds as well as no Fireball means an empty scene right
                // after Fire does not end the turn at once.
                if (turnTimer > 0.2f && FindObjectsOfType<Fireball>().Length == 0)
                {
                    gameState = GameState.MovingTiles;
                }
            }
            else if (gameState == GameState.MovingTiles)
            {
                //Move stuff
                MoveRow();
                MovePlayer();

                //Create next row
                if (turnNum < 8)
                {
                    CreateRow();
                }
                else if (turnNum == 8)
                {
                    //Do nothing, just a pause before the boss
                }
                else if (turnNum == 9)
                {
                    CreateBoss();
                    Invoke("PlayBossMusic", .2f);
                }

                gameState = GameState.WaitingForInput;
                // turnNum advances after the spawn check, so a level's first MovingTiles step uses
                // wave 0.
                turnNum += 1;
                // The best combo must be checked before the reset, or the comparison would always
                // be against 0.
                UpdateBestCombo();
                ResetComboMeter();
            }
            else if (gameState == GameState.WaitingForInput)
            {
                // Holding the left button enters Aiming, and the shot is taken on release.
                if (Input.GetMouseButton(0))
                {
                    gameState = GameState.Aiming;
                }
            }
            else if (gameState == GameState.Aiming)
            {
                if (!Input.GetMouseButton(0))
                {
                    // A release over a UI element, or at or left of _mouseMin's x, goes back to
                    // WaitingForInput instead of firing.
                    if (!EventSystem.current.IsPointerOverGameObject() && IsValidInput())
                    {
                        Fire();
                    }
                    else
                    {
                        gameState = GameState.WaitingForInput;
                    }
                }
            }

            // The aim beam is visible only while the state is Aiming.
            _player.beam.gameObject.SetActive(gameState == GameState.Aiming);

        }

        private bool IsValidInput()
        {
            // Compares _mouseMin's local x with the mouse's world x from the main camera.
            return (_mouseMin.localPosition.x < Camera.main.ScreenToWorldPoint(Input.mousePosition).x);
        }

        private void ResetComboMeter()
        {
            _comboCounter = 0; // reset combo
            _uiManager.UpdateCombo(_comboCounter);
        }

        private void UpdateBestCombo()
        {
            // Only a strictly higher combo is saved to persistence and shown in the UI.
            if (_comboCounter > _bestCombo)
            {
                _bestCombo = _comboCounter;
                PersistanceSystem.PersistData(PersistanceKey.FENLETEC_COMBO, _comboCounter.ToString());
                _uiManager.UpdateBestCombo(_bestCombo);
            }
        }
    }
    
    /// <summary>
    /// Read-only data for one level, filled from a JSON object with the keys roxAward,
    /// enhancedBoss, bossHealth and waves.
    /// </summary>
    [Serializable]
    public class FenletecLevel
    {
        public readonly int roxAward;
        public readonly bool enhancedBoss = false;
        public readonly float bossHealth;

        public readonly FenletecWave[] waves;
        public FenletecLevel(JSONNode jsonData)
        {
            roxAward = jsonData["roxAward"].AsInt;
            enhancedBoss = jsonData["enhancedBoss"].AsBool;
            bossHealth = jsonData["bossHealth"].AsFloat;

            // Creates one FenletecWave per entry of the waves array, in order. CreateRow indexes
            // this array by turnNum.
            JSONArray wavesData = jsonData["waves"].AsArray;
            waves = new FenletecWave[wavesData.Count];
            for(int i = 0; i < wavesData.Count; i++)
            {
                JSONNode waveData = wavesData[i];
                waves[i] = new FenletecWave(waveData);
            }
        }
    }
    
    /// <summary>
    /// Spawn ranges for one turn. Each min and max pair is inclusive, because CreateRow adds 1 to
    /// the max when it rolls.
    /// </summary>
    [Serializable]
    public class FenletecWave
    {
        public readonly int minTiles;
        public readonly int maxTiles;
        public readonly int minShooters;
        public readonly int maxShooters;
        public readonly int minToughs;
        public readonly int maxToughs;
        public readonly int minExploders;
        public readonly int maxExploders;
        public readonly bool boss = false;

        public FenletecWave(JSONNode jsonData)
        {
            minTiles = jsonData["minTiles"].AsInt;
            maxTiles = jsonData["maxTiles"].AsInt;
            minShooters = jsonData["minShooters"].AsInt;
            maxShooters = jsonData["maxShooters"].AsInt;
            minToughs = jsonData["minToughs"].AsInt;
            maxToughs = jsonData["maxToughs"].AsInt;
            minExploders = jsonData["minExploders"].AsInt;
            maxExploders = jsonData["maxExploders"].AsInt;
            boss = jsonData["boss"].AsBool;
        }
    }
}
