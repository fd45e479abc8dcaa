/*
 * Completes this bootstrap step only when DateTimeController.Refresh invokes the completion
 * callback it is given.
 */
using System;

public class DateTimeEventComponent : IBootstrapComponent
{

    public void Init( Action OnComplete, Action<string> OnError )
    {
        DateTimeController.Refresh( OnComplete );
    }
}
