/*
 * Runs the claw prize game. Setup spawns the prizes one per frame and then reports back. StartGame
 * shuffles two eggs across prizes with a DOTween sequence, hides them inside two prizes and
 * enables play, after which UpdateGame handles touch dragging each frame. The claw reads the egg
 * prize list through GetEggPrizes and calls AwardEgg, which freezes the board and passes the egg
 * index to the onEggFound callback. StartGame needs the spawned prizes, and _gameActive only turns
 * on when the egg sequence completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GrabberMiniGame : MonoBehaviour
{
    public const int PICKUPS_TO_SPAWN = 30;

    [SerializeField]
    private GameObject[] _prizePrefabs;
    [SerializeField]
    private List<Transform> _prizeSpawnPoints;
    [SerializeField]
    private Transform _prizeContainer;
    [SerializeField]
    private Transform _claw;
    [SerializeField]
    private GrabberUI _ui;

    private System.Action<int, GameObject> _onEggFound;

    private List<GameObject> _prizes = new List<GameObject>();
    /// <summary>
    /// Holds the prizes that hide eggs, in egg order; GrabberClaw reads this same list through
    /// GetEggPrizes.
    /// </summary>
    private List<GameObject> _prizesWithEgg = new List<GameObject>();

    private bool _gameActive;

    private bool _dragging; //is the player dragging the claw?

    public void Setup(System.Action onSetupComplete, System.Action<int, GameObject> onEggFound, bool hardMode)
    {
        _gameActive = false;
        _onEggFound = onEggFound;

        _ui.Setup(this);

        // hardMode is passed as the multiple-sprite flag, so in hard mode each prize gets its own
        // random prefab.
        StartCoroutine(SpawnPickups(PICKUPS_TO_SPAWN, hardMode, onSetupComplete));
    }

    public void StartGame(List<EggModel> eggs)
    {
        PlaceEggs(eggs);
        StartCoroutine(HidePrizeHint());
    }

    public List<GameObject> GetEggPrizes()
    {
        return _prizesWithEgg;
    }

    public void UpdateGame()
    {
        if (_gameActive)
        {
            //update the claw based on the touch input - dragging
            if(Input.touchCount > 0)
            {
                if (Input.touches[0].phase == TouchPhase.Began) //on finger down
                {
                    //check first to see whether this is a click on the UI or on the claw.
                    RectTransform[] uiButtons = _ui.GetButtonRects();
                    foreach(RectTransform rect in uiButtons)
                    {
                        // A touch that starts on any UI button returns here and skips UpdateUI for
                        // this frame, so the button handles it instead of the claw drag.
                        if(RectTransformUtility.RectangleContainsScreenPoint(rect, Input.touches[0].position, Camera.main))
                        {
                            return;
                        }
                    }

                    _ui.ToggleDragging(DragMode.POINTER); //clicked on claw so drag claw
                }
                else if (Input.touches[0].phase == TouchPhase.Ended) //on finger up
                {
                    _ui.ToggleDragging(DragMode.NONE);
                }
            }
            _ui.UpdateUI();
        }
    }

    //called by the claw when it has won an egg
    public void AwardEgg(int eggModelIndex, GameObject eggHolder)
    {
        DisableGame();
        _onEggFound.Invoke(eggModelIndex, eggHolder);
        Singleton<EventManager>.Instance.TriggerEvent(new ChangeMusicVolumeEvent(0.15f, 0.5f));
    }

    private IEnumerator SpawnPickups(int count, bool multipleSprites, System.Action onComplete)
    {
        // Without multiple sprites, this single random index is used for every prize.
        int prizeIndex = UnityEngine.Random.Range(0, _prizePrefabs.Length);
        _claw.GetComponentInChildren<GrabberClaw>().SetPrizeSpriteIndex();
        for (int i = 0; i < _prizePrefabs.Length; ++i)
        {
            // Replaces the serialized prefabs in place with seasonal versions before any are
            // spawned.
            _prizePrefabs[i] = SeasonalEventManager.Instance.GetReplacementPrefab(_prizePrefabs[i]);
        }
        
        for (int i = 0; i < count; i++)
        {
            if(multipleSprites)
            {
                prizeIndex = UnityEngine.Random.Range(0, _prizePrefabs.Length);
            }

            GameObject prize = Instantiate(_prizePrefabs[prizeIndex]);
            // The name stores the prefab index, which GrabberClaw parses back into a ball colour.
            prize.name = prizeIndex.ToString();
            prize.transform.SetParent(_prizeContainer, false);
            
            int spawnedPrizeAmount = i;
            // The first prizes take the spawn points in order, so prize k sits at point k for
            // every k below the point count; later prizes land on a random point.
            int spawnIndex = spawnedPrizeAmount < _prizeSpawnPoints.Count ? spawnedPrizeAmount : UnityEngine.Random.Range(0, _prizeSpawnPoints.Count);
            
            prize.transform.localPosition = _prizeSpawnPoints[spawnIndex].localPosition;
            // Integer Random.Range excludes the max, giving whole angles from 0 to 359.
            prize.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(0, 360));
            _prizes.Add(prize);
            // One prize per frame, so onComplete runs only after all prizes are placed.
            yield return new WaitForEndOfFrame();
        }

        onComplete();
    }

    private void PlaceEggs(List<EggModel> eggs)
    {
        // With 8 spawn points halfSize is 4: egg one hops among prizes 4 to 7 and egg two among
        // prizes 0 to 3, relying on prize k sitting at point k.
        int halfSize = _prizeSpawnPoints.Count/2;
        // Requires at least two eggs; only the first two are used.
        GameObject prizeEgg1 = CreateEgg(eggs[0]);
        GameObject prizeEgg2 = CreateEgg(eggs[1]);
        
        float animationTimeStart = 1f;
        
        int firstPrizeSpawnIndex = 0;
        int secondPrizeSpawnIndex = 0;

        prizeEgg1.transform.localScale = Vector3.zero;
        prizeEgg2.transform.localScale = Vector3.zero;
        
        prizeEgg1.SetActive(true);
        prizeEgg2.SetActive(true);
        
        //animate small eggs moving from one spot to another
        Sequence sequence = DOTween.Sequence();
        // Each round gets a shorter time, from 1.0 down to 0.5 seconds; a round lasts twice its
        // time minus 0.1, so the first lasts 1.9 seconds.
        for(int i=0;i<6;i++)
        {
            //this is for the first X number of times, spin the eggs faster, then getting progressively slower
            AnimateEggsMoving(prizeEgg1, prizeEgg2, sequence, halfSize, animationTimeStart-(i*0.1f));
        }
        
        //once the animation is done, place the eggs on their spots
        sequence.AppendCallback(() =>
        {
            // Integer ranges exclude the max, so egg one ends in prize 0 to 2 and egg two in prize
            // 4 to 6, never the same prize.
            firstPrizeSpawnIndex = UnityEngine.Random.Range(0, 3);
            secondPrizeSpawnIndex = UnityEngine.Random.Range(4, 7);
            
            prizeEgg1.transform.localScale = Vector3.one * 0.2f;
            prizeEgg2.transform.localScale = Vector3.one * 0.2f;
            prizeEgg1.transform.SetParent(_prizes[firstPrizeSpawnIndex].transform, false);
            prizeEgg1.transform.localPosition = _prizes[firstPrizeSpawnIndex].GetComponent<CircleCollider2D>().offset;

            prizeEgg2.transform.SetParent(_prizes[secondPrizeSpawnIndex].transform, false);
            prizeEgg2.transform.localPosition = _prizes[secondPrizeSpawnIndex].GetComponent<CircleCollider2D>().offset;

            // Added in egg order, so an index in this list matches the index in the eggs list.
            _prizesWithEgg.Add(_prizes[firstPrizeSpawnIndex]);
            _prizesWithEgg.Add(_prizes[secondPrizeSpawnIndex]);            
        });
        
        sequence.AppendInterval(1);
        sequence.OnComplete(() =>
        {
            // The eggs are hidden again before play, so the player has to remember which prizes
            // hold them.
            prizeEgg1.transform.localScale = Vector2.zero;
            prizeEgg2.transform.localScale = Vector2.zero;
            _gameActive = true;
            _ui.Enable();
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_egg_finder_grab_claw_pulse"));
        });
        sequence.Play();
    }

    private void AnimateEggsMoving(GameObject prizeEgg1, GameObject prizeEgg2, Sequence sequence, int halfSize, float time)
    {
        sequence.AppendCallback(() =>
        {
            // Picks fresh random prizes each time this callback runs, not once when the sequence
            // is built.
            int copyFirstSpawnIndex = UnityEngine.Random.Range(halfSize, _prizeSpawnPoints.Count);
            int copySecondSpawnIndex = UnityEngine.Random.Range(0, halfSize);
            
            prizeEgg1.transform.SetParent(_prizes[copyFirstSpawnIndex].transform, false);
            prizeEgg1.transform.localPosition = _prizes[copyFirstSpawnIndex].GetComponent<CircleCollider2D>().offset;

            prizeEgg2.transform.SetParent(_prizes[copySecondSpawnIndex].transform, false);
            prizeEgg2.transform.localPosition = _prizes[copySecondSpawnIndex].GetComponent<CircleCollider2D>().offset;
        });
        
        sequence.Append(prizeEgg1.transform.DOScale(Vector3.one * 0.2f, time * 0.5f).SetEase(Ease.InExpo));
        sequence.Join(prizeEgg2.transform.DOScale(Vector3.one * 0.2f, time * 0.5f).SetEase(Ease.InExpo));
                
        sequence.Append(prizeEgg1.transform.DOScale(Vector3.zero, time * 0.5f).SetEase(Ease.InExpo));
        sequence.Join(prizeEgg2.transform.DOScale(Vector3.zero, time * 0.5f).SetEase(Ease.InExpo));

        // Pause between rounds, 0.1 seconds shorter than the round time.
        sequence.AppendInterval(time-0.1f);
    }

    private GameObject CreateEgg(EggModel eggModel)
    {
        GameObject prizeEggPrefab =
            Singleton<AssetBundleLibrary>.Instance.LoadEgg(eggModel.eggSpritePath);
        
        int eggColorIndex = eggModel.eggColorIndex;
        
        
        GameObject prizeEgg = Instantiate(prizeEggPrefab);
        prizeEgg.GetComponent<EggView>().SetColor(eggColorIndex);
        prizeEgg.transform.localScale = new Vector2(0.2f, 0.2f);
        
        // Kept inactive until PlaceEggs scales it to zero and shows it.
        prizeEgg.SetActive(false);
        return prizeEgg;
    }

    //Gradually hide prize hint for ease of game play
    private IEnumerator HidePrizeHint()
    {
        yield return new WaitForSeconds(2);
        foreach(GameObject obj in _prizesWithEgg)
        {
            // Shrinks the EggView under each prize that is in the egg list when the wait ends.
            obj.GetComponentInChildren<EggView>().transform.localScale = new Vector2(0,0);
        }
    }

    private void DisableGame()
    {
        _gameActive = false;
        // Disables every circle collider under the game and removes its Rigidbody2D, so prizes
        // stop moving and the claw catches nothing more.
        CircleCollider2D[] objects = this.gameObject.GetComponentsInChildren<CircleCollider2D>();
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].enabled = false;
            Destroy(objects[i].GetComponent<Rigidbody2D>());
        }
        _ui.Disable();
    }
}
