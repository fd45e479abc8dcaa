using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Shown between the menu and a round: loads the pictures of the round's questions (downloaded from the minigame
/// files, or taken from the puzzle palace bundle for "internal:" ones), then offers the play button.
/// Every picture question gets a sprite, which QuestionController.Dispose destroys after the round.
/// </summary>
public class PuzzlePalaceLoadingView : MonoBehaviour
{
	private const string PUZZLE_PALACE_BUNDLE = "shared_puzzlepalace";
	private const string PUZZLE_IMAGES_FOLDER = "puzzlepalace/";

	[SerializeField] private Text _titleLabel;
	[SerializeField] private Image _progressBar;
	[SerializeField] private Button _playButton;

	private Action _onReady;
	private int _imagesToLoad;
	private int _imagesLoaded;

	public void Load(QuestionController questionController, Action onReady, string puzzleType)
	{
		_onReady = onReady;
		_titleLabel.text = LocalizationManager.GetText(string.Format("ui_puzzle_palace_puzzle_{0}", puzzleType.ToLower())).ToUpper();
		_playButton.onClick.RemoveAllListeners();
		_playButton.onClick.AddListener(OnPlayPressed);
		_playButton.gameObject.SetActive(false);
		gameObject.SetActive(true);

		_imagesToLoad = 0;
		_imagesLoaded = 0;
		List<PuzzleQuestion> questions = questionController.GetQuestions();
		for (int i = 0; i < questions.Count; i++)
		{
			if (!questions[i].hasImage || questions[i].sprite != null)
			{
				continue;
			}
			if (questions[i].IsInternalImage())
			{
				questions[i].sprite = Singleton<AssetBundleLibrary>.Instance.LoadSprite(AssetBundleType.SCENES, PUZZLE_PALACE_BUNDLE, questions[i].GetInternalImageUrl());
			}
			else
			{
				_imagesToLoad++;
				StartCoroutine(DownloadImage(questions[i]));
			}
		}
		UpdateProgress();
	}

	public void Hide()
	{
		StopAllCoroutines();
		_playButton.onClick.RemoveAllListeners();
		gameObject.SetActive(false);
	}

	IEnumerator DownloadImage(PuzzleQuestion question)
	{
		string url = string.Format(UrlValues.MINI_GAMES_URL, Application.version, PUZZLE_IMAGES_FOLDER) + question.GetRemoteImageUrl();
		using (UnityWebRequest request = UnityWebRequest.Get(url))
		{
			yield return request.SendWebRequest();

			// A picture that can't be had is left blank, as a missing bundle asset is (AssetBundleLibrary.LoadSprite)
			Texture2D texture = new Texture2D(2, 2);
			if (request.result != UnityWebRequest.Result.Success || !texture.LoadImage(request.downloadHandler.data))
			{
				Debug.LogErrorFormat("[PuzzlePalaceLoadingView] Could not load the picture {0} : {1}", url, request.error);
			}
			texture.name = question.fileName;
			question.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}
		_imagesLoaded++;
		UpdateProgress();
	}

	void UpdateProgress()
	{
		_progressBar.fillAmount = _imagesToLoad == 0 ? 1f : (float)_imagesLoaded / _imagesToLoad;
		if (_imagesLoaded == _imagesToLoad)
		{
			_playButton.gameObject.SetActive(true);
		}
	}

	void OnPlayPressed()
	{
		_onReady();
	}
}
