using System;
using System.Collections.Generic;

/// <summary>
/// The scene bundles a scene needs loaded before it opens.
/// </summary>
[Serializable]
public class BundlesDependencies
{
    public string sceneName;
    public List<string> bundlesList = new List<string>();
}
