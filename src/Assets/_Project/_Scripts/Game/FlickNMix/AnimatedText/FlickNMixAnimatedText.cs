/*
 * Shows one feedback word after a flick: it sets the localised text and a colour chosen from the
 * response, then starts the animator. While the animation plays the instance reports itself
 * unavailable. The animator's "Complete" event makes it available again and removes its own
 * listener.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlickNMixAnimatedText : MonoBehaviour 
{
    [SerializeField]
    private Text _feedbackTextLabel;


    [SerializeField]
    private Animator _textAnimator;


    [SerializeField]
    private AnimationEventReciever _animationEventReceiver;

    
    /// <summary>
    /// Stays false from Show until the "Complete" animation event fires. The controller skips busy
    /// instances, so Show runs at most once per playback.
    /// </summary>
    private bool _isAvailable = true;
    public bool IsAvailable
    {
        get
        {
            return _isAvailable;
        }
    }
    

    public void Show(FlickTextResponse response)
    {
        // The key is built from the lower-cased enum name, so PERFECT reads
        // "ui_flick_n_mix_flick_perfect".
        _feedbackTextLabel.text = LocalizationManager.GetText($"ui_flick_n_mix_flick_{response.ToString().ToLower()}");
        _feedbackTextLabel.color = GetTextColor(response);
        _textAnimator.SetTrigger("Play");
        _isAvailable = false;
        // This listener is added on every Show and removed in OnTextAnimationComplete, so each
        // playback has exactly one.
        _animationEventReceiver.AddEventListener("Complete", OnTextAnimationComplete);
    }


    private Color GetTextColor(FlickTextResponse response)
    {
        // Any response other than BAD, OK or PERFECT keeps this white default.
        Color textColor = Color.white;
        switch (response)
        {
            case FlickTextResponse.BAD:
                textColor = Color.red;
                break;

            case FlickTextResponse.OK:
                textColor = Color.yellow;
                break;

            case FlickTextResponse.PERFECT:
                textColor = Color.green;
                break;
        }

        return textColor;
    }


    private void OnTextAnimationComplete()
    {
        _animationEventReceiver.RemoveEventListener("Complete", OnTextAnimationComplete);
        _isAvailable = true;
    }
}
