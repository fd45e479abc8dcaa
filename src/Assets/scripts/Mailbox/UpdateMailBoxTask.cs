/*
 * Wraps MailBoxController.UpdateMailBoxInfo as an ITask. Progress reports are stored so
 * GetTaskProgress can poll them, and on completion progress is forced to 1 before the caller's
 * callback runs.
 */
using System;

public class UpdateMailBoxTask : ITask
{
    private float _progress;
    private Action _onComplete;
    private MailBoxController _mailBoxController;
    
    public UpdateMailBoxTask(MailBoxController mailBoxController)
    {
        _progress = 0;
        _mailBoxController = mailBoxController;
    }
    
    // ==========================================
    public void RunTask(Action onComplete)
    {
        _onComplete = onComplete;

        _mailBoxController.UpdateMailBoxInfo(
            (float progress) => 
            {
                _progress = progress;
            }, 
            () => 
            {
                // Set to 1 even if the last reported value was lower, so polling sees the task as
                // finished.
                _progress = 1.0f;
                if (_onComplete != null)
                {
                    _onComplete();
                }
            }
        );
    }

    // =================================================
    public float GetTaskProgress()
    {
        return _progress;
    }
}
