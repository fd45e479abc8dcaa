/*
 * Defines an asset that stores a list of BundlesDependencies entries and can be created from
 * Unity's create menu.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SceneBundlesDependencies", menuName = "SceneBundlesDependencies", order = 1)]
public class SceneBundlesDependencies : ScriptableObject
{
    public List<BundlesDependencies> scenesList;
}
