/*
 * Pop-up telling the player that a monstar unlocks at a given level. Setup fills the localized
 * texts and the star icon, and lets the close button or the back button dismiss the pop-up.
 * Destroy unwires both before removing the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonstarLockedPopUp : MonoBehaviour
{
    [SerializeField] private Button _closeBtn;
    [SerializeField] private Text _headerLabel;
    [SerializeField] private Text _bodyLabel;
    [SerializeField] private MonstarsSpritesModel _monstarsSpritesModel;
    [SerializeField] private Image _startImage;
    [SerializeField] private Text _levelLabel;
    
    public void Setup(MonstarModel monstarModel, int monsterLevel)
    {
        _headerLabel.text = LocalizationManager.GetText("monstar_locked_popup_header");
        // The localized body needs a {0} placeholder, which receives the level.
        _bodyLabel.text = string.Format(LocalizationManager.GetText("monstar_locked_popup_body"), monsterLevel);
        
        InitStar(monstarModel, monsterLevel);

        _closeBtn.onClick.AddListener(Destroy);
        BackButtonManager.Instance.AddReceiver(Destroy);
    }

    public void Destroy()
    {
        _closeBtn.onClick.RemoveAllListeners();
        BackButtonManager.Instance.RemoveReceiver(Destroy);
        
        // This call resolves to UnityEngine.Object.Destroy because it passes an argument; the
        // parameterless Destroy is this method.
        Destroy(gameObject);
    }

    private void InitStar(MonstarModel monstarModel, int monsterLevel)
    {
        _startImage.sprite = GetMonstarsSpritesData(monstarModel.GetMonstarLevelType(monsterLevel)).starIcon;
        _levelLabel.text = monsterLevel.ToString();
    }

    
    /// <summary>
    /// Linear search by level type; an unmatched type falls back to the first entry, and an empty
    /// array throws IndexOutOfRangeException.
    /// </summary>
    private MonstarsSpritesData GetMonstarsSpritesData(MonstarLevelType monstarLevelType)
    {
        for (int j = 0; j < _monstarsSpritesModel.monstarsSpritesData.Length; j++)
        {
            if (_monstarsSpritesModel.monstarsSpritesData[j].monstarLevelType == monstarLevelType)
            {
                return _monstarsSpritesModel.monstarsSpritesData[j];
            }
        }

        return _monstarsSpritesModel.monstarsSpritesData[0];
    }
}
