using System.Collections;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Shows an image kept on the server (a name of the cloud config's "external-images": competition banners, the toys
/// promo): downloaded while the spinner turns, then shown. The download runs on the object given, which stays active
/// while the popup holding this loader may not be yet.
/// </summary>
public class ExternalImageLoader : MonoBehaviour
{
    [SerializeField] RawImage _image;
    [SerializeField] GameObject _spinner;

    Texture2D _texture;

    public void LoadImage(string imageName, MonoBehaviour routineObject)
    {
        ClearTexture();
        _image.gameObject.SetActive(false);
        _spinner.SetActive(true);

        routineObject.StartCoroutine(DownloadImage(imageName));
    }

    IEnumerator DownloadImage(string imageName)
    {
        UnityWebRequest request = UnityWebRequest.Get(UrlValues.EXTERNAL_IMAGES + imageName);
        yield return request.SendWebRequest();

        if (this == null)
        {
            request.Dispose();
            yield break;
        }

        _spinner.SetActive(false);

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogErrorFormat("[ExternalImageLoader] Error downloading image {0}, error is {1}", imageName, request.error);
        }
        else
        {
            _texture = new Texture2D(2, 2);
            if (_texture.LoadImage(request.downloadHandler.data))
            {
                _image.texture = _texture;
                _image.gameObject.SetActive(true);
            }
            else
            {
                Debug.LogErrorFormat("[ExternalImageLoader] {0} is not an image", imageName);
                ClearTexture();
            }
        }
        request.Dispose();
    }

    public void ClearTexture()
    {
        if (_texture != null)
        {
            _image.texture = null;
            Destroy(_texture);
            _texture = null;
        }
    }
}
