/// <summary>
/// Immutable pair of the moshling and the return location handed to a minigame; returnLocation
/// defaults to "Game".
/// </summary>
public class MinigameLoadRequest
{
   public readonly object moshling;
   public readonly string returnLocation;

   public MinigameLoadRequest (object moshling, string returnLocation = "Game")
   {
      this.moshling = moshling;
      this.returnLocation = returnLocation;
   }
}
