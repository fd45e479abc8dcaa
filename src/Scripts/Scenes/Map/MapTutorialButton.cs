/*
 * Map button whose click raises a tutorial event named after the chosen tutorial, with no online
 * or cache check.
 */
using UnityEngine;
using UnityEngine.UI;
using Tutorials;

public class MapTutorialButton : MapButton
{
    [SerializeField] private TutorialName _tutorialName = TutorialName.tutorial_arcade_exit;

    public void AddListener()
    {
        this._button.onClick.AddListener(() =>
        {
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent(_tutorialName.ToString()));
        });
    }
}
