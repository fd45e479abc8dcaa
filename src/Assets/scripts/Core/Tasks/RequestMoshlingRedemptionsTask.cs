/*
 * Asks a RedemptionService, added to a newly created GameObject, for the redemption count of one
 * moshling code, and saves the count into the moshling library on success. Both the success and
 * failure handlers set progress to 1 and invoke the completion callback, so a failed request still
 * completes the task.
 */
using System;
using UnityEngine;

public class RequestMoshlingRedemptionsTask : ITask
{
    float _progress;
    Action _onComplete;
    string _moshlingCode;
    MoshlingLibrary _moshlingLibrary;

    public RequestMoshlingRedemptionsTask(string moshlingCode, MoshlingLibrary moshlingLibrary)
    {
        _moshlingCode = moshlingCode;
        _moshlingLibrary = moshlingLibrary;
    }

    public void RunTask(Action onComplete)
    {
        _onComplete = onComplete;

        GameObject gameObject = new GameObject("RedemptionService");
        gameObject.AddComponent<RedemptionService>().RequestRedemptionCount(_moshlingCode, HandleRequestSuccess, HandleRequestFailure);
    }

    public float GetTaskProgress()
    {
        return _progress;
    }

    void HandleRequestSuccess(int redemptionCount)
    {
        _moshlingLibrary.SaveAdoptedMoshlingRedemptionsCount(redemptionCount);

        _progress = 1;
        _onComplete.Invoke();
    }

    void HandleRequestFailure()
    {
        _progress = 1;
        _onComplete.Invoke();
    }
}
