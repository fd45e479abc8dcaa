/*
 * Hands each flick response to the first pooled text instance that is not busy animating; if every
 * instance is busy, the response is dropped.
 */
using UnityEngine;

public class FlickNMixTextController : MonoBehaviour 
{
    [SerializeField]
    private FlickNMixAnimatedText[] _animatedTextInstances;


    public void ShowText(FlickTextResponse responseText)
    {
        for (int i = 0; i < _animatedTextInstances.Length; i++)
        {
            if (_animatedTextInstances[i].IsAvailable)
            {
                 _animatedTextInstances[i].Show(responseText);
                // Stops after the first free instance so only one text shows per response.
                break;
            }
        }
    }
}
