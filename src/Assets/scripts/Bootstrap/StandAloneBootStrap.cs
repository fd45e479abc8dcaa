/*
 * Initialises a fixed, ordered list of bootstrap components one at a time. When the list is
 * exhausted, it creates the GameModel and passes the Setup callback to the model's asset bundle
 * manager. Each component's Init receives a success callback and an error callback. Success
 * schedules the next component, so only one component is initialising at any moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StandAloneBootStrap : MonoBehaviour
{
    /// <summary>
    /// Holds the components still waiting to initialise; the head is removed before its Init is
    /// called.
    /// </summary>
    private List<IBootstrapComponent> _components;
    private IBootstrapComponent _currentComponent;
    public GameModel GameModel { get; private set; }

    /// <summary>
    /// This callback is read only when the chain completes, so Setup must run before then or the
    /// asset bundle manager receives null.
    /// </summary>
    private Action _onStandAloneBootStrapSetupDone = null;
    public void Setup(Action onStandAloneBootStrapSetupDone)
    {
        Debug.Log("[StandAloneBootStrap] Setup");
        _onStandAloneBootStrapSetupDone = onStandAloneBootStrapSetupDone;
    }

    private void BootstrapComponents()
    {
        _components = new List<IBootstrapComponent>()
        {
            new PersistanceComponent(),
            new ResourceVersionComponent(),
            new LocalizationComponent(),
            new ForceUpdateComponent(),
            new GameVersionComponent(),
            new ConsoleComponent(),
            new TweenComponent(),
            new FacebookComponent()  ,
            new SeasonalEventComponent() 
        };

        StartCoroutine(ProcessNextComponent());
    }

    private IEnumerator ProcessNextComponent()
    {
        // Starting each Init at the end of a frame means a component that calls back synchronously
        // does not nest the next Init inside its own call stack.
        yield return new WaitForEndOfFrame();
        if (_components.Count > 0)
        {
            _currentComponent = _components[0];
            _components.RemoveAt(0);
            _currentComponent.Init(HandleComponentInitialised, HandleComponentError);
        }
        else
        {
            HandleBootstrapComplete();
        }
    }

    private void HandleComponentInitialised()
    {
        StartCoroutine(ProcessNextComponent());
    }

    /// <summary>
    /// This only logs; the next component is not started, so after an error the GameModel is never
    /// created and the Setup callback never runs.
    /// </summary>
    private void HandleComponentError(string errorMessage)
    {
        Debug.Log("[StandAloneBootStrap] failed");
        Debug.Log(errorMessage);
    }

    private void HandleBootstrapComplete()
    {
        Debug.LogWarning("[StandAloneBootStrap] has completed successfully!");

        GameModel = new GameModel();
        GameModel.AssetBundleManager.Initialise(_onStandAloneBootStrapSetupDone);
    }
    
}
