/*
 * Makes super moshling eggs need a set number of taps to crack and swaps the crack sprite to a
 * mask material on each crack step.
 */
using System;
using UnityEngine;

public class SuperMoshlingEggHatchController : EggHatchController
{
    [SerializeField]
    private Material _eggMaskMaterial;

    public void Setup(Action onCrackingComplete, MoshlingInfo moshlingInEgg, string layerName, int tapsToCrack)
    {
        Setup(onCrackingComplete, moshlingInEgg, layerName);
        this._tapsToCrack = tapsToCrack;
    }

    public override void HandleCracking(Vector3 worldMousePos)
    {
        base.HandleCracking(worldMousePos);

        this._eggCrackSpriteRenderer.material = _eggMaskMaterial;
    }
}
