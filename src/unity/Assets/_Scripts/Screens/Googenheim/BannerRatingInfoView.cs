/*
 * Shows a gallery painting's rating count and lets the player rate it once. Whether it was already
 * rated comes from the model's rating history. The first click updates the model, bumps the shown
 * count and sends an analytics event.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BannerRatingInfoView : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI _ratingLabel;
    [SerializeField] private Image _ratingStarIcon;
    [SerializeField] private Image _ratingIcon;

    [SerializeField] private Color _unclickedColor;
    [SerializeField] private Color _clickedColor;
    [SerializeField] private Color _offLineColor;

    [SerializeField] private Button _button;

    private int _rating;
    private GoogenheimModel _googenheimModel;
    private ArtInfoData _artInfoData;

    public void SetRating(ArtInfoData artInfoData, GoogenheimModel googenheimModel) {
        _googenheimModel = googenheimModel;
        _artInfoData = artInfoData;

        // The painting's id must be present in paintingLibrary, or this lookup throws.
        _rating = googenheimModel.paintingLibrary[artInfoData.id].rating;
        _ratingLabel.text = _rating.ToString();
        _ratingLabel.gameObject.SetActive(true);
        _ratingIcon.gameObject.SetActive(true);

        // The click is wired only for unrated paintings; the star icon marks a painting as rated.
        if (!_googenheimModel.HasPickAlreadyBeenRated(_artInfoData.id)) {
            _button.onClick.AddListener(OnCliked);

            _ratingStarIcon.gameObject.SetActive(false);
        } else {
            _ratingStarIcon.gameObject.SetActive(true);
        }
    }

    private void OnCliked() {
        Debug.Log("[BannerRatingInfoView] OnCliked");
        // Listeners are removed first, so a second click on the same banner does nothing.
        _button.onClick.RemoveAllListeners();
        _ratingStarIcon.gameObject.SetActive(true);
        _googenheimModel.AddRatingToPicture(_artInfoData.id);
        // The label is bumped locally rather than re-read from the library.
        _rating++;
        _ratingLabel.text = _rating.ToString();

        var analytic = new FacebookAnalyticEvent(AnalyticNames.GoogenheimRatingClicked, new Dictionary<string, object>());
        Singleton<EventManager>.Instance.TriggerEvent(analytic);
    }
}
