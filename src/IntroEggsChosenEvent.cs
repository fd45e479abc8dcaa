/*
 * Event carrying the egg objects the player picked. The parameterless constructor leaves
 * chosenEggs null.
 */
using UnityEngine;
using System.Collections.Generic;

public class IntroEggsChosenEvent : IEvent
{
    public const string NAME = "EggsChosen";

    public readonly List<GameObject> chosenEggs;
    
    public IntroEggsChosenEvent(List<GameObject> eggGameObjects)
    {
        chosenEggs = eggGameObjects;
    }

    public IntroEggsChosenEvent()
    {
    }

    public string GetName()
    {
        return IntroEggsChosenEvent.NAME;
    }
}
