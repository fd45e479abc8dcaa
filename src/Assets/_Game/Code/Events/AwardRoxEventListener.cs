using UnityEngine;

/// <summary>
/// Gives the rox of an AwardRoxEvent: added to the player's rox and to the rox obtained today (sent as yesterday's
/// stats at the next day's start), shown by the rox award view or, when the caller shows its own, only counted.
/// </summary>
public class AwardRoxEventListener : IEventListener
{
    private CurrencyModel _roxModel;
    private RoxAwardView _awardView;

    public AwardRoxEventListener(GameModel gameModel, RoxAwardView awardView)
    {
        _roxModel = gameModel.CurrencyModelRox;
        _awardView = awardView;
    }

    public bool HandleEvent(IEvent evt)
    {
        AwardRoxEvent awardRoxEvent = evt as AwardRoxEvent;
        Debug.Log("[AwardRoxEventListener] " + awardRoxEvent.amount + " rox from " + awardRoxEvent.source);

        _roxModel.AddCurrency(awardRoxEvent.amount);
        float roxObtained = float.Parse(PersistanceSystem.GetValueFor(PersistanceKey.ROX_OBTAINED_YESTERDAY));
        PersistanceSystem.PersistData(PersistanceKey.ROX_OBTAINED_YESTERDAY, (roxObtained + awardRoxEvent.amount).ToString());

        if (awardRoxEvent.showAwardView)
        {
            _awardView.Show(awardRoxEvent.amount, awardRoxEvent.updateCounter, awardRoxEvent.onComplete);
        }
        else
        {
            if (awardRoxEvent.updateCounter)
            {
                _awardView.RefreshCounter();
            }
            if (awardRoxEvent.onComplete != null)
            {
                awardRoxEvent.onComplete();
            }
        }

        return true;
    }
}
