/*
 * Holds another player's moshling total and monster points from their "preview" sub-folder,
 * checked by IsReceivedDataValid before it is cached or used.
 */
using UnityEngine;

public class VisitingPreviewDataCloudResult
{
    public string CustomMoshlingCode { get; private set; }
    public int TotalMoshlings { get; private set; }
    public MonstarModel MonstarModel { get; private set; }


    public VisitingPreviewDataCloudResult(string customMoshlingCode, int totalMoshlings, string monstarsPoints)
    {
        CustomMoshlingCode = customMoshlingCode;
        TotalMoshlings = totalMoshlings;

        
        // Missing points leave MonstarModel null, which makes IsReceivedDataValid fail;
        // non-numeric points make int.Parse throw.
        if(string.IsNullOrEmpty(monstarsPoints))
        {
            Debug.Log("No monstarsPoints info found !");
            MonstarModel = null;
        }
        else
        {
            MonstarModel = new MonstarModel(int.Parse(monstarsPoints));
        }
    }
    public bool IsReceivedDataValid()
    {
        if (string.IsNullOrEmpty(CustomMoshlingCode))
        {
            return false;
        }
        if(MonstarModel==null)
        {
            return false;
        }
        // -1 is the marker ParseDataToInt gives for a missing total.
        if (TotalMoshlings==-1)
        {
            return false;
        }

        return true;
    }
}
