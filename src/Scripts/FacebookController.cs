/*
 * Setup initialises the Facebook SDK only if it is not ready yet, activates the app, and always
 * calls the stored callback, so setup continues even when initialisation fails. The Trigger
 * methods do not call the SDK. They raise a FacebookStandardEvent through the EventManager, keyed
 * with the SDK's standard event and parameter names. LogAppEvent is the direct path to
 * FB.LogAppEvent.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

// Starts the Facebook SDK at bootstrap and logs the game's app events through it
public class FacebookController : MonoBehaviour
{
    private Action _onSetupComplete;

    public void Setup(Action onSetupComplete)
    {
        Debug.Log("[FacebookController] Setup");
        _onSetupComplete = onSetupComplete;

        // When the SDK is already initialised, Init is skipped and the app is activated and the
        // callback called at once.
        if (!FB.IsInitialized)
        {
            FB.Init(OnInitComplete);
        }
        else
        {
            FB.ActivateApp();
            _onSetupComplete();
        }
    }

    private void OnInitComplete()
    {
        if (FB.IsInitialized)
        {
            Debug.Log("[FacebookController] Facebook SDK initialized");
            FB.ActivateApp();
        }
        else
        {
            Debug.LogWarning("[FacebookController] Failed to initialize the Facebook SDK");
        }

        // This is reached on failure too, so callers never wait on Facebook.
        _onSetupComplete();
    }

    public static bool IsInitialized()
    {
        return FB.IsInitialized;
    }

    public static void LogAppEvent(string eventName, float? valueToSum, Dictionary<string, object> parameters)
    {
        FB.LogAppEvent(eventName, valueToSum, parameters);
    }

    public static void TriggerFacebookEvent_ViewedContent(string contentType, string contentId)
    {
        // For example, ("moshling", "12") raises ViewedContent with ContentType "moshling" and
        // ContentID "12".
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookStandardEvent(AppEventName.ViewedContent, new Dictionary<string, object>()
        {
            { AppEventParameterName.ContentType, contentType },
            { AppEventParameterName.ContentID, contentId }
        }));
    }

    public static void TriggerFacebookEvent_CompletedRegistration(string registrationMethod)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new FacebookStandardEvent(AppEventName.CompletedRegistration, new Dictionary<string, object>()
        {
            { AppEventParameterName.RegistrationMethod, registrationMethod }
        }));
    }
}
