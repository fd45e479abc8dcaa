/*
 * Runs the tree minigame as an area. Standalone setup loads persisted data under its own name,
 * SetupArea wires the back button, and HandleLoadComplete hands the game model and a back-button
 * toggle to the minigame and starts the music. DisposeArea undoes the back registration and
 * destroys the object. A back press returns to the Treehouse map only while the button is active.
 */
using UnityEngine;

public class TwistmasTreeGameController : AbstractMinigameInterface
{
	[SerializeField] private TwistmasTreeMiniGame _minigame;
	[SerializeField]private UnityEngine.UI.Button _backButton;
	[SerializeField] private AudioClip _bgmSound;

	private bool _isBackButtonActivated;

	public override void SetupStandaloneParams()
	{
		// Standalone runs initialise persistence under "tree-standalone" and load it before the
		// area is set up.
		PersistanceSystem.Init("tree-standalone");
		PersistanceSystem.LoadAllData();
	}

	public override void SetupArea()
	{
		BackButtonManager.Instance.AddReceiver(OnBackPressed);
		_backButton.onClick.AddListener(OnBackPressed);
		_isBackButtonActivated = true;
		base.SetupArea();
	}
	public override void StartArea()
	{
	}

	public override void HandleLoadComplete()
	{
		Debug.Log("[TwistmasTreeGameController]  load complete");
		// The minigame gets ActivateBackButton so it can hide and block the back button during
		// play.
		_minigame.Setup(_gameModel, ActivateBackButton);
		// play BGM
		Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _bgmSound, 0.2f));
	}

	public override void DisposeArea()
	{
		// unsubscribe from global events
		BackButtonManager.Instance.RemoveReceiver(OnBackPressed);
		_minigame.Dispose();
		base.DisposeArea();
		Destroy(base.gameObject);
	}
	private void ActivateBackButton(bool value)
	{
		Debug.Log("[TwistmasTreeGameController] ActivateBackButton ");
		_backButton.gameObject.SetActive(value);
		_isBackButtonActivated = value;
	}
	private void OnBackPressed()
	{
		// While the button is deactivated, presses from both the hardware back receiver and the UI
		// button are ignored.
		if (_isBackButtonActivated)
		{
			Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("Treehouse", new object[] { null, "Map" }));
		}
	}

}
