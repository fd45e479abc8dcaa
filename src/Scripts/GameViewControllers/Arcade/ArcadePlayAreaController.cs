using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The arcade, reached from the map: a button for each of the arcade's games (ArcadeGamesModel, in the
/// shared_arcade_icons bundle: the game's scene, name and icon) that loads the game, which comes back here when left;
/// the player's moshlings standing about unless the season hides them; the eggs hidden at the arcade's spots. The
/// scene's ReturnToMapView leads back to the map.
/// </summary>
public class ArcadePlayAreaController : AbstractPlayAreaInterface
{
    [SerializeField] private Button _gameButtonPrefab;
    [SerializeField] private Transform _gameButtonsGroup;
    [SerializeField] private ArcadeMoshlingView[] _arcadeMoshlings;
    [SerializeField] private HiddenEggView[] _hiddenEggViews;

    private List<int> _moshlingsToShow = new List<int>();
    private List<Button> _gameButtons = new List<Button>();

    public override void SetupArea()
    {
        Debug.Log("[ArcadePlayAreaController] SetupArea");

        if (SeasonalEventManager.Instance.ShouldShowArcadeMoshlings())
        {
            _moshlingsToShow = _gameModel.MoshlingLibrary.PickMoshlingsToShow(_arcadeMoshlings.Length);
            AddMoshlingBundleTasks(_moshlingsToShow);
        }
        SetupHiddenEggs(_hiddenEggViews);

        base.SetupArea();
    }

    public override void HandleLoadComplete()
    {
        for (int i = 0; i < _arcadeMoshlings.Length; i++)
        {
            if (i < _moshlingsToShow.Count)
            {
                _arcadeMoshlings[i].Setup(_gameModel.MoshlingLibrary.GetMoshlingInfo(_moshlingsToShow[i]));
            }
            else
            {
                _arcadeMoshlings[i].gameObject.SetActive(false);
            }
        }
    }

    public override void StartArea()
    {
        Debug.Log("[ArcadePlayAreaController] StartArea");

        ArcadeGamesModel model = Singleton<AssetBundleLibrary>.Instance.GetBundle(AssetBundleType.SCENES, "shared_arcade_icons").LoadAsset<ArcadeGamesModel>("ArcadeGamesModel");
        for (int i = 0; i < model.arcadeGames.Length; i++)
        {
            CreateGameButton(model.arcadeGames[i]);
        }
    }

    private void CreateGameButton(ArcadeGameInfo arcadeGame)
    {
        Button button = Instantiate(_gameButtonPrefab, _gameButtonsGroup, false);
        button.name = arcadeGame.sceneToLoad;
        button.GetComponent<Image>().sprite = arcadeGame.iconSprite;
        button.GetComponentInChildren<LocaleText>().SetKey(arcadeGame.nameLocaleKey);
        button.onClick.AddListener(() =>
        {
            Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent(arcadeGame.sceneToLoad, null));
        });
        _gameButtons.Add(button);
    }

    public override void DisposeArea()
    {
        Debug.Log("[ArcadePlayAreaController] DisposeArea");
        for (int i = 0; i < _gameButtons.Count; i++)
        {
            _gameButtons[i].onClick.RemoveAllListeners();
        }
    }
}
