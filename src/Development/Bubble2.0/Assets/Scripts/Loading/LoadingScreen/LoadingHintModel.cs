/*
 * Serializable inspector data linking a scene name to its hint bundle, sprite and number of text
 * variations.
 */
using System;
using UnityEngine;

[Serializable]
public class LoadingHintModel
{
    public string sceneName;
    public string bundleName;
    public string spriteName;
    public int hintsVariationAmount;
}
