/*
 * Counts bubbles popped by the sponge's trigger collider and calls the Setup callback once the
 * target count is reached, then sets the count back to zero for the next run. Each touched bubble
 * with an Animator gets its pop trigger and a random pop sound.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreehouseCleaningSponge : MonoBehaviour
{
	[SerializeField] List<AudioClip> _audioClips;
	
	private System.Action _onComplete;
	private int _bubblesToFinish;
	private int _bubblesPopped;

	public void Setup(int bubblesToFinish, System.Action onComplete)
	{
		_onComplete = onComplete;
		_bubblesToFinish = bubblesToFinish;
	}

	public void PlayPopAudio()
	{
		var clip = _audioClips[Random.Range(0, _audioClips.Count)];
		Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, clip, 1.0f));
	}

	void OnTriggerEnter2D(Collider2D other)
    {
        Animator anim = other.gameObject.GetComponent<Animator>();
        if (anim != null)
        {
			var reciever = other.gameObject.GetComponent<AnimationEventReciever>();
			if(reciever != null)
			{
				// A bubble is hidden and counted only when its animation raises "Popped", not on
				// contact, and its listeners are cleared before counting.
				reciever.AddEventListener("Popped", () => 
				{
					reciever.RemoveAllListeners();
					other.gameObject.SetActive(false);

					_bubblesPopped++;
					if(_bubblesPopped >= _bubblesToFinish)
					{
						_bubblesPopped = 0;
						_onComplete();
					}
				});
			}
            anim.SetTrigger("pop");
			PlayPopAudio();
        }
    }
}
