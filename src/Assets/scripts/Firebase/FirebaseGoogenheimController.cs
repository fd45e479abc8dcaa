/*
 * Reads and writes the art-competition and gallery nodes of the Firebase database through the REST
 * request helpers, using the signed-in user's credentials from FirebaseUtil.AuthController. Each
 * method builds one request, sets its path or data, and fires it. Results arrive later through the
 * callbacks given to the request. The read callbacks pass raw JSON on to the caller only when the
 * body is non-empty and not the literal "null", so an absent node calls neither callback. Painting
 * and prize keys are the number as text, left-padded to two digits below 10.
 */
using System;
using UnityEngine;

public class FirebaseGoogenheimController : MonoBehaviour
{
    #region Get Data

    public void GetGoogenheimCompetitionData(Action<string> onSuccess, Action<string> onFail)
    {
        Debug.Log("[FirebaseGoogenheimController] GetGoogenheimCompetitionData");

        // Success is forwarded as the raw JSON string; parsing is left to the caller.
        ReadDataRequestREST readGoogenheimCompetitionRequest = new ReadDataRequestREST(this, FirebaseUtil.AuthController.credentials, delegate (string rawJsonValue)
        {
            if (!string.IsNullOrEmpty(rawJsonValue) && rawJsonValue != "null")
            {
                onSuccess(rawJsonValue);
            }
        }, delegate (string error)
        {
            Debug.LogErrorFormat("Failed to read Googenheim : {0}", error);
            onFail(error);
        });

        readGoogenheimCompetitionRequest.SetPath("artcompetition");
        readGoogenheimCompetitionRequest.PerformRequest();
    }
    public void GetGoogenheimGalleryData(Action<string> onSuccess, Action<string> onFail)
    {
        Debug.Log("[FirebaseGoogenheimController] GetGoogenheimGalleryData");

        ReadDataRequestREST readGoogenheimGalleryRequest = new ReadDataRequestREST(this, FirebaseUtil.AuthController.credentials, delegate (string rawJsonValue)
        {
            if (!string.IsNullOrEmpty(rawJsonValue) && rawJsonValue != "null")
            {
                onSuccess(rawJsonValue);
            }
        }, delegate (string error)
        {
            Debug.LogErrorFormat("Failed to read Googenheim : {0}", error);
            onFail(error);
        });

        // Reads the whole "googenheim" node; the per-painting ratings live under its "gallery"
        // child, which the rating methods address directly.
        readGoogenheimGalleryRequest.SetPath("googenheim");
        readGoogenheimGalleryRequest.PerformRequest();
    }

    //Rating

    public void GetGoogenheimPaintingRating(int id, Action<int> onSuccess)
    {
        Debug.Log("[FirebaseGoogenheimController] GetGoogenheimPaintingRating");

        ReadDataRequestREST readGoogenheimPainting = new ReadDataRequestREST(this, FirebaseUtil.AuthController.credentials, delegate (string rawJsonValue)
        {

            if (!string.IsNullOrEmpty(rawJsonValue) && rawJsonValue != "null")
            {
                // The node value must be a bare integer; int.Parse throws on anything else, such
                // as a JSON object or a quoted string.
                onSuccess(int.Parse(rawJsonValue));
            }

        }, delegate (string error)
        {
            // Failures are only logged; this method takes no failure callback, so the caller hears
            // nothing.
            Debug.LogErrorFormat("Failed to GetGoogenheimPaintingRating : {0}", error);
        });

        // Uses the same padding as UpdateGoogenheimPaintingRating so reads and writes hit one key,
        // e.g. id 7 reads "googenheim/gallery/07" and id 12 reads "googenheim/gallery/12".
        string idToDownload = id.ToString();
        if(id < 10)
        {
            idToDownload = "0" + idToDownload;
        }

        readGoogenheimPainting.SetPath("googenheim/gallery/" + idToDownload);
        readGoogenheimPainting.PerformRequest();
    }

    #endregion
  
    #region Update Data

    public void UpdateGoogenheimPaintingRating(int id, int paintRating)
    {
        Debug.Log("[FirebaseGoogenheimController] UpdateGoogenheimPaintingRating");

        string idString = id.ToString();
        if (id < 10)
        {
            idString = "0" + idString;
        }

        string pathMoshlingKey = "googenheim/gallery";
        // Builds a one-entry JSON object, e.g. id 7 and rating 5 give {"07":5}, sent for the
        // "googenheim/gallery" path.
        string dataToSave = "{" +
            string.Format("\"{0}\":{1}", idString, paintRating) +
            "}";
        
        WriteDataRequestREST writeUpdateGoogenheimPaintingRating = new WriteDataRequestREST(this, FirebaseUtil.AuthController.credentials, delegate
        {
        }, delegate (string error)
        {
            Debug.LogErrorFormat("Failed to UpdateGoogenheimPaintingRating : {0}", error);
        });
        writeUpdateGoogenheimPaintingRating.SetData(pathMoshlingKey, dataToSave);
        writeUpdateGoogenheimPaintingRating.PerformRequest();
    }

    public void ClaimCompetitionPrize(int position)
    {
        Debug.Log("[FirebaseGoogenheimController] ClaimCompetitionPrize");
        string idString = position.ToString();
        if (position < 10)
        {
            idString = "0" + idString;
        }

        string pathMoshlingKey = "artcompetition/winner";
        // For position 3 this gives {"03":""}, an empty string keyed by the padded position under
        // "artcompetition/winner".
        string dataToSave = "{" +
            string.Format("\"{0}\":{1}", idString, "\"\"") +
            "}";

        WriteDataRequestREST writeClaimPriceResult = new WriteDataRequestREST(this, FirebaseUtil.AuthController.credentials, delegate
        {
            Debug.Log("FirebaseGoogenheimController] ClaimCompetitionPrize Success!");
        }, delegate (string error)
        {
            Debug.LogErrorFormat("Failed to ClaimCompetitionPrize : {0}", error);
        });
        writeClaimPriceResult.SetData(pathMoshlingKey, dataToSave);
        writeClaimPriceResult.PerformRequest();
    }


    #endregion
}
