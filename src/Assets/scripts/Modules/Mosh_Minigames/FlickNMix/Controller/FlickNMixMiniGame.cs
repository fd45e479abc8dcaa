using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;
using UnityEngine.Events;

/// <summary>
/// Runs one round. A repeating beat (UpdateBelt) steps food and glumps along the belt, and
/// UpdateGame, called every frame, handles clicks and scoring. The score stays in 0..1 and sets the
/// liquid fill.
/// </summary>
public class FlickNMixMiniGame : MonoBehaviour {
	private const int MAX_CLICK_ZONE_OFFSET = 50; //constant zone height that the player can click to flick.
    private const int MOVES_UNTIL_DELETE = 14; //After the foods/glumps have reached the end of the belt, delete them after 14 more steps.
    private const int MOVES_UNTIL_SHOW_GLUMP = 7; //After 7 steps the glump will remove its top piece of food.
    private const int MOVES_UNTIL_MUSIC_START = 8; //After 8 steps the music will start, timed to the temp of the music.
    private const int GLUMPS_IN_POOL = 12; //Amount of glumps that will spawn, picked at random from the glump library

	[SerializeField] private Transform _mainBeltIndicators = null;
	[SerializeField] private Transform _smallBeltIndicators = null;
	[SerializeField] private FlickNMixFlickController _flickController = null;
	[SerializeField] private FlickNMixTextController _textController = null;

	[SerializeField] private Transform _itemSpawn = null;

	[SerializeField] private Animator _machineAnimator = null;
	[SerializeField] private Animator _liquidAnimator = null;

	public bool paused;

	private RecipeModel _recipeModel;

	private List<GameObject> _foodItems = new List<GameObject>();
	private List<int> _foodMoves = new List<int>();
	private List<GameObject> _activeGlumps = new List<GameObject>();
	private List<int> _glumpMoves = new List<int>();
	private AudioClip _currentSong;
    private float _time;
    private float _timePerBeat;
	private int[] _spawnConfig;
	private int _foodItemCount;
	private int _stepCount;
	private float _liquidYScaleStep, _liquidXScaleStep;

	private GameObjectPool _pool;
	private GameObjectPool _glumpsPool;

	private float _percentScore;
	private UnityAction<float> _onLevelEnded;

	private bool _gameStarted;

    private MoshlingLibrary _moshlingLibrary;

    private FlickNMixSoundEffects _soundController;

	private float _maxClickZoneY; //Constant Y value that defines where the user can't click to flick. This is equal to the exit button's position.
	private int _flickedGlumpCount;

    /// <summary>
    /// Sets up the minigame based on the selected recipe and moshling library.
    /// </summary>
    /// <param name="recipeModel">Recipe that the user selected.</param>
    /// <param name="moshlingLibrary">Moshling library.</param>
    /// <param name="soundController">Sound controller.</param>
    /// <param name="onLevelEnded">Action called when the minigame is completed. Returns a float that represents the percent finished.</param>
    public void StartGame(RecipeModel recipeModel, MoshlingLibrary moshlingLibrary, FlickNMixSoundEffects soundController, 
                                 UnityAction<float> onLevelEnded, Vector3 exitButtonPosition) {
        _recipeModel = recipeModel;
        _moshlingLibrary = moshlingLibrary;
        _soundController = soundController;
        _onLevelEnded = onLevelEnded;
        // Only clicks below this screen Y can flick, so pressing the exit button doesn't also
        // count as a flick. For example, an exit button at y=700 leaves a click zone below 650.
        _maxClickZoneY = exitButtonPosition.y - MAX_CLICK_ZONE_OFFSET; //Note: this is only viable while flip and mix is in landscape. If it ever changes, change this too.

       
		// UpdateBelt does nothing until _gameStarted is set at the end of this method, so the
		// spawn config and both pools exist before the first spawn.
		SetupSong();
		SetupFoodItems();
		SetupGlumps();
		gameObject.SetActive(true);
		_gameStarted = true;   
		// Starts at zero so the first glump hit shows the warning.
		_flickedGlumpCount = 0;
    }

