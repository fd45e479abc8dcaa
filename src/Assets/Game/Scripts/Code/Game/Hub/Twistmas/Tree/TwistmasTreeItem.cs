/*
 * Shows the decorated holiday tree and opens its play area on tap. Init clears every bauble slot,
 * then fills slots from the persisted decorations, where each key is a slot index and each value
 * an item ID. GetBauble matches that ID against a numeric suffix on each sprite name. Clicking
 * raises an analytics event and a load event for the tree play area.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TwistmasTreeItem : MonoBehaviour
{
	[SerializeField] private Button _button = null;
	[SerializeField] private SpriteRenderer[] _baubleTargets = null;
	[SerializeField] private Sprite[] _baubleSprites = null;

	public void Init()
	{
		Debug.Log("[TwistmasTreeItem] Init");
		CleanBaubleOnTree();
		LoadBaubles();

		_button.onClick.AddListener(OnTreeClicked);
	}

	private void CleanBaubleOnTree()
	{
		for (int i = 0; i < _baubleTargets.Length; i++)
			_baubleTargets[i].sprite = null;
	}

	private void LoadBaubles()
	{
		Dictionary<string, string> decorationsAsDictionary = TwistmasTreePersistance.DecorationsAsDictionary();

		foreach (string key in decorationsAsDictionary.Keys)
			_baubleTargets[int.Parse(key)].sprite = GetBauble(int.Parse(decorationsAsDictionary[key]));
	}

	private Sprite GetBauble(int itemID)
	{
		// The suffix is the last three characters of the first sprite's name, and that start index
		// is reused for every name. For a ten-character first name it starts at index 7, so a name
		// ending "012" matches item 12.
		int prefabLength = _baubleSprites[0].name.Length - 3;
		for (int i = 0; i < _baubleSprites.Length; i++) {
			if (int.Parse(_baubleSprites[i].name.Substring(prefabLength)) == itemID)
				return _baubleSprites[i];
		}

		// Unmatched IDs fall back to the first sprite.
		return _baubleSprites[0];
	}

	private void OnTreeClicked()
	{
		Debug.Log("[TwistmasTreeItem] OnTreeClicked");
		LoadTwistmasTreeGame();
	}

	private void LoadTwistmasTreeGame()
	{
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.TwistmasTreeGameLoaded, new Dictionary<string, object>(), null));
		Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("TwistmasTree", new object[]
		{
			null,
			"Treehouse"
		}));
	}
		
	private void OnDestroy()
	{
		Debug.Log("[TwistmasTreeItem] OnDestroy");
		_button.onClick.RemoveAllListeners();
	}
}
