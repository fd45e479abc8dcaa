/*
 * Parse turns the config text into a TutorialCollection. ParseStep builds one TutorialStep from
 * each step object, and ParseImage and ParseRect read its image and rect parts. A config that is
 * empty or has no tutorials list is logged as an error and gives an empty collection rather than
 * throwing.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace Tutorials
{
	// Reads the "tutorials" config:
	// { "tutorials": [ { "id": "tutorial_x", "repeatable": false, "steps": [ {
	//     "highlight": { "target": "GameObjectName" },                 dims the screen around the object's BoxCollider2D
	//     "image": { "rect": {"x","y","w","h"}, "rotation": 0, "transition": {"x","y"} },   also "customImage"
	//     "text": { "message": "localization_key", "rect": {"x","y","w","h"} },
	//     "sound": "bundle#clip", "gaf": true, "animate": "GameObjectName",
	//     "duration": 4.0, "interruptable": true, "forceSubtitles": false, "optional": false } ] } ] }
	// rects are anchors in viewport units, as TutorialView.ExportCurrentStep writes them
	public class TutorialParser
	{
		public static TutorialCollection Parse(string rawTutorialsJson)
		{
			TutorialCollection tutorials = new TutorialCollection();
			if (string.IsNullOrEmpty(rawTutorialsJson))
			{
				Debug.LogError("[TutorialParser] No tutorials config");
				return tutorials;
			}

			JSONArray tutorialsJson = JSON.Parse(rawTutorialsJson)["tutorials"].AsArray;
			if (tutorialsJson == null)
			{
				Debug.LogError("[TutorialParser] The tutorials config has no tutorials list");
				return tutorials;
			}

			for (int i = 0; i < tutorialsJson.Count; i++)
			{
				JSONNode tutorialJson = tutorialsJson[i];
				string tutorialName = tutorialJson["id"].Value;

				List<TutorialStep> steps = new List<TutorialStep>();
				// A tutorial with no steps array gets an empty list and is then skipped below.
				JSONArray stepsJson = tutorialJson["steps"].AsArray;
				if (stepsJson != null)
				{
					// Steps keep their config order, the order the controller shows them in.
					for (int j = 0; j < stepsJson.Count; j++)
					{
						steps.Add(ParseStep(stepsJson[j]));
					}
				}

				if (string.IsNullOrEmpty(tutorialName) || steps.Count == 0)
				{
					Debug.LogWarning("[TutorialParser] Tutorial " + i + " '" + tutorialName + "' has no id or no steps, skipped");
					continue;
				}

				// AddTutorial replaces an earlier tutorial with the same id, so the last one in
				// the config wins; a missing repeatable reads as false.
				tutorials.AddTutorial(new Tutorial(tutorialName, tutorialJson["repeatable"].AsBool, steps));
			}

			Debug.Log("[TutorialParser] Parsed " + tutorials.Count + " tutorials");
			return tutorials;
		}

		private static TutorialStep ParseStep(JSONNode stepJson)
		{
			string highlightTarget = null;
			// Sections the step doesn't have stay null, which the step's Has checks read as
			// absent.
			if (stepJson["highlight"] != null)
			{
				highlightTarget = stepJson["highlight"]["target"].Value;
			}

			TutorialText text = null;
			if (stepJson["text"] != null)
			{
				text = new TutorialText(stepJson["text"]["message"].Value, ParseRect(stepJson["text"]["rect"]));
			}

			// A missing duration reads as 0, which TutorialStep treats as no timed progression;
			// missing flags read as false.
			return new TutorialStep(
				highlightTarget,
				ParseImage(stepJson["image"]),
				ParseImage(stepJson["customImage"]),
				text,
				stepJson["sound"] != null ? stepJson["sound"].Value : null,
				stepJson["gaf"].AsBool,
				stepJson["animate"] != null ? stepJson["animate"].Value : null,
				stepJson["duration"].AsFloat,
				stepJson["interruptable"].AsBool,
				stepJson["forceSubtitles"].AsBool,
				stepJson["optional"].AsBool);
		}

		private static TutorialImage ParseImage(JSONNode imageJson)
		{
			if (imageJson == null)
			{
				return null;
			}

			Vector2 transition = Vector2.zero;
			if (imageJson["transition"] != null)
			{
				transition = new Vector2(imageJson["transition"]["x"].AsFloat, imageJson["transition"]["y"].AsFloat);
			}

			return new TutorialImage(ParseRect(imageJson["rect"]), imageJson["rotation"].AsFloat, transition);
		}

		private static Rect ParseRect(JSONNode rectJson)
		{
			// Each missing field reads as 0, so a section without a rect gets a Rect at the origin
			// with no size.
			return new Rect(rectJson["x"].AsFloat, rectJson["y"].AsFloat, rectJson["w"].AsFloat, rectJson["h"].AsFloat);
		}
	}
}
