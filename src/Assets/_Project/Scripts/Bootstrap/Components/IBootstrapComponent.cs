using System;

/// <summary>
/// One step of the bootstrap: BootstrapController runs each in turn and moves on to the next
/// when OnComplete is called; OnError stops the bootstrap with its message.
/// </summary>
public interface IBootstrapComponent
{
    void Init( Action OnComplete, Action<string> OnError );
}
