/*
 * Turns the seasons manifest JSON into SeasonalEventConfig entries, one for each element of its
 * "seasons" array, in the same order. Each start and end value gets the current local year
 * appended and is parsed with the invariant culture, so every window falls in the year the parse
 * runs.
 */
using System;
using System.Globalization;
using UnityEngine;
using SimpleJSON;

namespace Seasonal {
    /// <summary>
    /// Immutable record of one season's id and its date window.
    /// </summary>
    public class SeasonalEventConfig
    {
        public readonly string id;
        public readonly DateTime startDate;
        public readonly DateTime endDate;

        public SeasonalEventConfig(string id, DateTime startDate, DateTime endDate)
        {
            this.id = id;
            this.startDate = startDate;
            this.endDate = endDate;
        }
    }

    public class SeasonalEventManifestParser
    {
        public static SeasonalEventConfig[] Parse(string rawString)
        {
            JSONNode node = JSON.Parse(rawString);
            JSONArray seasons = node["seasons"].AsArray;

            SeasonalEventConfig[] returnValue = new SeasonalEventConfig[seasons.Count];
            for (int i = 0; i < seasons.Count; i++) {
                string id = seasons[i]["id"].Value;
                Debug.LogError("[SeasonalEventManifestParser] " + id);
                int currentYear = DateTime.Now.Year;
                // The value is expected to be month and day; "/" and the year are appended, and
                // the invariant culture reads the result month first.
                DateTime startDate = DateTime.Parse(string.Format("{0}/{1}", seasons[i]["start"].Value, currentYear), CultureInfo.InvariantCulture);
                DateTime endDate = DateTime.Parse(string.Format("{0}/{1}", seasons[i]["end"].Value, currentYear), CultureInfo.InvariantCulture);

                Debug.LogWarning("[SeasonalEventManifestParser] startDate : " + startDate);
                Debug.LogWarning("[SeasonalEventManifestParser] endDate : " + endDate);

                returnValue[i] = new SeasonalEventConfig(id, startDate, endDate);
            }
            return returnValue;
        }
    }
}
