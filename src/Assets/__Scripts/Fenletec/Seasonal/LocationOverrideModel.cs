/*
 * The constructor reads the scene name and turns each listed object's hex colour into a Color
 * keyed by object name; ApplyOverrides later finds each name among active objects and sets that
 * colour.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

namespace Seasonal {
    /// <summary>
    /// The colour tweaks a seasonal event makes to a location, from its event config:
    /// { "scene": "Map", "objects": [ { "name": "MapBackground", "color": "#RRGGBB" or "#RRGGBBAA" } ] }.
    /// Each named object of the open scene takes the colour on its sprite renderer or its UI graphic.
    /// </summary>
    public class LocationOverrideModel
    {
        public readonly string sceneName;
        private Dictionary<string, Color> _colorOverrides = new Dictionary<string, Color>();

        public LocationOverrideModel(JSONNode overrideNode)
        {
            sceneName = overrideNode["scene"].Value;
            JSONArray objects = overrideNode["objects"].AsArray;
            for (int i = 0; i < objects.Count; i++) {
                // A repeated name keeps the colour listed last, because the indexer overwrites; a
                // malformed colour throws here and stops construction.
                _colorOverrides[objects[i]["name"].Value] = ParseColor(objects[i]["color"].Value);
            }
        }

        public void ApplyOverrides()
        {
            foreach (KeyValuePair<string, Color> colorOverride in _colorOverrides) {
                // GameObject.Find searches only active objects in the loaded scenes and takes the
                // first one with that name.
                GameObject target = GameObject.Find(colorOverride.Key);
                if (target == null) {
                    Debug.LogWarningFormat("[LocationOverrideModel] {0} : no object named {1}", sceneName, colorOverride.Key);
                    continue;
                }

                // Both components are tried, so an object carrying either or both of them takes
                // the colour.
                SpriteRenderer spriteRenderer = target.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null) {
                    spriteRenderer.color = colorOverride.Value;
                }
                Graphic graphic = target.GetComponent<Graphic>();
                if (graphic != null) {
                    graphic.color = colorOverride.Value;
                }
            }
        }

        private static Color ParseColor(string hexColor)
        {
            string hex = hexColor.TrimStart('#');
            // Only leading '#' characters are trimmed; the length is checked here, and bad digits
            // are left to int.Parse, which throws FormatException.
            if (hex.Length != 6 && hex.Length != 8) {
                throw new FormatException(string.Format("Location override colour '{0}' is not #RRGGBB or #RRGGBBAA", hexColor));
            }
            float r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber) / 255f;
            float g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber) / 255f;
            float b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber) / 255f;
            // Example: "#FF8000" gives (1, 0.502, 0, 1); with eight digits the last pair sets
            // alpha, so "80" gives 0.502.
            float a = hex.Length == 8 ? int.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) / 255f : 1f;
            return new Color(r, g, b, a);
        }
    }
}
