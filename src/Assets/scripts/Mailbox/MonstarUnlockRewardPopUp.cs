/*
 * Shows a timed pop-up that lists the rewards granted at a monstar level. ShowReward stores the
 * game model and the completion callback, shows a spinner and loads the shared arcade icon bundle.
 * OnSuccess then reads the arcade game list from that bundle and calls Setup, which fills one of
 * three layouts (one, two or three reward slots) according to the level. If a layout is filled,
 * the panel scales in, plays a sound, stays on screen for a while and scales out; if not, the
 * pop-up removes itself at once. In both cases Destroy runs the completion callback before
 * destroying the game object.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MonstarUnlockRewardPopUp : MonoBehaviour
{
    [SerializeField] private GameObject _backouground;
    [SerializeField] private GameObject _loadingSpinner;
    /// <summary>
    /// Sprite for the furniture slot, which every level case except 20 includes.
    /// </summary>
    [SerializeField] private Sprite _furnituresIcon;
    /// <summary>
    /// Used only as the first slot of the level 10 three-slot layout.
    /// </summary>
    [SerializeField] private Sprite _wheelIcon;
    [SerializeField] private RectTransform _mainPanel;
    [SerializeField] private Text       _header;

    // layout 1 ============================================
    [Header("Layout 1")]
    [SerializeField] private GameObject _layout_1;
    [SerializeField] private Image      _itemsImageLayout_1;
    [SerializeField] private Text       _itemsLabelLayout_1;
    
    // layout 2 ============================================
    [Header("Layout 2")]
    [SerializeField] private GameObject _layout_2;
    [SerializeField] private Image[]    _itemsImageLayout_2;
    [SerializeField] private Text[]     _itemsLabelLayout_2;
    
    // layout 3 ============================================
    [Header("Layout 3")]
    [SerializeField] private GameObject _layout_3;
    [SerializeField] private Image[]    _itemsImageLayout_3;
    [SerializeField] private Text[]     _itemsLabelLayout_3;
    
    // ====================================================
    private GameModel  _gameModel;
    /// <summary>
    /// Caller's callback, run by Destroy just before the pop-up object is destroyed.
    /// </summary>
    private Action     _onComplete;
    /// <summary>
    /// Set in OnSuccess from the loaded bundle. Setup and the arcade helpers index into it, so they
    /// must not run before the bundle load completes.
    /// </summary>
    private ArcadeGameInfo[] _arcadeGames;

    //*****************************************************************************
    public void ShowReward(GameModel gameModel, Action onComplete) 
    {
        _gameModel  = gameModel;
        _onComplete = onComplete;

        _header.text = LocalizationManager.GetText("monstar_unlock_reward_popup_header"); 
        
        // The spinner shows while the bundle loads, and every layout is hidden so none appears
        // before Setup chooses one.
        _loadingSpinner.gameObject.SetActive(true);
        _mainPanel.gameObject.SetActive(false);
        HideAllLayouts();
        
        // Work continues in OnSuccess once the bundle has loaded.
        Singleton<AssetBundleManager>.Instance.LoadIndividualBundle(AssetBundleType.SCENES, "shared_arcade_icons", OnSuccess);
    }
    
    // =================================================================================
    private void HideAllLayouts()
    {
        _layout_1.gameObject.SetActive(false);
        _layout_2.gameObject.SetActive(false);
        _layout_3.gameObject.SetActive(false);
    }
    
    // ======================================================================
    private void OnSuccess() {
        // Reads the asset named ArcadeGamesModel from the bundle that ShowReward just loaded.
        ArcadeGamesModel model = Singleton<AssetBundleLibrary>.Instance.GetBundle(AssetBundleType.SCENES, "shared_arcade_icons").LoadAsset<ArcadeGamesModel>("ArcadeGamesModel");

        _arcadeGames = model.arcadeGames;
        
        // Setup returns the number of reward slots it filled. It returns 0 for a level with no
        // case, and for level 20 when there is no statue to grant, and then there is nothing to
        // show.
        if (Setup() > 0)
        {
            _loadingSpinner.gameObject.SetActive(false);
            // A near-instant tween to zero scale before activation keeps the panel from flashing
            // at full size. The 0.5 second tween below then grows it in.
            _mainPanel.DOScale(Vector3.zero, 0.01f);
            _mainPanel.gameObject.SetActive(true);
            
            AudioClip clip =Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES, "shared_eggcontroller", "class_final_3of3");
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, clip, 1f)); 
            
            _mainPanel.DOScale(Vector3.one, 0.5f);
            StartCoroutine(DelayDestroy());
        }
        else
        {
            Destroy();
        }
    }
    
    //**************************************************************************
    private IEnumerator DelayDestroy()
    {
        // The wait starts with the grow-in, so the panel stays at full size for about 3 seconds
        // before the 0.4 second shrink that ends in Destroy.
        yield return new WaitForSeconds(3.5f);
        _mainPanel.DOScale(Vector3.zero, 0.4f).OnComplete(() =>
        {
            Destroy();
        });
    }
    
    // ======================================================
    private void Destroy() 
    {
        // The callback runs first. The call with an argument below resolves to
        // UnityEngine.Object.Destroy, not to this parameterless method.
        if (_onComplete != null)
        {
            _onComplete();
        }
        
        Destroy(gameObject);
    }
    
    // ===========================================================
    private int Setup() {
        // Ends as the number of reward slots filled (1, 2 or 3) and stays 0 for any level without
        // a case.
        int fixMailBoxCounter = 0;
        
        string furnitureLabel = LocalizationManager.GetText("monstar_unlock_reward_popup_furnitures");
        int arcadeGameIndex;
        string arcadeGameLabel;
        
        // The level picks the reward set. For example, level 5 shows only the furniture slot and
        // returns 1, and level 10 shows three slots and returns 3.
        int monstarLevel = _gameModel.MonstarModel.monstarsLevel; 
        switch (monstarLevel) {
            case 3:
                arcadeGameIndex = GetArcadeGameIndex("FlickNMix");
                arcadeGameLabel = GetArcadeGameLabel(arcadeGameIndex);
                SetupLayout2(_arcadeGames[arcadeGameIndex].iconSprite, arcadeGameLabel, _furnituresIcon, furnitureLabel);
                fixMailBoxCounter = 2;
                break;
            case 4:
                arcadeGameIndex = GetArcadeGameIndex("PuzzlePalace");
                // Levels 4 and 9 reuse the PuzzlePalace icon but show their own localized text
                // instead of the game's name.
                arcadeGameLabel = LocalizationManager.GetText("monstar_unlock_reward_popup_master_moshi");
                SetupLayout2(_arcadeGames[arcadeGameIndex].iconSprite, arcadeGameLabel, _furnituresIcon, furnitureLabel);
                fixMailBoxCounter = 2;
                break;
            case 5:
                SetupLayout1(_furnituresIcon, furnitureLabel);
                fixMailBoxCounter = 1;
                break;
            case 6:
                arcadeGameIndex = GetArcadeGameIndex("FENLETEC");
                arcadeGameLabel = GetArcadeGameLabel(arcadeGameIndex);
                SetupLayout2(_arcadeGames[arcadeGameIndex].iconSprite, arcadeGameLabel, _furnituresIcon, furnitureLabel);
                fixMailBoxCounter = 2;
                break;
            case 7:
                arcadeGameIndex = GetArcadeGameIndex("PotionCommotion");
                arcadeGameLabel = GetArcadeGameLabel(arcadeGameIndex);
                SetupLayout2(_arcadeGames[arcadeGameIndex].iconSprite, arcadeGameLabel, _furnituresIcon, furnitureLabel);
                fixMailBoxCounter = 2;
                break;
            case 8:
                // Levels 8 and 10 take a fixed entry (index 5 and index 1) from the
                // HOME_UPGRADE_COLOUR item list and show its sprite and display name.
                ItemModel castle = _gameModel.ItemLibrary.items[ItemType.HOME_UPGRADE_COLOUR][5];
                SetupLayout2(GetSprite(castle), castle.GetDisplayName(), _furnituresIcon, furnitureLabel);
                fixMailBoxCounter = 2;
                break;
            case 9:
                arcadeGameIndex = GetArcadeGameIndex("PuzzlePalace");
                arcadeGameLabel = LocalizationManager.GetText("monstar_unlock_reward_popup_secret_word");
                SetupLayout2(_arcadeGames[arcadeGameIndex].iconSprite, arcadeGameLabel, _furnituresIcon, furnitureLabel);
                fixMailBoxCounter = 2;
                break;
            case 10:
                ItemModel mandatWheel = _gameModel.ItemLibrary.items[ItemType.HOME_UPGRADE_COLOUR][1];
                SetupLayout3(_wheelIcon, LocalizationManager.GetText("monstar_unlock_reward_popup_second_tier"), GetSprite(mandatWheel), mandatWheel.GetDisplayName(), _furnituresIcon, furnitureLabel);
                fixMailBoxCounter = 3;
                break;
            case 20:
                // Level 20 grants the statue only when GetGoldenStatue returns one. The item is
                // added to the inventory here, during Setup, before the pop-up appears.
                ItemModel goldenStatue = GetGoldenStatue();
                if (goldenStatue != null)
                {
                    AddGoldenStatueToInventory(goldenStatue);
                    SetupLayout1(GetSprite(goldenStatue), goldenStatue.GetDisplayName());
                    fixMailBoxCounter = 1;
                }
                break;
        }
        return fixMailBoxCounter;
    }
    
    // =============================================================================
    private void SetupLayout1(Sprite itemSprite, string itemText)
    {
        // The other layouts are hidden first, so only one layout is active at a time.
        HideAllLayouts();
        _itemsImageLayout_1.sprite = itemSprite;
        _itemsLabelLayout_1.text   = itemText;
        _layout_1.gameObject.SetActive(true);
    }

    // =============================================================================
    private void SetupLayout2(Sprite item1Sprite, string item1Text, Sprite item2Sprite, string item2Text)
    {
        HideAllLayouts();
        // The inspector arrays for layout 2 must hold at least two images and two labels.
        _itemsImageLayout_2[0].sprite = item1Sprite;
        _itemsImageLayout_2[1].sprite = item2Sprite;
        _itemsLabelLayout_2[0].text   = item1Text;
        _itemsLabelLayout_2[1].text   = item2Text;
        _layout_2.gameObject.SetActive(true);
    }
    
    // =============================================================================
    private void SetupLayout3(Sprite item1Sprite, string item1Text, Sprite item2Sprite, string item2Text, Sprite item3Sprite, string item3Text)
    {
        HideAllLayouts();
        // The inspector arrays for layout 3 must hold at least three images and three labels.
        _itemsImageLayout_3[0].sprite = item1Sprite;
        _itemsImageLayout_3[1].sprite = item2Sprite;
        _itemsImageLayout_3[2].sprite = item3Sprite;
        _itemsLabelLayout_3[0].text   = item1Text;
        _itemsLabelLayout_3[1].text   = item2Text;
        _itemsLabelLayout_3[2].text   = item3Text;
      
        _layout_3.gameObject.SetActive(true);
    }

    //************************************************************
    private int GetArcadeGameIndex(string name)
    {
        // Linear search on sceneToLoad that returns the first match, or -1 when nothing matches.
        for (int i = 0; i < _arcadeGames.Length; i++) {
            if (_arcadeGames[i].sceneToLoad == name) {
                return i;
            }
        }
        return -1;
    }

    //***********************************************************
    private string GetArcadeGameLabel(int gameIndex)
    {
        // Returns the localized name in upper case; for example, a localized name "Flick" is shown
        // as "FLICK".
        return LocalizationManager.GetText(_arcadeGames[gameIndex].nameLocaleKey).ToUpper();
    }

    //**********************************************
    private Sprite GetSprite(ItemModel itemModel)
    {
        return ItemLoader.GetSprite(itemModel.GetSpriteFilePath());
    }
    
    //************************************************
    private ItemModel GetGoldenStatue()
    {
        // Returns the statue only when it exists and the player holds none in the inventory or the
        // treehouse. Otherwise it logs an error and returns null, which makes Setup return 0.
        ItemModel goldenStatue =GetGoldenStatueModel();

        if (goldenStatue != null)
        {
            if (!HasPlayerAlreadyHaveGoldenStatue(goldenStatue))
            {
                return goldenStatue;
            }
            Debug.LogError("Player already has a Golden Statue !");
        }
        else
        {
            Debug.LogError("No Golden Statue Found !");
        }
        return null;
    }

    //*****************************************
    private ItemModel GetGoldenStatueModel()
    {
        // The statue is chosen by the customType of the adopted moshling's info, read as
        // CustomMoshlingInfo.
        CustomMoshlingInfo adoptedMoshlefInfo = _gameModel.MoshlingLibrary.GetAdoptedMoshling().moshlingInfo as CustomMoshlingInfo;

        return  _gameModel.ItemLibrary.GetCustomMoshlingGoldenStatue(adoptedMoshlefInfo.customType);
    }

    //***************************************************************
    private bool HasPlayerAlreadyHaveGoldenStatue(ItemModel goldenStatue)
    {
        // Both places are checked, so a statue already placed in the treehouse still counts as
        // owned.
        bool isInventory = _gameModel.InventoryModel.HasItem(goldenStatue);
        bool isInTreehouse = _gameModel.TreehouseModel.ContainsItem(goldenStatue);
        
        return isInventory || isInTreehouse;
    }

    //****************************************************************
    private void AddGoldenStatueToInventory(ItemModel goldenStatue)
    {
        // add to inventory
        _gameModel.InventoryModel.AddItem(goldenStatue.type, goldenStatue.itemID);
    }
}
