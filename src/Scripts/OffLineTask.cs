using System;

/// <summary>
/// The last setup task of every play area: before the area opens, the online services that failed while offline are
/// set up again if the device is back online (OffLineController.ValidateOnLineState).
/// </summary>
public class OffLineTask : ITask
{
    private bool _complete;

    public void RunTask(Action onComplete)
    {
        OffLineController.ValidateOnLineState(() =>
        {
            _complete = true;
            onComplete();
        });
    }

    public float GetTaskProgress()
    {
        return _complete ? 1f : 0f;
    }
}
