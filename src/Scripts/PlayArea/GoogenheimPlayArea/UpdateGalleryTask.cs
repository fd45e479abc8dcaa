/*
 * Setup task that fetches the cloud gallery for the Googenheim model. It reports the gallery
 * controller's progress while running and calls the completion callback when the fetch finishes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UpdateGalleryTask : ITask
{
    private float _progress;
    private Action _onComplete;
    private CloudGalleryController _cloudGalleryController;
    private GoogenheimModel _googenheimModel;

    public UpdateGalleryTask(CloudGalleryController cloudGalleryController, GoogenheimModel googenheimModel)
    {
        _progress = 0f;
        this._cloudGalleryController = cloudGalleryController;
        this._googenheimModel = googenheimModel;
    }

    public void RunTask(Action onComplete)
    {
        _onComplete = onComplete;

        _cloudGalleryController.FetchGallery(_googenheimModel, () =>
        {
            // Marks the task finished before notifying, so the completion callback sees progress
            // 1.
            _progress = 1f;
            if (_onComplete != null){_onComplete();}
        });
    }

    public float GetTaskProgress()
    {
        // Each poll takes the controller's current progress, replacing the value set on
        // completion.
        _progress = this._cloudGalleryController.GetTaskProgress();

        return _progress;
    }
}
