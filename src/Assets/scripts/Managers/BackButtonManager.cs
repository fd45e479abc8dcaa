/*
 * Sends the Escape key to only the most recently added receiver, so receivers act as a stack where
 * the newest one handles back. Instance creates its own game object with the component on first
 * access. Each receiver is kept once, and Dispatch pops null entries off the top until it finds
 * one to call or the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackButtonManager : MonoBehaviour
{
    public delegate void OnBackDelegate();

    static BackButtonManager _instance;

    List<OnBackDelegate> _recievers = new List<OnBackDelegate>();

    public static BackButtonManager Instance
    {
        get
        {
            if (_instance == null)
            {
                var instanceGO = new GameObject("BackButtonManager");
                _instance = instanceGO.AddComponent<BackButtonManager>();
            }

            return _instance;
        }
    }

    public void AddReceiver(OnBackDelegate receiver)
    {
        if (!_recievers.Contains(receiver))
        {
            _recievers.Add(receiver);
        }
    }

    public void RemoveReceiver(OnBackDelegate receiver)
    {
        if (_recievers.Contains(receiver))
        {
            _recievers.Remove(receiver);
        }
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))  // Support Android Back Button
        {
            Dispatch();
        }
    }

    private void Dispatch()
    {
        if (_recievers.Count > 0)
        {
            var i = _recievers.Count - 1;
            if (_recievers[i] == null)
            {
                _recievers.RemoveAt(i);
                Dispatch();
                return;
            }

            _recievers[i]();
        }
    }
}
