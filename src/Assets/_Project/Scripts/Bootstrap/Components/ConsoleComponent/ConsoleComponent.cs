/*
 * Initialises the cheats system, then reports this bootstrap step complete straight away.
 */
using System;

public class ConsoleComponent : IBootstrapComponent
{
    public void Init( Action OnComplete, Action<string> OnError )
    {  
        Cheats.Initialise();
        OnComplete.Invoke();
    }
}
