/// <summary>
/// Holds one super moshling egg's content ID and cleaned and hatched flags, which can only be set
/// true, and serializes them as "contentID#isCleaned#isHatched" with bools as True or False.
/// </summary>
public class SuperMoshlingEggModel
{
	public bool isCleaned { get; private set; }
	public bool isHatched { get; private set; }
	public readonly int contentID;
	public SuperMoshlingEggModel(int contentID, bool isCleaned, bool isHatched)
	{
		this.contentID = contentID;
		this.isCleaned = isCleaned;
		this.isHatched = isHatched;
	}

	public void CleanEgg()
	{
		isCleaned = true;
	}

	public void HatchEgg()
	{
		isHatched = true;
	}

	public string Serialize()
	{
		string serializeString = string.Format("{1}{0}{2}{0}{3}", "#", contentID, isCleaned, isHatched);

		return serializeString;
	}
}
