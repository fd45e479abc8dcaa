/// <summary>
/// The monstars given for a moment of the moshling collection (AwardMonstarEvent's amount).
/// </summary>
public enum MonstarAwards
{
    // A moshling hatched from an egg arriving in the collection
    THEEGG = 25
}
