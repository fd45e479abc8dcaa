/*
 * Holds the inspector-assigned parts of the egg-match screen: the egg prefab, two egg rows, timer,
 * counter text, lives display and three sounds. Each is exposed through a read-only property, so
 * game modes can use them but never reassign them.
 */
using UnityEngine;
using UnityEngine.UI;

public class EggMatchMiniGameView : MonoBehaviour
{
    public EggMatchEgg eggPrefab
    {
        get { return _eggPrefab; }
    }
    
    public HorizontalLayoutGroup topRow
    {
        get { return _topRow; }
    }

    public HorizontalLayoutGroup bottomRow
    {
        get { return _bottomRow; }
    }

    public EggMatchTimerView eggMatchTimerView
    {
        get { return _eggMatchTimerView; }
    }

    public Text counterText
    {
        get { return _counterText; }
    }

    public EggMatchSurvivalLivesView livesView
    {
        get { return _livesView; }
    }

    public AudioClip eggTapSound
    {
        get {return _eggTapSound;}
    }

    public AudioClip eggOpenSound
    {
        get {return _eggOpenSound;}
    }

    public AudioClip eggMatchedSound
    {
        get {return _eggMatchedSound;}
    }

    /// <summary>
    /// Assigned in the inspector; the properties above return these references unchanged.
    /// </summary>
    [SerializeField] private EggMatchEgg _eggPrefab;
    [SerializeField] private HorizontalLayoutGroup _topRow;
    [SerializeField] private HorizontalLayoutGroup _bottomRow;
    [SerializeField] private EggMatchTimerView _eggMatchTimerView;
    [SerializeField] private Text _counterText;
    [SerializeField] private EggMatchSurvivalLivesView _livesView;
    
    /// <summary>
    /// Clips for tapping an egg, opening it and matching a pair.
    /// </summary>
    [Header("Audio")]
    [SerializeField] private AudioClip _eggTapSound;
    [SerializeField] private AudioClip _eggOpenSound;
    [SerializeField] private AudioClip _eggMatchedSound;
}
