/*
 * Handles one dirt spot in a room. It either picks a random sprite or restores one from a string
 * holding a sprite index and local x and y. Clicking it while it is visible plays a smoke puff and
 * a sound and hides the image. Half a second later it notifies the room view, sends a tutorial
 * event and destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Globalization;

public class TreehouseDirt : MonoBehaviour
{
	[SerializeField] private Image _dirt;
	[SerializeField] private BakedAnim _smokePuff;
	[SerializeField] private AudioClip _dirtRemovedSound;

	private Sprite[] _sprites;
	private int _spriteIndex;
	private TreehouseRoomView _treehouseRoomView;

	public void Setup(TreehouseRoomView treehouseRoomView, Sprite[] sprites)
	{
		_treehouseRoomView = treehouseRoomView;
		_sprites = sprites;

		_spriteIndex = Random.Range(0, _sprites.Length);
		_dirt.sprite = _sprites[_spriteIndex];
	}

	public void Load(string serializedData, TreehouseRoomView treehouseRoomView)
	{
		_treehouseRoomView = treehouseRoomView;

		string[] data = serializedData.Split('@');

		_spriteIndex = System.Int32.Parse(data[0]);

		NumberFormatInfo info = new NumberFormatInfo();
        info.NegativeSign = "-";
		Vector3 pos = new Vector3(
			float.Parse(data[1], info), 
			float.Parse(data[2],  info),
			0);

		_dirt.sprite = _sprites[_spriteIndex];
		transform.localPosition = pos;
	}

	public string serialize()
	{
		// Argument 0 is the separator, so the output is index@x@y in invariant culture, the format
		// Load splits.
		return string.Format(CultureInfo.InvariantCulture, "{1}{0}{2}{0}{3}", "@", _spriteIndex, transform.localPosition.x, transform.localPosition.y);
	}

	private void Update()
	{
		// Checking _dirt.enabled stops a second click during the half-second wait from starting
		// another removal.
		if (_dirt.enabled && Input.GetMouseButtonDown(0) && AppUtils.IsPositionOverTarget(Input.mousePosition, gameObject))
		{
			_smokePuff.Play();
			_dirt.enabled = false;
			Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.VOICE_OVER, _dirtRemovedSound, 1.0f));
			StartCoroutine(WaitForDestroy());
		}
	}

	private IEnumerator WaitForDestroy()
	{
		yield return new WaitForSeconds(.5f);
		RemoveDirt();
	}

	private void RemoveDirt()
	{
		_treehouseRoomView.OnDirtDestroy(this);
		Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_treehouse_poop"));
		Destroy(gameObject);
	}
}
