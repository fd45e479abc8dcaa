/*
 * Plays a randomly picked clip from one of two arrays, for hits on lights and on baubles.
 */
using UnityEngine;

public class TwistmasTreeGameSoundController : MonoBehaviour
{
    [SerializeField] private AudioClip[] _hitLightSound;
    [SerializeField] private AudioClip[] _hitBaubleSound;

    public void playHitLightSound()
    {
        // Random.Range with int bounds excludes the upper bound, so any index from 0 to Length − 1
        // can be picked.
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _hitLightSound[Random.Range(0, _hitLightSound.Length)], 1f));
    }

    public void playHitBaubleSound()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _hitBaubleSound[Random.Range(0, _hitBaubleSound.Length)], 1f));

    }
}
