// Stand-in for the UniAndroidPermission plugin (Android runtime permissions), written for this project from its
// callers: the device keeps the permissions the player allowed; a request shows the system's dialog, which the player
// answers as the host says (PlayerAllows), then the callback of that answer is called.
using System;
using System.Collections.Generic;

public enum AndroidPermission
{
    CAMERA
}

public static class UniAndroidPermission
{
    private static readonly HashSet<AndroidPermission> _permitted = new HashSet<AndroidPermission>();

    /// <summary>The host's part: what the player taps when the system asks for a permission (allow, or deny).</summary>
    public static bool PlayerAllows { get; set; }

    /// <summary>The host's part: a permission the player took back in the device's settings (or never gave).</summary>
    public static void Revoke(AndroidPermission permission)
    {
        _permitted.Remove(permission);
    }

    public static bool IsPermitted(AndroidPermission permission)
    {
        return _permitted.Contains(permission);
    }

    public static void RequestPremission(AndroidPermission permission, Action onAllow = null, Action onDeny = null, Action onDenyAndNeverAskAgain = null)
    {
        if (_permitted.Contains(permission) || PlayerAllows)
        {
            _permitted.Add(permission);
            if (onAllow != null) onAllow();
        }
        else if (onDeny != null)
        {
            onDeny();
        }
    }
}
