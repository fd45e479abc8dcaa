/*
 * Runs the level's egg search. Setup loads the cached background, keeps one egg location, spawns
 * the egg there at a small scale and starts a hint loop. ShowEgg adds a click collider and enables
 * hints. Each HandleUpdate checks for a release over the egg, then hides the egg, stops the hints
 * and invokes the found callback.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EggHuntMinigame : MonoBehaviour
{
  private const float EGG_START_SCALE = 0.2f;
  private const float EGG_MAX_SCALE = 0.5f;
  private const float EGG_MAX_SHAKE = 0.1f;

  [SerializeField]
  private GameObject _eggLocations;
  [SerializeField]
  private RawImageFromFile _rawImageFromFile;

  private Action _onEggFound;
  private Transform _egg;
  private GameObject _eggInstance;
  private EggView _eggView;
  private IEnumerator _coroutine;

  private float _hintWaitTime = 5f;
  private float _hintShakeAmount = 0.01f;

  private bool _gameStarted;

  public void Setup(string bkgCachePath, string bkgName, EggModel eggModel, Action onEggFound)
  {
    LoadBackgroundFromDisk(bkgCachePath, bkgName);

    _onEggFound = onEggFound;

    int eggLocationCount = _eggLocations.transform.childCount;

    // A first-time player always gets location index 3. This needs more than three children; with
    // three or fewer, no index matches and no egg is spawned.
    bool eggHuntCompleted = bool.Parse(PersistanceSystem.GetValueFor(PersistanceKey.EGG_HUNT_COMPLETED));

    //If the player hasn't found the egg yet, be sure to place the egg at the 3
    int randomEggLocationIndex = eggHuntCompleted ? UnityEngine.Random.Range(0, eggLocationCount) : 3;

    for (int i = 0; i < eggLocationCount; i++)
    {
      if (i == randomEggLocationIndex)
      {
        _egg = _eggLocations.transform.GetChild(i);

        GameObject eggPrefab = Singleton<AssetBundleLibrary>.Instance.LoadEgg(eggModel.eggSpritePath);
        _eggInstance = Instantiate(eggPrefab);
        _eggView = _eggInstance.GetComponent<EggView>();
        _eggView.SetColor(eggModel.eggColorIndex);
        _eggView.HideEggOutline();
        _eggInstance.transform.position = CalculateWorldPositionOfEgg(_egg.GetComponent<RectTransform>());
        _eggInstance.transform.localScale = Vector3.one * EGG_START_SCALE;

        _egg.GetComponent<Image>().color = new Color(0, 0, 0, 0);
      }
      else
      {
        _eggLocations.transform.GetChild(i).gameObject.SetActive(false);
      }
    }

    _coroutine = ShowHint();
    StartCoroutine(_coroutine);
  }

  public void ShowEgg()
  {
    // The collider goes on the body object, and its size grows by one unit on each axis, which
    // enlarges the tap area.
    _eggView.Body.AddComponent<BoxCollider2D>().size += Vector2.one;
    _gameStarted = true;
  }

  private void LoadBackgroundFromDisk(string bkgCachePath, string bkgName)
  {
    _rawImageFromFile.LoadImageFileFromDisk(bkgCachePath + "/" + bkgName + ".jpg");
  }

  public void HandleUpdate()
  {
    if (Input.GetMouseButtonUp(0))
    {
      if (AppUtils.IsPositionOverTarget(Input.mousePosition, _eggView.Body))
      {
        HandleEggPressed();
      }
    }
  }

  private Vector3 CalculateWorldPositionOfEgg(RectTransform eggTransform)
  {
    // Takes the centre of the anchor box in viewport terms, so anchors 0.2 to 0.4 give 0.3.
    float midpointAnchorX = eggTransform.anchorMin.x + (eggTransform.anchorMax.x - eggTransform.anchorMin.x) / 2;
    float midpointAnchorY = eggTransform.anchorMin.y + (eggTransform.anchorMax.y - eggTransform.anchorMin.y) / 2;

    Vector3 targetPos = Camera.main.ViewportToWorldPoint((Vector2)new Vector2(midpointAnchorX, midpointAnchorY));
    // z is set to 0, which puts the egg on the 2D plane rather than at the camera's depth.
    targetPos.z = 0;
    return targetPos;
  }

  private void HandleEggPressed()
  {
    Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, AudioClipEnum.BUTTON_PRESS_GENERIC, 1f));

    // _coroutine always holds the latest scheduled hint step, so this stops the pending one.
    StopCoroutine(_coroutine);

    _eggInstance.gameObject.SetActive(false);

    _onEggFound();
  }

  private IEnumerator ShowHint()
  {
    yield return new WaitForSeconds(_hintWaitTime);

    if (_gameStarted)
    {
      // Every 5 s after ShowEgg, the shake grows by 5% (0.01, 0.0105, … capped at 0.1) and the
      // scale by 2.5% (0.2, 0.205, … capped at 0.5).
      _eggInstance.transform.DOShakePosition(1, _hintShakeAmount, 10);
      _hintShakeAmount = Mathf.Min(EGG_MAX_SHAKE, _hintShakeAmount * 1.05f);

      _eggInstance.transform.localScale = Vector2.one * Mathf.Min(EGG_MAX_SCALE, _eggInstance.transform.localScale.x * 1.025f);
    }

    // Reschedules itself as a fresh coroutine even before the game starts, so the loop runs until
    // it is stopped.
    _coroutine = ShowHint();
    StartCoroutine(_coroutine);
  }
}
