/*
 * Setup task that fetches competition content through the Googenheim model. When the fetch reports
 * back, it sets progress to 1 and calls the completion callback if one was given.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UpdateArtCompetitionTask : ITask
{
    private float _progress;
    private Action _onComplete;
    private GoogenheimModel _googenheimModel;

    public UpdateArtCompetitionTask(GoogenheimModel googenheimModel)
    {
        this._progress = 0f;
        this._googenheimModel = googenheimModel;
    }

    public void RunTask(Action onComplete)
    {
        this._onComplete = onComplete;

        this._googenheimModel.FetchCompetitionContent(() =>
        {
            _progress = 1f;
            if (_onComplete != null)
            {
                _onComplete();
            }
        });
    }

    public float GetTaskProgress()
    {
        _progress = 0.5f;

        return _progress;
    }
}
