using System;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Checks the game's licence with the licence service that the service binding names:
/// { "service": "&lt;licence check url&gt;", "product": "&lt;product id&gt;" }.
/// The service is asked for the product, the app version and the device, and answers
/// { "licensed": true|false, "reason": "..." }. Only a granted licence lets the bootstrap go on;
/// a refusal, or no answer, ends in the error callback.
/// Each answer is kept in PersistanceKey.LICENSED as "&lt;licensed&gt;#&lt;date of the check&gt;".
/// </summary>
public class LicenseComponent : IBootstrapComponent
{
    private readonly TextAsset _serviceBinding;

    private Action _onComplete;
    private Action<string> _onError;

    public LicenseComponent( TextAsset serviceBinding )
    {
        _serviceBinding = serviceBinding;
    }

    public void Init( Action OnComplete, Action<string> OnError )
    {
        Debug.Log( "[LicenseComponent] Init" );
        _onComplete = OnComplete;
        _onError = OnError;

        if ( _serviceBinding == null || string.IsNullOrEmpty( _serviceBinding.text ) )
        {
            _onError.Invoke( "[LicenseComponent] No licence service binding" );
            return;
        }

        JSONNode binding = JSON.Parse( _serviceBinding.text );
        string serviceUrl = binding["service"].Value;
        string product = binding["product"].Value;
        if ( string.IsNullOrEmpty( serviceUrl ) || string.IsNullOrEmpty( product ) )
        {
            _onError.Invoke( "[LicenseComponent] The service binding names no licence service" );
            return;
        }

        string checkUrl = string.Format( "{0}?product={1}&version={2}&device={3}",
                                         serviceUrl,
                                         Uri.EscapeDataString( product ),
                                         Uri.EscapeDataString( Application.version ),
                                         Uri.EscapeDataString( SystemInfo.deviceUniqueIdentifier ) );
        Debug.Log( "[LicenseComponent] Checking licence : " + checkUrl );

        UnityWebRequest request = UnityWebRequest.Get( checkUrl );
        request.SendWebRequest().completed += operation => OnLicenceAnswer( request );
    }

    private void OnLicenceAnswer( UnityWebRequest request )
    {
        long responseCode = request.responseCode;
        string answerText = request.downloadHandler != null ? request.downloadHandler.text : "";
        string error = request.error;
        bool isNetworkError = request.isNetworkError;
        request.Dispose();

        if ( isNetworkError )
        {
            _onError.Invoke( "[LicenseComponent] Licence service unreachable : " + error );
            return;
        }

        JSONNode answer = ParseAnswer( answerText );
        bool licensed = responseCode == 200L && answer != null && answer["licensed"].AsBool;

        PersistanceSystem.PersistData( PersistanceKey.LICENSED,
                                       licensed.ToString().ToLower() + "#" + DateTime.Now );

        if ( licensed )
        {
            Debug.Log( "[LicenseComponent] Licence granted" );
            _onComplete.Invoke();
        }
        else
        {
            string reason = answer != null ? answer["reason"].Value : "";
            _onError.Invoke( string.Format( "[LicenseComponent] Licence refused ({0}) {1}", responseCode, reason ) );
        }
    }

    private JSONNode ParseAnswer( string answerText )
    {
        try
        {
            return JSON.Parse( answerText );
        }
        catch ( FormatException )
        {
            Debug.LogWarning( "[LicenseComponent] The licence service answered no JSON : " + answerText );
            return null;
        }
    }
}
