/*
 * Keeps the list of unlocked content types and persists it as comma-separated enum names under the
 * UNLOCKED_CONTENT key. The constructor rebuilds the list from that string, and every later change
 * writes the whole list back.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class LockedContentManager
{
    private List<LockedContentType> _unlockedContent = new List<LockedContentType>();
    /// <summary>
    /// Names that fail to parse are logged and skipped. A duplicate is dropped and forces a
    /// rewrite, so the stored string loses it. Otherwise the constructor writes nothing.
    /// </summary>
    public LockedContentManager(string serializedContents)
    {
        bool changed = false;
        if (!string.IsNullOrEmpty(serializedContents))
        {
            var values = serializedContents.Split(',');
            for (int i = 0; i < values.Length; ++i)
            {
                try
                {
                    var value = (LockedContentType)System.Enum.Parse(typeof(LockedContentType), values[i]);
                    if (!_unlockedContent.Contains(value))
                    {
                        _unlockedContent.Add(value);
                    }
                    else
                    {
                        changed = true;
                    }
                }
                catch
                {
                    Debug.Log(values[i]);
                }
            }
        }

        if (changed)
        {
            PersistChanges();
        }
    }

    public bool IsUnlocked(LockedContentType type)
    {
        return _unlockedContent.Contains(type);
    }

    public void UnlockContent(LockedContentType type)
    {
        if (!_unlockedContent.Contains(type))
        {
            _unlockedContent.Add(type);
            PersistChanges();
        }
    }

    /// <summary>
    /// Writes the empty string directly, because PersistChanges needs at least one entry.
    /// </summary>
    public void LockAllContent()
    {
        _unlockedContent.Clear();
        PersistanceSystem.PersistData(PersistanceKey.UNLOCKED_CONTENT, "");
    }

    public void UnlockAllContent()
    {
        foreach (var type in System.Enum.GetValues(typeof(LockedContentType)))
        {
            if(!_unlockedContent.Contains((LockedContentType)type))
            {
                _unlockedContent.Add((LockedContentType)type);
            }
        }

        PersistChanges();
    }

    /// <summary>
    /// Example: [A, B] builds A,B, with a trailing comma, and removing the last character gives
    /// A,B. The removal needs a non-empty builder, so the list must hold at least one entry.
    /// </summary>
    private void PersistChanges()
    {
        var stringBuilder = new StringBuilder();

        for (int i = 0; i < _unlockedContent.Count; ++i)
        {
            stringBuilder.Append(_unlockedContent[i].ToString());
            stringBuilder.Append(',');
        }

        stringBuilder.Remove(stringBuilder.Length - 1, 1);

        PersistanceSystem.PersistData(PersistanceKey.UNLOCKED_CONTENT, stringBuilder.ToString());
    }
}
