/*
 * Fills the artist banner under a gallery painting. It hides itself when the art has no moshling
 * code. Otherwise it shows seed sprites decoded from the code, the localized "by" name in upper
 * case and, when a rating view is assigned, the rating.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BannerArtistInfoView : MonoBehaviour {
    [SerializeField] private BannerRatingInfoView _bannerRatingInfoView;
    [SerializeField] private TextMeshProUGUI _moshlingNameLabel;
    [SerializeField] private Image[] _seedArray;

    public void InitInfo(ArtInfoData artInfoData, SpriteSeedModel spriteSeedModel, GoogenheimModel googenheimModel) {
        if (String.IsNullOrEmpty(artInfoData.moshlingCode)) {
            gameObject.SetActive(false);
        } else {
            SetCodeDetails(artInfoData.moshlingCode, spriteSeedModel);
            SetName(artInfoData.moshlingName);
            SetRating(artInfoData, googenheimModel);
        }
    }

    private void SetCodeDetails(string code, SpriteSeedModel spriteSeedModel) {
        // Each character becomes a digit by subtracting '0', so "302" gives [3, 0, 2]; each digit
        // indexes seedSprites. The code needs at least as many characters as there are seed
        // images.
        int[] seedArrayIDsFromCode = code.Select(o => o - '0').ToArray();

        for (int i = 0; i < _seedArray.Length; ++i) {
            _seedArray[i].sprite = spriteSeedModel.seedSprites[seedArrayIDsFromCode[i]];
        }
    }

    private void SetName(string name) {
        _moshlingNameLabel.text = LocalizationManager.GetText("googenheim_gallery_by") + name.ToUpper();
    }

    private void SetRating(ArtInfoData artInfoData, GoogenheimModel googenheimModel) {
        if (_bannerRatingInfoView != null) {
            _bannerRatingInfoView.SetRating(artInfoData, googenheimModel);
        }
    }
}
