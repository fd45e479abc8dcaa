/*
 * A tappable tree that gives rox once when it has some: Setup sets its state and callback, and a
 * pointer release triggers the harvest.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class RoxTree : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private const string TAPPED_PARAMETER_NAME = "TreeTapped";
    private const string ROX_AVAILABLE_PARAMETER_NAME = "Rox";
    [SerializeField] public int id;
    [SerializeField] private Animator _animator;
    [SerializeField] private AudioClip _roxtreeSFX;
    private bool _hasRox = false;
    private Action<int> _onTapped;

    public void Setup(bool hasRox, Action<int> onTapped)
    {
        _hasRox = hasRox;
        _animator.SetBool(ROX_AVAILABLE_PARAMETER_NAME, hasRox);
        _onTapped = onTapped;
    }

    /// <summary>
    /// Unity only sends pointer-up events to objects that also handle pointer-down, so this stays
    /// even though empty.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Mouse buttons have negative pointer ids and the first touch has id 0, so only those
        // releases count as taps.
        if (eventData.pointerId <= 0)
        {
            HandleTreeTapped();
        }
    }

    private void HandleTreeTapped()
    {
        if (_hasRox)
        {
            if (_roxtreeSFX != null)
            {
                Singleton<EventManager>.Instance.TriggerEvent(
                    new PlayAudioEvent(AudioEventTypeEnum.SFX, _roxtreeSFX, 1f));
            }

            _animator.SetTrigger(TAPPED_PARAMETER_NAME);
            _onTapped(id);
            // The flag is cleared so further taps do nothing until Setup runs again; the integer
            // Random.Range excludes 11, so 3 to 10 rox are awarded.
            _hasRox = false;
            Singleton<EventManager>.Instance.TriggerEvent(new AwardRoxEvent(UnityEngine.Random.Range(3, 11), "RoxTrees",
                false, true));
        }
    }
}
