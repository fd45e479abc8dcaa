/// <summary>
/// Timer view that only sets the fill amount, skipping the base animator update and alarm sound.
/// </summary>
public class IceCreamCustomerTimerView : IceCreamTimerView
{
    public override void UpdateTimer(float timeRemaining)
    {
        _timerFillImage.fillAmount = timeRemaining;
    }
}
