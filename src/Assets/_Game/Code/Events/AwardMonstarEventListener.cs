using UnityEngine;

/// <summary>
/// Gives the monstars of an AwardMonstarEvent: the monstar rating view (shared_monstarrating) is opened on the
/// pop-up canvas, the points are added to the MonstarModel between its before and after pictures, and the view plays
/// the award (and a level up); it calls the event's onComplete when its animation ends.
/// </summary>
public class AwardMonstarEventListener : IEventListener
{
    private GameModel _gameModel;
    private Canvas _canvasConstantRatio;

    public AwardMonstarEventListener(GameModel gameModel, Canvas canvasConstantRatio)
    {
        _gameModel = gameModel;
        _canvasConstantRatio = canvasConstantRatio;
    }

    public bool HandleEvent(IEvent evt)
    {
        AwardMonstarEvent awardMonstarEvent = evt as AwardMonstarEvent;

        var go = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_monstarrating", "MonstarRatingView");

        _canvasConstantRatio.worldCamera = Camera.main;
        MonstarRatingView ratingView = GameObject.Instantiate(go.GetComponent<MonstarRatingView>(), _canvasConstantRatio.transform);
        ratingView.Init(_gameModel, awardMonstarEvent.onComplete);
        ratingView.InitPreRewardStatus();
        _gameModel.MonstarModel.AddMonstars(awardMonstarEvent.amount, awardMonstarEvent.source);
        ratingView.PlayAwardAnimation(awardMonstarEvent.amount);

        return true;
    }
}
