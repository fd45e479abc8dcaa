using System;

/// <summary>
/// A step of a loading sequence (PlayAreaController's bundle loads, a play area's setup tasks): it runs once, calls
/// onComplete when done, and tells how far it is (0 to 1) for the loading screen's bar.
/// </summary>
public interface ITask
{
    void RunTask(Action onComplete);
    float GetTaskProgress();
}
