/*
 * Positional map ambience. Awake routes each configured audio source to the audio manager's sfx
 * mixer group and mutes it. Every frame, each source's volume then falls off linearly with its 2D
 * distance from the main camera, reaching zero at the cutoff.
 */
using UnityEngine;

public class MapSfxController : MonoBehaviour {
    [SerializeField]
    private AudioSource[] _audioSources;
    /// <summary>
    /// Cached in Awake, so sources added to the array afterwards are not updated.
    /// </summary>
    private int _audioSourcesLength;

    private const float DISTANCE_CUTOFF = 10f;
    

    private void Awake() {
        // Finds the manager by the GameObject name "AudioManager", so an object with that exact
        // name must exist when this component wakes.
        AudioManager audioManager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
        _audioSourcesLength = _audioSources.Length;

        for ( int i = 0; i < _audioSourcesLength; i++ ) {
            _audioSources[i].outputAudioMixerGroup = audioManager.AudioMixerGroup_sfx;

            _audioSources[i].volume = 0;
        }
    }

    // Update is called once per frame
    void Update() {
        for ( int i = 0; i < _audioSourcesLength; i++ ) {
            SetAudioDependingOnCameraDistance(_audioSources[i]);
        }
    }

    private void SetAudioDependingOnCameraDistance(AudioSource audioSource) {
        // Vector2.Distance ignores z, so only the x/y separation counts.
        float distance = Vector2.Distance(Camera.main.transform.position, audioSource.transform.position);
        if ( distance > DISTANCE_CUTOFF ) {
            audioSource.volume = 0;
        }
        else {
            // Linear falloff: a distance of 4 gives 1 - 4/10 = 0.6, and exactly 10 gives 0.
            audioSource.volume = 1 - (distance / DISTANCE_CUTOFF);
        }  
    }
}
