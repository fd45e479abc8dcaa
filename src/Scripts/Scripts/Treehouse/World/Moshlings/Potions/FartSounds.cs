/*
 * Loads the clips fart1 to fart5 on Awake and plays a random one as a sound effect on request.
 */
using UnityEngine;

public class FartSounds : MonoBehaviour
{
    private AudioClip[] _fartClips;
    private const int NO_OF_CLIPS = 5;

    private void Awake()
    {
        _fartClips = new AudioClip[NO_OF_CLIPS];
        
        for (int i = 0; i < _fartClips.Length; i++)
        {
            string fartName = "fart" + (i+1);
            _fartClips[i] = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES, "shared_treehouse", fartName);
        }
    }

    public void PLayFartSound()
    {
        if (_fartClips != null)
        {
            // The int overload of Random.Range excludes the maximum, giving indices 0 to 4.
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _fartClips[Random.Range(0, _fartClips.Length)], 1));
        }
    }
}