	public void UpdateGame() {
		if(_gameStarted) {

			// This is the time since the last belt step. UpdateBelt resets it, so the perfect
			// window below is measured from each beat.
			_time += Time.deltaTime;
		
			if(Input.GetMouseButtonDown(0) && Input.mousePosition.y < _maxClickZoneY) {
				_soundController.PlayFlickSound();
				if(_flickController.Flick()) {
					if(_flickController.FlickedObjectWasGlump()) {
						_percentScore -= 0.05F;
						_textController.ShowText(FlickTextResponse.BAD);

						//every 3 hits on glump, notify player that they shouldn't do that.
						if(_flickedGlumpCount++ % 3 == 0) {
							EventManager.Instance.TriggerEvent(new TutorialEvent(
								"tutorial_flick_n_mix_avoid_glumps", null, null, false, false, 5.0f, true));
						}
						
					} else {
						float maxBonusAddition = 1f;
						// A perfect hit lands in the last 0.05s of the 0.3s belt move.
						if(_time < 0.3f && _time > 0.25f) {
							_soundController.PlayPerfectHitSound();
							maxBonusAddition = 1.2f;
							_textController.ShowText(FlickTextResponse.PERFECT);
						} else {
							_textController.ShowText(FlickTextResponse.OK);
						}
						// Each food is worth 1/_foodItemCount, and a perfect hit is worth 1.2
						// times that. With 20 items, an OK hit adds 0.05 and a perfect hit adds
						// 0.06.
						_percentScore += maxBonusAddition / _foodItemCount;
					}
                } else {
                    // A flick that hits nothing costs 0.01, while hitting a glump costs 0.05.
                    _percentScore -= 0.01F;
                    _textController.ShowText(FlickTextResponse.BAD);
                }

				// The score is also the normalized time of the liquid animation, so it must stay
				// within 0..1.
				_percentScore = _percentScore.Clamp<float>(0, 1);
				UpdateLiquidAmount();
			}
		}
	}

	
	/// <summary>
	/// Updates the belt. Called via InvokeRepeating, based on the temp of each song.
	/// </summary>
	private void UpdateBelt() {
		if(_gameStarted && !paused) {
			// The round ends only when every spawn step has run and no food is left on the belt.
			// Glumps still on the belt don't delay it.
			if(_stepCount >= _spawnConfig.Length && _foodItems.Count == 0) {
				OnGameEnd();
				return;
			}

			_time = 0;
       
			StepBelts(); //Animates mini belts.
			MoveFood(); //Moves food/ deletes food.
			MoveGlumps(); //Moves glumps/ removes food from glumps and deletes glumps.

            // Once the config runs out, the belt keeps stepping to carry the remaining items off.
            if(_stepCount < _spawnConfig.Length) {
				SpawnItems(); //uses _spawnConfig to spawn food items/glumps.
			}
			// _stepCount is checked after SpawnItems, so it equals 8 on the eighth beat, once
			// eight spawn steps have run.
			if(_stepCount == MOVES_UNTIL_MUSIC_START) {//start music track
				EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC_ONCE, _currentSong));
			}
		}
    }


	/// <summary>
	/// Called when the game finishes. Animates the machine, and asks for the level to end.
	/// </summary>
	public void OnGameEnd() {
		// The string must match the method name given to InvokeRepeating. Stopping the beat
		// freezes the belt during the end animation.
		CancelInvoke("UpdateBelt");

		_machineAnimator.enabled = true;
		_machineAnimator.SetTrigger("End");

		float tempScore = _percentScore; //Used for animation. The 'percent score' is set to zero, but we don't want that to show, so we use a temp to hold the % score while we animate it down.
		_machineAnimator.gameObject.GetComponent<AnimationEventReciever>().AddEventListener("EndLoop", () => {
			// Each EndLoop animation event drains 0.1, so a score of 0.65 empties after 7 loops.
			tempScore -= 0.1f;

			UpdateLiquidAmount(tempScore);

			if(tempScore <= 0) {
				_machineAnimator.SetTrigger("EndDone");
				// Removing the listeners stops later EndLoop events from draining again.
				_machineAnimator.gameObject.GetComponent<AnimationEventReciever>().RemoveAllListeners();

				// The callback gets the real score, and only after that is it zeroed, so the next
				// round starts from 0.
				Reset();
				_onLevelEnded(_percentScore);
				_percentScore = 0;
			}
		});
	}
    
	private void Reset() {
		_gameStarted = false;
		_stepCount = 0;
		_spawnConfig = null;
		_currentSong = null;
        
        // StartGame builds new pools every round, so the old ones are destroyed here.
        _pool.Destroy();
        _glumpsPool.Destroy();
	}

	/// <summary>
	/// Gets a spawn config from Song Config Parser using the recipe model, and gets the # of food items, and tempo of the track
	/// and invokes update belt with the tempo.
	/// </summary>
	private void SetupSong() {
		Debug.LogWarning("[FlickNMixMiniGame] SetupSong ");
		if(_recipeModel.isSeasonalRecipe) {
			string songFileName = _recipeModel.songFile;
			if(songFileName == "candy-cake") {
				songFileName = "wince-pie"; //re-using levels
			}
			_currentSong = SeasonalEventManager.Instance.GetFlickNMixTrack(songFileName);
		} else {
			_currentSong = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES, "shared_flicknmix_tracks", _recipeModel.songFile);
		}
		// The parser gets the recipe's own songFile, so only the audio track is swapped above, not
		// the level.
		SongConfigParser songConfigParser = new SongConfigParser(_recipeModel.songFile, _recipeModel.isSeasonalRecipe);
        // A difficulty above 1 picks the harder spawn config and item count.
        _spawnConfig = songConfigParser.GetItemSpawnConfig(_recipeModel.difficulty > 1); //is true if the level is "Tricky"
        _foodItemCount = songConfigParser.GetItemCount(_recipeModel.difficulty > 1); //is true if the level is "Tricky"
        // This converts BPM to seconds per step. For example, 120 BPM gives a belt step every
        // 0.5s.
        _timePerBeat =  60F / songConfigParser.GetTempo();
		
		// The first call has no delay. The method name string must match UpdateBelt.
		InvokeRepeating("UpdateBelt", 0f, _timePerBeat);
    }

	/// <summary>
	/// Creates food items, and throws them in a pool
	/// </summary>
	private void SetupFoodItems() {
		_pool = new GameObject().AddComponent<GameObjectPool>();
        _pool.Setup();
		
		List<GameObject> foodItems = new List<GameObject>();

		//Create a 'total of' 5 of each food for each recipe ingredient
		for(int i=0; i<_recipeModel.ingredients.Length; i++) {
			// There are five copies per ingredient, so a recipe with 4 ingredients fills the pool
			// with 20 food objects.
			for(int j=0; j<5; j++) {
				FlickNMixFoodView flickableGameObject = new GameObject().AddComponent<FlickNMixFoodView>();
				flickableGameObject.Setup(_recipeModel.ingredients[i].GetSpriteFilePath());
				foodItems.Add(flickableGameObject.gameObject);
			}
		}
		
		// Shuffling before pooling makes the order of ingredients on the belt random.
		foodItems.Shuffle();

		for(int i=0; i<foodItems.Count; i++) {
			_pool.AddObjectToPool(foodItems[i]);
		}
		foodItems = null;
	}

	/// <summary>
	/// Gets GLUMPS_IN_POOL random glumps from the glump library, adds the recipe ingredients to each one and
	/// puts them in a pool.
	/// </summary>
	private void SetupGlumps() {
        _activeGlumps = new List<GameObject>();
		_glumpsPool = new GameObject().AddComponent<GameObjectPool>();
		_glumpsPool.Setup();

		_glumpMoves = new List<int>();

		for(int i=0; i < GLUMPS_IN_POOL; i++) {
			GameObject glumpGameObjectContainer = new GameObject();
            // This local offset matches the Y that MoveGlumps restores when returning a glump to
            // the pool.
            glumpGameObjectContainer.transform.SetLocalY(0.7f);
            glumpGameObjectContainer.transform.SetLocalX(0.1f);
            
            GlumpInfo glumpInfo = _moshlingLibrary.GetRandomGlumpInfo();
			GlumpLoader.LoadGlump(glumpInfo, glumpGameObjectContainer.transform, 0.01f).AddComponent<FlickNMixGlumpView>()
                .Setup(_recipeModel.ingredients, glumpInfo.glumpName);
			
			_glumpsPool.AddObjectToPool(glumpGameObjectContainer);
		}
	}

	private void StepBelts() {
		// The indicators move one item step (1.45 in 0.3s) and then snap back, so the belt appears
		// to loop.
		_mainBeltIndicators.DOLocalMoveX(1.45F, 0.3F).OnComplete(()=> {
			_mainBeltIndicators.DOLocalMoveX(0, 0);
			_soundController.PlayConveyorBeltSound();
		});
        _smallBeltIndicators.DOLocalMoveX(-0.788F, 0.3F).OnComplete(()=> {
			_smallBeltIndicators.DOLocalMoveX(0, 0);
		});
	}

	private void SpawnItems() {
		// In the spawn config, 1 spawns food, 2 spawns a glump, and any other value leaves the
		// step empty.
		if(_spawnConfig[_stepCount] == 1) {//food item
			GameObject foodItem = _pool.TryGetObject();
            foodItem.transform.SetParent(_itemSpawn, false);
            _foodItems.Add(foodItem);
			_foodMoves.Add(0);
		} else if(_spawnConfig[_stepCount] == 2) {//glumps
			GameObject glumpFoodView = _glumpsPool.TryGetObject();
            if(glumpFoodView == null) {
                Debug.LogException(new UnityException("Could not obtain a glump from the glump object pool!"));
            } else {
                glumpFoodView.transform.SetParent(_itemSpawn, false);
                _activeGlumps.Add(glumpFoodView);
                _glumpMoves.Add(0);
            }
		}

		// This counts every step, including empty ones, so it indexes _spawnConfig directly.
		_stepCount ++;
	}

	private void MoveFood() {
		for(int i=0; i<_foodItems.Count; i++) {			
			// The position is reset before pooling so a reused item reappears at the spawn point.
			if(_foodMoves[i] >= MOVES_UNTIL_DELETE) {
				_foodItems[i].transform.SetX(_itemSpawn.position.x);
				_foodItems[i].transform.SetY(_itemSpawn.position.y);
				_pool.ReturnObject(_foodItems[i]);
				_foodItems.RemoveAt(i);
				_foodMoves.RemoveAt(i);

			}
			if(_foodMoves.Count > 0) {
              	_foodMoves[i] ++;
				_foodItems[i].transform.DOLocalMoveX(_foodItems[i].transform.localPosition.x + 1.45F, 0.3F);
			}
		}
	}

	private void MoveGlumps() {
		// Iterating backwards lets RemoveAt run without skipping the next glump.
		for(int i= _activeGlumps.Count-1; i >= 0; i--) {
			// The == check runs this exactly once per glump, at step 7.
			if(_glumpMoves[i] == MOVES_UNTIL_SHOW_GLUMP) {
				_activeGlumps[i].GetComponentInChildren<FlickNMixGlumpView>().RemoveFood();
			}

			// A returned glump is reset to its spawn position and skipped by continue, so it isn't
			// moved after pooling.
			if(_glumpMoves[i] >= MOVES_UNTIL_DELETE) {
				_activeGlumps[i].transform.SetX(_itemSpawn.position.x);
				_activeGlumps[i].transform.SetLocalY(.7f);

				_glumpsPool.ReturnObject(_activeGlumps[i]);
				_activeGlumps.RemoveAt(i);
				_glumpMoves.RemoveAt(i);
				continue;
			}
            if(_glumpMoves.Count > 0 && i < _glumpMoves.Count) {
                _glumpMoves[i] ++;
                _activeGlumps[i].transform.DOLocalMoveX(_activeGlumps[i].transform.localPosition.x + 1.45F, 0.3F);
            }
		}
	}

	private void UpdateLiquidAmount() {
		// The third argument is normalized time, so the score (0..1) maps straight to the fill
		// level.
		_liquidAnimator.Play("LiquidFill",-1, _percentScore);
	}
	
	private void UpdateLiquidAmount(float score) {
		_liquidAnimator.Play("LiquidFill",-1, score);
	}
}
