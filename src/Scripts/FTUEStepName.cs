/// <summary>The first-time user steps, in the order they are taken: a step counts once the one before it is done.</summary>
public enum FTUEStepName
{
    AppStarted,
    IntroViewed,
    EggsChosen,
    MoshlingsHatched,
    MoshlingChosen,
    RecolourComplete,
    MoshlingNamed,
    CollectionExited,
    PodiumTapped,
    EggTapped,
    EggHatched,
    FoodTabTapped,
    FoodItemUsed,
    FurnitureTabTapped,
    FurnitureItemUsed,
    DecorationItemUsed,
    ExitedTreehouse,
    ItemTapped,
    ItemBought,
    EggHuntCompleted
}
