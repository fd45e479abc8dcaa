// Stand-in for the Facebook SDK for Unity (Facebook.Unity), written for this project from its callers: it starts at
// once, as the SDK does when set up, and records the app events it is given instead of sending them.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public static class FB
    {
        /// <summary>The app events logged, in order: name, value to sum, parameters.</summary>
        public static readonly List<(string name, float? valueToSum, Dictionary<string, object> parameters)> LoggedEvents =
            new List<(string, float?, Dictionary<string, object>)>();

        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            LoggedEvents.Add((logEvent, valueToSum, parameters));
        }
    }

    public static class AppEventName
    {
        public const string ViewedContent = "fb_mobile_content_view";
        public const string CompletedRegistration = "fb_mobile_complete_registration";
    }

    public static class AppEventParameterName
    {
        public const string ContentType = "fb_content_type";
        public const string ContentID = "fb_content_id";
        public const string RegistrationMethod = "fb_registration_method";
    }
}
