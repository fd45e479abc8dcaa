using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// A screen's rox counter: the player's rox, a second figure beside them where the screen has one (Flick'n'Mix's
// stars), and the rox running down to the new total once some are spent.
public class CurrencyCounter : MonoBehaviour
{
    private const float SPEND_ANIMATION_DURATION = 0.5f;

    [SerializeField] private Text _currencyLabel;
    [SerializeField] private Text _secondaryCurrencyLabel;
    [SerializeField] private GameObject _roxCounter;

    private CurrencyModel _currencyModel;

    public void SetCurrencyModel(CurrencyModel currencyModel)
    {
        _currencyModel = currencyModel;
    }

    public void RefreshCurrencyLabel()
    {
        _currencyLabel.text = GetTotalCurrency().ToString();
    }

    public void RefreshSecondaryCurrencyLabel(int amount)
    {
        _secondaryCurrencyLabel.text = amount.ToString();
    }

    public void HideRoxCounter()
    {
        _roxCounter.SetActive(false);
    }

    // The rox are already spent: the label counts down from what it showed before to the total now
    public IEnumerator AnimateCurrencySpent(int amountSpent)
    {
        int total = GetTotalCurrency();
        float elapsed = 0f;
        while (elapsed < SPEND_ANIMATION_DURATION)
        {
            _currencyLabel.text = Mathf.RoundToInt(Mathf.Lerp(total + amountSpent, total, elapsed / SPEND_ANIMATION_DURATION)).ToString();
            yield return null;
            elapsed += Time.deltaTime;
        }
        RefreshCurrencyLabel();
    }

    // A screen that hands no model in shows the player's saved rox
    private int GetTotalCurrency()
    {
        return _currencyModel != null ? _currencyModel.totalCurrency : int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.CURRENCY));
    }
}
