/*
 * Fetches a custom moshling's details by code over HTTP and turns the JSON reply into a
 * CustomMoshlingInfo. Setup must be called first to supply the callbacks, because the coroutine
 * invokes them directly. The request runs as a coroutine on this component.
 */
using System;
using System.Collections;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class FriendlyInfoService : MonoBehaviour 
{
    private Action<CustomMoshlingInfo> _onSuccess;
    private Action<string> _onError;

    public void Setup(Action<CustomMoshlingInfo> onSuccess, Action<string> onError)
    {
        _onSuccess = onSuccess;
        _onError = onError;
    }

    public void RequestDetails(string moshlingCode)
    {
        StartCoroutine(RequestDetailsRoutine(moshlingCode));
    }

    private IEnumerator RequestDetailsRoutine(string moshlingCode)
    {
        UnityWebRequest request = UnityWebRequest.Get(string.Format(UrlValues.MOSHLING_GET_URL, moshlingCode));

        yield return request.SendWebRequest();

        if (string.IsNullOrEmpty(request.error))
        {
            // Success is decided only by an empty error string; the body is then parsed without
            // further checks.
            _onSuccess.Invoke(ParseMoshlingInfo(request.downloadHandler.text, moshlingCode));
        }
        else
        {
            _onError(request.error);
        }
    }

    private CustomMoshlingInfo ParseMoshlingInfo(string moshlingInfoJSON, string code)
    {
        JSONNode moshlingNode = JSON.Parse(moshlingInfoJSON)["customMoshling"];

        string name = moshlingNode["name"].Value;
        int species1 = moshlingNode["species1"].AsInt;
        int species2 = moshlingNode["species2"].AsInt;
        // The stored moshling index is shifted by one, e.g. 4 becomes moshling id 5.
        int moshlingId = moshlingNode["moshling"].AsInt + 1;
        int colorId = moshlingNode["colorMap"].AsInt;
        // Only the first entry of the likes and dislikes arrays is used.
        int like = moshlingNode["likes"][0].AsInt;
        int dislike = moshlingNode["dislikes"][0].AsInt;

        return new CustomMoshlingInfo(-1, name, false, species1, species2, like, dislike, moshlingId, colorId, code);
    }
}
