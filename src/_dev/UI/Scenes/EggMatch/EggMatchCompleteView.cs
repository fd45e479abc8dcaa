/*
 * Completion pop-up for the egg-match game: it shows the currency awarded, hooks the OK button to
 * the given callback, and scales the panel from 10% up to 110% over 0.5 s before settling at full
 * size over 0.1 s.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EggMatchCompleteView : MonoBehaviour
{
    [SerializeField] private Button _okButton;
    [SerializeField] private Text _currencyLabel;
    [SerializeField] private GameObject _popUpGroup;

    public void Setup(int currencyAwarded, UnityAction onClosed)
    {
        _currencyLabel.text = currencyAwarded.ToString();
        // Listeners accumulate if Setup runs more than once on the same view.
        _okButton.onClick.AddListener(onClosed);

        _popUpGroup.transform.localScale = Vector3.one * 0.1f;
        gameObject.SetActive(true);
        _popUpGroup.transform.DOScale(Vector3.one * 1.1f, 0.5f).OnComplete(()=> {
            _popUpGroup.transform.DOScale(Vector3.one, 0.1f);
        });
    }
}
