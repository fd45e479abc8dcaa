/*
 * Turns mouse-down clicks inside the egg's polygon collider into world-space taps passed to the
 * onTap delegate, which the owner reassigns as the egg changes state. Setup stores the completion
 * callback, the moshling and the sorting layer that HandleCracking uses. Each HandleCracking call
 * spawns a crack sprite at the tap, turns it to face outward from the egg's centre, plays a
 * cycling crack sound and counts the tap. On the fifth tap a tutorial fires; once the count
 * reaches _tapsToCrack, input, the collider and Update are switched off and the callback runs.
 * Cracks are queued so HideAllCracks can hide them later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EggHatchController : MonoBehaviour
{
  [SerializeField] private GameObject[] _centralCrackPrefabs;
  [SerializeField] private GameObject[] _edgeCrackPrefabs;
  [SerializeField] private PolygonCollider2D _midSectionCollider;

  [SerializeField] private AudioClip[] _crackSounds;

  public Action<Vector3> onTap;

  private PolygonCollider2D _collider;
  protected int _taps;
  protected int _tapsToCrack = 20;
  private readonly Queue<GameObject> _cracks = new Queue<GameObject>();
  private bool _inputEnabled;

  private Action _onCrackingComplete;
  private MoshlingInfo _moshlingInEgg;

  private string _crackLayerName;

  protected SpriteRenderer _eggCrackSpriteRenderer;

  private void Awake()
  {
    _collider = GetComponent<PolygonCollider2D>();
    _inputEnabled = true;
  }

  public void DisableInput()
  {
    _inputEnabled = false;
  }

  public void EnableInput()
  {
    _inputEnabled = true;
  }

  private void Update()
  {
    if (_inputEnabled && Input.GetMouseButtonDown(0))
    {
      Vector3 worldMousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
      // OverlapPoint takes a Vector2, so the camera depth in worldMousePos is ignored here.
      if (_collider.OverlapPoint(worldMousePos))
        if (onTap != null)
          onTap(worldMousePos);
    }
  }

  public void Activate()
  {
    enabled = true;
  }

  public void Deactivate()
  {
    enabled = false;
  }

  public void Setup(Action onCrackingComplete, MoshlingInfo moshlingInEgg, string layerName)
  {
    _inputEnabled = true;
    _onCrackingComplete = onCrackingComplete;
    _moshlingInEgg = moshlingInEgg;
    _crackLayerName = layerName;
  }

  public void TappingStarted()
  {
    Singleton<EventManager>.Instance.TriggerEvent(
      new TutorialEvent("tutorial_keep_tapping",
        () => new object[] {UnityEngine.Random.Range(1, 5)}, null, false, true, 5f));
  }

  public virtual void HandleCracking(Vector3 worldMousePos)
  {
    // Taps inside _midSectionCollider use a central crack prefab and all other taps use an edge
    // prefab, each picked at random.
    GameObject crack = Instantiate(ChooseCrackPrefab(worldMousePos));
    crack.transform.SetParent(transform, false);

    // Adjust position
    worldMousePos.z = 0;
    crack.transform.position = worldMousePos;

    _eggCrackSpriteRenderer = crack.GetComponent<SpriteRenderer>();
    _eggCrackSpriteRenderer.sortingLayerName = _crackLayerName;

    // Adjust rotation
    Vector3 p = crack.transform.localPosition;
    p.z = 0;
    // Angle between the crack's local offset and up, signed by side: local (1,0) gives 90, so z
    // drops by 90 and the crack points right; (-1,0) gives -90 and it points left.
    float a = Mathf.Acos(Vector2.Dot(p.normalized, Vector3.up)) * Mathf.Rad2Deg;
    if (p.x < 0.0f) a *= -1f;
    crack.transform.eulerAngles = new Vector3(0f, 0f, crack.transform.eulerAngles.z - a);

    p = crack.transform.localPosition;
    p.z = 0;
    crack.transform.localPosition = p;

    _cracks.Enqueue(crack);

    // The clip index uses the count before the increment, so clips play 0,1,…,n-1,0; at least one
    // clip must be assigned.
    Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _crackSounds[_taps % _crackSounds.Length], 1f));
    _taps++;

    // With a moshling set, the first tap returns before the tutorial and completion checks.
    if (_moshlingInEgg != null && _taps == 1)
      return;

    // The fifth-tap check comes first, so a tap that is both the fifth and the last would not
    // complete cracking.
    if (_taps == 5)
      WhoIsInsideTutorial();
    else if( _taps >= _tapsToCrack)
    {
      ClearRepeatingTutorial();
      Singleton<EventManager>.Instance.TriggerEvent(new EndTutorialEvent());
      Singleton<EventManager>.Instance.TriggerEvent(new ClearTutorialEvent());
      _inputEnabled = false;
      _collider.enabled = false;
      enabled = false;
      // Invoked with no null check, so Setup must run before the final tap.
      _onCrackingComplete();
    }
  }

  protected virtual void WhoIsInsideTutorial()
  {
    Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
    Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_sanctuary_egg_1", 
      () => new object[] {UnityEngine.Random.Range(1, 4)}, null, false, true, 4f));
  }

  protected virtual void ClearRepeatingTutorial()
  {
    Singleton<EventManager>.Instance.TriggerEvent(new EndCurrentRepeatingTutorialEvent());
  }

  private GameObject ChooseCrackPrefab(Vector3 worldMousePos)
  {
    GameObject crackPrefab;
    if (_midSectionCollider.OverlapPoint(worldMousePos))
      crackPrefab = _centralCrackPrefabs[UnityEngine.Random.Range(0, _centralCrackPrefabs.Length)];
    else
      crackPrefab = _edgeCrackPrefabs[UnityEngine.Random.Range(0, _edgeCrackPrefabs.Length)];

    return crackPrefab;
  }

  public void HideAllCracks()
  {
    while (_cracks.Count > 0)
      _cracks.Dequeue().SetActive(false);
  }
}
