/*
 * Result popup shown after each potion attempt. Setup wires the continue button and starts the
 * popup hidden. Show fills the name, description and image from the item, raises an award event
 * and starts the result animation. Pressing continue hides the popup and passes the caller a flag
 * that is true only when the shown item was a potion.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PotionCompleteView : MonoBehaviour
{
	[Header("Recipe Result")]
	[SerializeField] private Text _recipeNameLabel;
	[SerializeField] private Text _recipeDescriptionLabel;
	[SerializeField] private Image _recipeImage;
	[SerializeField] private Button _continueBtn;
	[SerializeField] private Animator _resultAnimator;

	private Action<bool> _onClosePopUp;
	private bool _showBookAfterClose;

	public void Setup(Action<bool> onClosePopUp)
	{
		_onClosePopUp = onClosePopUp;
		// Each Setup call adds another listener, so Setup is meant to run once; OnDestroy removes
		// all listeners.
		_continueBtn.onClick.AddListener(OnContinuePressed);

		gameObject.SetActive(false);
	}

	public void Show(ItemModel itemObtained)
	{
		ShowObtainedItem(itemObtained);
		gameObject.SetActive(true);
		// The award event is raised for failed attempts too, since the fail item also comes
		// through Show.
		EventManager.Instance.TriggerEvent(new AwardItemEvent(itemObtained.type, itemObtained.itemID));

		_resultAnimator.SetBool("ShowResults", true);
	}

	private void Hide()
	{
		gameObject.SetActive(false);
		_resultAnimator.SetBool("ShowResults", false);
	}

	private void OnContinuePressed()
	{
		Hide();
		// The flag was set by ShowObtainedItem during the last Show, so it describes the item just
		// closed.
		_onClosePopUp(_showBookAfterClose);
	}

	private void ShowObtainedItem(ItemModel itemObtained)
	{
		if (itemObtained.type == ItemType.POTION)
		{
			_showBookAfterClose = true;
			// Keys use the item ID padded to two digits, e.g. ID 7 gives "potion_description_07"
			// and "room_potion_07".
			_recipeDescriptionLabel.text = LocalizationManager.GetText(string.Format("potion_description_{0:D2}", itemObtained.itemID));
			_recipeNameLabel.text = LocalizationManager.GetText(string.Format("room_potion_{0:D2}", itemObtained.itemID));
			// The result tutorial gets the potion ID as its parameter; when it ends, it raises the
			// follow-up tutorial about the new potion.
			EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_potioncomotion_potion_creation_result",
				new Tutorials.TutorialParamsGenerator(() => { return new object[] { itemObtained.itemID }; }),
				() => { EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_potioncomotion_new_potion_added")); }));
		}
		else
		{
			_showBookAfterClose = false;
			// Non-potion results have no description, so the label is cleared rather than left
			// showing the previous potion's text.
			_recipeDescriptionLabel.text = "";
			_recipeNameLabel.text = LocalizationManager.GetText(string.Format("room_food_{0:D2}", itemObtained.itemID));
			EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_potioncommotion_potion_creation_failed"));
		}

		_recipeImage.sprite = ItemLoader.GetSprite(itemObtained.GetSpriteFilePath());
	}

	private void OnDestroy()
	{
		_continueBtn.onClick.RemoveAllListeners();
	}
}
