using System;
using System.Collections;
using System.Text;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Registers the moshling a new player designed (its model, colour and name) with the game's server: its two species
/// words and the foods it likes and dislikes are drawn, the server keeps the moshling under a new unique code (the code
/// friends enter to add it, UrlValues.MOSHLING_GET_URL), and the moshling joins the library as the player's custom
/// moshling. MoshlingRegisteredEvent then gives its id. Retry sends the same moshling again after a failure.
/// </summary>
public class CodeGenerator : MonoBehaviour
{
    // The species words (moshling_custom_species_first_N / _second_N) and the foods (room_food_NN) a moshling is drawn from
    private const int SPECIES_FIRST_WORDS = 4;
    private const int SPECIES_SECOND_WORDS = 4;
    private const int FOOD_TYPES = 8;

    private string _moshlingName;
    private int _moshlingType;
    private int _colour;
    private int _speciesPart1;
    private int _speciesPart2;
    private int _likes;
    private int _dislikes;
    private MoshlingLibrary _moshlingLibrary;
    private Action<bool> _onComplete;

    // moshlingType counts the custom models from 0, as the server keeps it; the library counts them from 1
    public void GenerateCustomMoshling(string moshlingName, int moshlingType, int colour, MoshlingLibrary moshlingLibrary, Action<bool> onComplete)
    {
        _moshlingName = moshlingName;
        _moshlingType = moshlingType;
        _colour = colour;
        _moshlingLibrary = moshlingLibrary;
        _onComplete = onComplete;

        _speciesPart1 = UnityEngine.Random.Range(0, SPECIES_FIRST_WORDS);
        _speciesPart2 = UnityEngine.Random.Range(0, SPECIES_SECOND_WORDS);
        _likes = UnityEngine.Random.Range(0, FOOD_TYPES);
        _dislikes = (_likes + UnityEngine.Random.Range(1, FOOD_TYPES)) % FOOD_TYPES;

        StartCoroutine(RegisterMoshlingRoutine());
    }

    public void Retry()
    {
        StartCoroutine(RegisterMoshlingRoutine());
    }

    private IEnumerator RegisterMoshlingRoutine()
    {
        Debug.Log("[CodeGenerator] RegisterMoshling " + _moshlingName);

        UnityWebRequest request = new UnityWebRequest(UrlValues.MOSHLING_REGISTER_URL, "POST", new DownloadHandlerBuffer(),
            new UploadHandlerRaw(Encoding.UTF8.GetBytes(CustomMoshlingJSON())));
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        string code = null;
        if (!request.isNetworkError && !request.isHttpError)
        {
            JSONNode response = JSON.Parse(request.downloadHandler.text);
            code = response != null ? response["code"].Value : null;
        }

        if (string.IsNullOrEmpty(code))
        {
            Debug.LogErrorFormat("[CodeGenerator] Error registering moshling : {0}, {1}", request.responseCode, request.error);
            _onComplete(false);
            yield break;
        }

        int moshlingID = _moshlingLibrary.AddCustomMoshling(_moshlingName, _speciesPart1, _speciesPart2,
            _moshlingType + 1, _colour, _likes, _dislikes, code);

        _onComplete(true);
        Singleton<EventManager>.Instance.TriggerEvent(new MoshlingRegisteredEvent(moshlingID));
    }

    // {"customMoshling":{"name":..,"species1":..,"species2":..,"moshling":..,"colorMap":..,"likes":[..],"dislikes":[..]}}
    private string CustomMoshlingJSON()
    {
        StringBuilder json = new StringBuilder("{\"customMoshling\":{\"name\":\"");
        foreach (char c in _moshlingName)
        {
            if (c == '"' || c == '\\')
            {
                json.Append('\\');
            }
            json.Append(c);
        }
        json.AppendFormat("\",\"species1\":{0},\"species2\":{1},\"moshling\":{2},\"colorMap\":{3},\"likes\":[{4}],\"dislikes\":[{5}]}}}}",
            _speciesPart1, _speciesPart2, _moshlingType, _colour, _likes, _dislikes);
        return json.ToString();
    }
}
