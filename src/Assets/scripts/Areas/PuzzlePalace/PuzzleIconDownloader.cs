/*
 * Downloads one icon per puzzle name, all requests at once. Each finished request counts toward
 * completion, failed ones included, so the callback given to RunTask fires once every request has
 * ended. A successful download becomes a sprite in iconDictionary keyed by puzzle name, while a
 * failed one leaves no entry. Dispose destroys the sprites and their textures.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A setup task of the puzzle palace: downloads the menu icon of each puzzle from the minigame files
/// ("puzzlepalace/icons/&lt;puzzle&gt;.png"). A puzzle whose icon can't be had keeps its button's own icon.
/// </summary>
public class PuzzleIconDownloader : ITask
{
	private const string ICONS_FOLDER = "puzzlepalace/icons/";
	private const string ICON_EXTENSION = ".png";

	public Dictionary<string, Sprite> iconDictionary { get; private set; }

	private string[] _puzzles;
	private int _iconsLoaded;
	private Action _onComplete;

	public PuzzleIconDownloader(string[] puzzles)
	{
		_puzzles = puzzles;
		iconDictionary = new Dictionary<string, Sprite>();
	}

	public void RunTask(Action onComplete)
	{
		_onComplete = onComplete;
		_iconsLoaded = 0;
		// With no puzzles no request would ever finish, so completion is called at once;
		// GetTaskProgress reports 1 for the same case.
		if (_puzzles.Length == 0)
		{
			_onComplete();
			return;
		}
		for (int i = 0; i < _puzzles.Length; i++)
		{
			DownloadIcon(_puzzles[i]);
		}
	}

	public float GetTaskProgress()
	{
		return _puzzles.Length == 0 ? 1f : (float)_iconsLoaded / _puzzles.Length;
	}

	public void Dispose()
	{
		foreach (Sprite icon in iconDictionary.Values)
		{
			UnityEngine.Object.Destroy(icon.texture);
			UnityEngine.Object.Destroy(icon);
		}
		iconDictionary.Clear();
	}

	void DownloadIcon(string puzzle)
	{
		UnityWebRequest request = UnityWebRequest.Get(string.Format(UrlValues.MINI_GAMES_URL, Application.version, ICONS_FOLDER) + puzzle + ICON_EXTENSION);
		request.SendWebRequest().completed += operation => OnIconDownloaded(request, puzzle);
	}

	void OnIconDownloaded(UnityWebRequest request, string puzzle)
	{
		// LoadImage resizes this 2x2 texture to the picture's size; on failure the texture is
		// destroyed, since no sprite holds it.
		Texture2D texture = new Texture2D(2, 2);
		if (request.result == UnityWebRequest.Result.Success && texture.LoadImage(request.downloadHandler.data))
		{
			texture.name = puzzle;
			iconDictionary[puzzle] = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}
		else
		{
			Debug.LogWarningFormat("[PuzzleIconDownloader] No icon for {0} : {1}", puzzle, request.error);
			UnityEngine.Object.Destroy(texture);
		}
		request.Dispose();

		_iconsLoaded++;
		// For example, with 3 puzzles the third request to finish, in whatever order they end,
		// calls the completion.
		if (_iconsLoaded == _puzzles.Length)
		{
			_onComplete();
		}
	}
}
