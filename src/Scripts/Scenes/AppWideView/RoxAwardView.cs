/*
 * Awards can overlap: each Show runs its own coroutine, and a count of running awards keeps the
 * "+N" group visible until the last one ends. Every count-up starts from the value the label last
 * showed. Setup must run before RefreshCounter or Show, since both read the rox model.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Game scene's rox award: "+N" shown over the play area while the rox counter counts up to the player's new
/// total, then onComplete. The counter shows the rox model's total (Setup, RefreshCounter).
/// </summary>
public class RoxAwardView : MonoBehaviour
{
    [SerializeField] private GameObject _awardGroup = null;
    [SerializeField] private Text _amountLabel = null;
    [SerializeField] private Text _counterLabel = null;
    /// <summary>
    /// The number of seconds each award's count-up lasts.
    /// </summary>
    [SerializeField] private float _showDuration = 1.5f;

    private CurrencyModel _roxModel;
    /// <summary>
    /// The value last written to the counter label; the next count-up starts from here.
    /// </summary>
    private int _shownTotal;
    /// <summary>
    /// The number of ShowAward coroutines still running; the group hides when this falls to zero.
    /// </summary>
    private int _awardsShowing;

    public void Setup(CurrencyModel roxModel)
    {
        _roxModel = roxModel;
        _awardsShowing = 0;
        _awardGroup.SetActive(false);
        RefreshCounter();
    }

    public void RefreshCounter()
    {
        SetCounter(_roxModel.totalCurrency);
    }

    public void Show(int amount, bool updateCounter, Action onComplete)
    {
        StartCoroutine(ShowAward(amount, updateCounter, onComplete));
    }

    private IEnumerator ShowAward(int amount, bool updateCounter, Action onComplete)
    {
        _awardsShowing++;
        _amountLabel.text = "+" + amount;
        _awardGroup.SetActive(true);

        // For example, with the label at 100, a model total of 150 and a 1.5 s duration, the label
        // reads about 125 at 0.75 s.
        int from = _shownTotal;
        for (float time = 0f; time < _showDuration; time += Time.deltaTime)
        {
            if (updateCounter)
            {
                // The target is read again each frame, so rox added during an award is still
                // counted up to.
                SetCounter(Mathf.RoundToInt(Mathf.Lerp(from, _roxModel.totalCurrency, time / _showDuration)));
            }
            yield return null;
        }

        if (updateCounter)
        {
            // The loop stops short of t = 1, so this sets the exact total at the end.
            RefreshCounter();
        }
        // When an earlier award ends, it does not hide a later one that is still showing.
        if (--_awardsShowing == 0)
        {
            _awardGroup.SetActive(false);
        }
        if (onComplete != null)
        {
            onComplete();
        }
    }

    private void SetCounter(int total)
    {
        _shownTotal = total;
        _counterLabel.text = total.ToString();
    }
}
