/*
 * Routes four tutorial event names to the tutorial controller: request, clear, force end and stop
 * repeating. On construction it initialises the controller with the game canvas and with tutorials
 * parsed from the "tutorials" config text, then marks the saved tutorials as completed.
 */
using UnityEngine;
using System.Collections.Generic;
using Tutorials;

public class TutorialEventListener : IEventListener
{
    private TutorialController _tutorialController;

    public TutorialEventListener(TutorialController tutorialController, Canvas gameCanvas)
    {
        _tutorialController = tutorialController;
        TutorialCollection tutorials =
            TutorialParser.Parse(
                Singleton<AssetBundleLibrary>.Instance.GetConfigText("tutorials")
            );
        tutorialController.Initialise(tutorials, gameCanvas, OnTutorialStarted, OnTutorialProgressed);
        // Seen tutorials are persisted as one comma-separated string, which is split here into an
        // ID list; for example, "a,b" gives a and b.
        tutorialController.SetCompletedTutorials(
            new List<string>(PersistanceSystem.GetValueFor(PersistanceKey.TUTORIALS_SEEN).Split(','))
        );
    }

    public bool HandleEvent(IEvent evt)
    {
        switch(evt.GetName())
        {
            case TutorialEvent.NAME:
            {
                TutorialEvent tutorialEvent = evt as TutorialEvent;
                // The event's own forceShow flag is passed on, while the second argument is fixed
                // to false.
                _tutorialController.RequestTutorial(tutorialEvent.Request, false, tutorialEvent.forceShow);
                break;
            }
            case ClearTutorialEvent.NAME:
                _tutorialController.ClearActiveTutorials();
                break;
            case EndTutorialEvent.NAME:
                _tutorialController.ForceEndTutorial();
                break;
            case EndCurrentRepeatingTutorialEvent.NAME:
                _tutorialController.StopTutorialRepeating();
                break;
        }
        // Returns true even for names the switch does not match.
        return true;
    }

    private void OnTutorialStarted(Tutorial tutorial)
    {
     
    }

    private void OnTutorialProgressed(Tutorial tutorial)
    {

    }
}
