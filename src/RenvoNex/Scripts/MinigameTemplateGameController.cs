/*
 * A template minigame controller that calls HandleSetupComplete as soon as setup starts. It routes
 * both its exit button and the device back button to ShowSettings.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MinigameTemplateGameController : AbstractMinigameInterface
{
	[Header("UI")]
	[SerializeField]
	Button _exitButton;

	public override void SetupStandaloneParams()
	{
		Debug.Log("SetupStandaloneParams");		
	}

	public override void SetupArea()
	{
		Debug.Log("SetupArea");
		HandleSetupComplete();
	}

	public override void StartArea()
	{
		_exitButton.onClick.AddListener(ShowSettings);
		BackButtonManager.Instance.AddReceiver(ShowSettings);
		Debug.Log("StartArea");
	}

	public override void DisposeArea()
	{
		// Unregisters from BackButtonManager before base cleanup and destroying the object, so the
		// back button stops calling into it.
		BackButtonManager.Instance.RemoveReceiver(ShowSettings);
		base.DisposeArea();
		Destroy(gameObject);
	}

	public override void UpdateArea()
	{
		
	}
}
