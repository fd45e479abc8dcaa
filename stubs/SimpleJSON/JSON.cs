// Stand-in for the SimpleJSON library, written for this project from its callers.
namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONParser.Parse(aJSON);
        }
    }
}
