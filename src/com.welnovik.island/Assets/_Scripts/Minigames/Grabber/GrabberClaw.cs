/*
 * Claw that collects whatever its trigger touches during a grab and resolves the catch at the top.
 * PlayGrabAnimation marks it busy and starts the animation, and OnTriggerEnter2D attaches caught
 * prizes. ClawReachedTop then opens each prize, awards an egg if that prize carries one, and
 * destroys it. Setup must run first, because it creates the catch list and takes the game's egg
 * prize list by reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GrabberClaw : MonoBehaviour
{
    public bool IsBusy { get; private set; }
    
    [SerializeField] private Animator _animator;
    [SerializeField] AudioClip _emptyEggSound;
    [SerializeField] EmptyBallBakedAnim _emptyPrizeAnimation;
    [SerializeField] private GameObject _eggHolder;

    private GrabberMiniGame _game;
    private List<GameObject> _caughtPrizes;
    private List<GameObject> _prizesWithEgg;

    public void SetPrizeSpriteIndex()
    {
    }

    public void Setup(GrabberMiniGame game)
    {
        _caughtPrizes = new List<GameObject>();
        _game = game;
        _prizesWithEgg = _game.GetEggPrizes();
        IsBusy = false;
    }

    void OnTriggerEnter2D(Collider2D coll) {
        // Every touching collider is recorded, but only bodies with a Rigidbody2D are made
        // kinematic and parented so they rise with the claw.
        GameObject caughtPrize = coll.gameObject;
        _caughtPrizes.Add(caughtPrize);
        if(caughtPrize.GetComponent<Rigidbody2D>() != null)
        {
            caughtPrize.GetComponent<Rigidbody2D>().isKinematic = true;    
            caughtPrize.transform.parent = this.transform;
        }
    }

    public void ClawReachedTop()
    {
        IsBusy = false;
        foreach(GameObject prize in _caughtPrizes)
        {
            bool containsEgg = _prizesWithEgg.Contains(prize);

            StartCoroutine(PlayPrizeOpenSound());
            _emptyPrizeAnimation.gameObject.SetActive(true);
            // The prize name holds its prefab index, set when prizes are spawned, and that index
            // is read here as the ball colour.
            _emptyPrizeAnimation.PlayOpenBall(int.Parse(prize.name));
            if (containsEgg)
            {
                _eggHolder.SetActive(true);
                // The index in the egg list is 0 or 1, matching the order in which the eggs were
                // given to the game.
                _game.AwardEgg(_prizesWithEgg.IndexOf(prize), _eggHolder);
                StartCoroutine(HidePrize());
            }

            Destroy(prize);
        }
        _caughtPrizes = new List<GameObject>();
    }

    private IEnumerator HidePrize()
    {
        yield return new WaitForSeconds(1);
        _eggHolder.SetActive(false);
    }

    public void PlayGrabAnimation()
    {
        IsBusy = true;
        _animator.SetTrigger("Grab");
    }

    private IEnumerator PlayPrizeOpenSound()
    {
        yield return new WaitForSeconds(0.4f);
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _emptyEggSound, 0.6f));
    }
}
