/*
 * Switches one wheel bulb's sprite between its on and off images. WheelView lights bulbs by index
 * to show consecutive days.
 */
using UnityEngine;

public class WheelLightBulbView : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer _lightBulb;

    [SerializeField] private Sprite _lightOn;

    [SerializeField] private Sprite _lightOff;
    
    public void TurnLightOff()
    {
        _lightBulb.sprite = _lightOff;
    }

    public void TurnLightOn()
    {
        _lightBulb.sprite = _lightOn;
    }
}
