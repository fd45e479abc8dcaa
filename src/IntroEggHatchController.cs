/*
 * Egg hatch controller used in the new-user intro. It overrides the tap count needed to crack,
 * reports completion with itself as the argument, and turns off the base class's tutorial hooks.
 * It also exposes a transform for egg spawn points.
 */
using System;
using UnityEngine;

public class IntroEggHatchController : EggHatchController
{
    [SerializeField]
    private Transform                       _eggSpawnPoints;

    private Action<IntroEggHatchController> _onCrackingComplete;

    public Transform EggSpawnPoints
    {
        get{ return _eggSpawnPoints; }
    }

    public void Setup(Action<IntroEggHatchController> onCrackingComplete, MoshlingInfo moshlingInEgg, string layerName, int tapsAmountOverride)
    {                
        _tapsToCrack = tapsAmountOverride;
        _onCrackingComplete = onCrackingComplete;
        // Wraps completion in a parameterless action for the base Setup; OnCompleteAction then
        // passes this instance to the stored callback.
        Setup(new Action(OnCompleteAction), moshlingInEgg, layerName);
    }

    protected override void WhoIsInsideTutorial()
    {
        //NOOP
    }

    protected override void ClearRepeatingTutorial()
    {
        //NOOP
    }

    private void OnCompleteAction()
    {
        _onCrackingComplete(this);
    }
}
