/*
 * Opens an empty prize ball by firing the Animator trigger for its colour; any colour value other
 * than red, yellow or blue fires nothing.
 */
using UnityEngine;

public class EmptyBallBakedAnim : BakedAnim
{
    
    public void PlayOpenBall(int ballColor)
    {
        _autoDestoyOnEnd = false;
        switch (ballColor)
        {
            case (int)GaCoGameConstants.EggColor.Red:
                _animator.SetTrigger("PlayRed");
                break ;
            case (int)GaCoGameConstants.EggColor.Yellow:
                _animator.SetTrigger("PlayYellow");
                break ;
            case (int)GaCoGameConstants.EggColor.Blue:
                _animator.SetTrigger("PlayBlue");
                break ;
            default: 
                break ;
        }
    }

}
