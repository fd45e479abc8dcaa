/*
 * Turns two clock-hand objects to show the device's local time, refreshing about every 61 seconds.
 * A tap on the clock plays a sound and spins the hands several turns. _isCrazyAnimOn blocks
 * further taps until the big hand's spin completes.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class BusterClockFurniture : MonoBehaviour 
{
    [SerializeField] GameObject _busterClockBigHand = null;
    [SerializeField] GameObject _busterClockLittleHand = null;
    [SerializeField] AudioClip _whatTime = null;

    bool _isCrazyAnimOn;
    private float _timeSinceLastClockUpdate;

    void Start()
    {
        _isCrazyAnimOn = false;
        _timeSinceLastClockUpdate = 0;
        SetBusterClockTime();
    }

    private void SetBusterClockTime()
    {
        DateTime currentTime = DateTime.Now;
        // Integer maths with clockwise turns as negative z, e.g. minute 15 gives -90°. The hour
        // hand adds 30° per hour plus half a degree per minute: 15:30 gives -(450 + 15) = -465°,
        // the same pose as 3:30.
        Quaternion tmpBig = Quaternion.Euler(0, 0, -(currentTime.Minute * 360 / 60));
        Quaternion tmpLittle = Quaternion.Euler(0, 0, -(currentTime.Hour * 360 / 12 + currentTime.Minute * 30 / 60));
        _busterClockLittleHand.transform.rotation = tmpLittle;
        _busterClockBigHand.transform.rotation = tmpBig;
        _timeSinceLastClockUpdate = 0;
    }

    void Update () 
	{
		if (Input.GetMouseButtonUp(0) && AppUtils.IsPositionOverTarget(Input.mousePosition, gameObject) &&  !_isCrazyAnimOn)
		{
			AnimateCrazyClockHands();
		}

        _timeSinceLastClockUpdate += Time.deltaTime;
       
        // Reaching 61 s calls SetBusterClockTime, which zeroes the counter again.
        if (_timeSinceLastClockUpdate >= 61)//every 61 seconds update time;
        {
            SetBusterClockTime();
        }
    }

	private void AnimateCrazyClockHands()
	{
		_isCrazyAnimOn = true;
		Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _whatTime, 1f));
		// Four full turns in 1 s. Only this tween's completion clears _isCrazyAnimOn, so taps are
		// accepted again once the big hand stops.
		_busterClockBigHand.transform.DORotate(new Vector3(0, 0, 360 * 4 + _busterClockBigHand.transform.eulerAngles.z), 1, RotateMode.FastBeyond360).SetEase(Ease.OutSine).OnComplete(()=>{_isCrazyAnimOn = false;});
		// The little hand spins the opposite way and finishes 0.1 s earlier, inside the big hand's
		// window.
		_busterClockLittleHand.transform.DORotate(new Vector3(0, 0, -360 * 4 + _busterClockLittleHand.transform.eulerAngles.z), .9f, RotateMode.FastBeyond360).SetEase(Ease.OutSine);
	}
}
