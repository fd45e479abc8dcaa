/*
 * Every 2D collision with the lights fires the animator's "hit" trigger and plays a random
 * light-hit sound.
 */
using UnityEngine;

public class TwistmasTreeLights : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private TwistmasTreeGameSoundController _twistmasTreeGameSoundController;

    void OnCollisionEnter2D(Collision2D coll)
    {
           _animator.SetTrigger("hit");
        _twistmasTreeGameSoundController.playHitLightSound();
    }
}
