/*
 * Keeps a selection-screen egg restorable: Start detaches the shadow to the parent and records the
 * egg's starting pose and shadow scale. SaveEggSelectionEgg stores an inactive copy of the egg
 * view, and RestoreEggSelectionEgg swaps that copy in and resets the pose. EggSelected and
 * EggDeselected add and remove a sound listener.
 */
using UnityEngine;

public class EggSelectionEgg : MonoBehaviour
{
    public EggView eggView;
    public GameObject shadow;

    private AnimationEventReciever.AnimationEventHandler _handler;

    private EggView _savedEggView;

    private Vector3 _savedEggSelectionPosition;
    private Quaternion _savedEggSelectionRotation;

    private Vector3 _savedShadowScale;

    void Start()
    {
        // Passing true keeps the shadow's world position while it stops following this egg's
        // rotation.
        shadow.transform.SetParent(transform.parent, true);
        shadow.transform.rotation = Quaternion.identity;

        _savedEggSelectionPosition = transform.position;
        _savedEggSelectionRotation = transform.rotation;

        _savedShadowScale = shadow.transform.localScale;
    }

    public void SaveEggSelectionEgg()
    {
        _savedEggView = Instantiate(eggView, eggView.gameObject.transform.position, eggView.gameObject.transform.rotation, gameObject.transform);
        _savedEggView.gameObject.SetActive(false);
    }

    public void RestoreEggSelectionEgg()
    {
        eggView = _savedEggView;
        _savedEggView.gameObject.SetActive(true);

        _savedEggView = null;

        transform.position = _savedEggSelectionPosition;
        transform.rotation = _savedEggSelectionRotation;
        shadow.transform.localScale = _savedShadowScale;
    }
    public void EggSelected(System.Action playAudioAction)
    {
        // The wrapper is kept in a field so EggDeselected removes the same delegate instance.
        _handler = () => { playAudioAction(); };
        eggView.GetComponent<AnimationEventReciever>().AddEventListener("PlaySound", _handler);
    }

    public void EggDeselected()
    {
        eggView.GetComponent<AnimationEventReciever>().RemoveEventListener("PlaySound", _handler);
    }
}
