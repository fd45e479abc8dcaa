using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An egg of the egg match grid, hiding a moshling. A tap on an egg not yet picked nor matched calls onClick;
/// its animator opens and closes it, and the animation events (EggMatchAnimEventHandler) show or hide the moshling
/// and tell when the egg is open or closed. Two eggs are equal (==) when they hide the same moshling.
/// </summary>
public class EggMatchEgg : MonoBehaviour
{
    [SerializeField]
    private Button _button;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private Transform _moshlingHolder;
    [SerializeField]
    private float _moshlingScale = 0.5f;

    public Button.ButtonClickedEvent onClick = new Button.ButtonClickedEvent();

    public bool selected;

    public bool open { get; private set; }

    public string setName
    {
        get { return _moshlingInfo.setName; }
    }

    private MoshlingInfo _moshlingInfo;
    private GameObject _moshling;
    private bool _matched;

    public void Setup(MoshlingInfo info, int index)
    {
        _moshlingInfo = info;
        name = "EggMatchEgg_" + index;

        _moshling = MoshlingLoader.Load(info, _moshlingHolder, _moshlingScale);
        HideMoshling();

        _button.onClick.AddListener(HandleEggTapped);
    }

    private void HandleEggTapped()
    {
        if (!selected && !_matched)
        {
            onClick.Invoke();
        }
    }

    public void OpenEgg()
    {
        _animator.SetTrigger("Open");
    }

    public void CloseEgg()
    {
        selected = false;
        _animator.SetTrigger("Close");
    }

    public void SetOpen()
    {
        open = true;
    }

    public void SetClosed()
    {
        open = false;
    }

    public void SetMatched(bool matched)
    {
        _matched = matched;
        _animator.SetBool("Matched", matched);
    }

    public void ShowMoshling()
    {
        _moshling.SetActive(true);
    }

    public void HideMoshling()
    {
        _moshling.SetActive(false);
    }

    public static bool operator ==(EggMatchEgg egg, EggMatchEgg otherEgg)
    {
        Object eggObject = egg;
        Object otherObject = otherEgg;
        if (eggObject == null || otherObject == null)
        {
            return eggObject == otherObject;
        }
        return egg._moshlingInfo.moshlingID == otherEgg._moshlingInfo.moshlingID;
    }

    public static bool operator !=(EggMatchEgg egg, EggMatchEgg otherEgg)
    {
        return !(egg == otherEgg);
    }
}
