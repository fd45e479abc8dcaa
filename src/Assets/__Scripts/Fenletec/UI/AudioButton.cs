/*
 * Extends the UI Button so a click first plays a DOTween punch or shrink on the transform and
 * raises the base click only after that animation ends. A sound is sent through EventManager on
 * pointer up unless the button is muted, the pointer is dragging, or the clip is NONE. Pointer
 * down also fires the public onMouseDown event after the base handling.
 */
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Button that plays an audio clip when clicked.
    /// </summary>
    [AddComponentMenu("UI/AudioButton", 8)]
    public class AudioButton : Button
    {
        /// <summary>
        /// NONE plays nothing; CUSTOM sends m_customAudioClip instead of a built-in clip.
        /// </summary>
        [SerializeField]
        protected AudioClipEnum m_audioClip = AudioClipEnum.BUTTON;

        [SerializeField]
        protected AudioClip m_customAudioClip;

        [SerializeField]
        protected ButtonAnimationType m_animType = ButtonAnimationType.PUNCH;

        public UnityEvent onMouseDown = new UnityEvent();

        private bool _muted;
        /// <summary>
        /// Captured in Start and restored when each click animation completes.
        /// </summary>
        private Vector3 _startingScale;

        protected override void Start()
        {
            _startingScale = transform.localScale;
            base.Start();
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            onMouseDown.Invoke();
        }

        public void ToggleMuted(bool muted)
        {
            _muted = muted;
        }
        public override void OnPointerClick(PointerEventData eventData)
        {
            if (interactable)
            {
                // Finishes any tween still running on the transform, so rapid clicks do not stack
                // scale changes before the new sequence starts.
                transform.DOComplete();
                
                Sequence mySequence = DOTween.Sequence();

                if(m_animType == ButtonAnimationType.PUNCH)
                {
                    mySequence.Append(transform.DOPunchScale(Vector3.one * 0.2f, 0.2f));
                }
                if (m_animType == ButtonAnimationType.SHRINK)
                {
                    mySequence.Append(AppUtils.CreateShrinkAnim(transform, 0.2f));
                }
                // The base click, and with it the onClick listeners, runs only after the
                // animation, once the scale has been reset.
                mySequence.OnComplete(() => {
                    transform.localScale = _startingScale;
                    base.OnPointerClick(eventData);
                });
                mySequence.Play();
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            // Sound is tied to pointer up rather than to the click, and is skipped when the
            // pointer was dragging, such as a release after scrolling.
            if(this.interactable && !eventData.dragging)
            {
                this.PlaySound();
            }
        }

        void PlaySound()
        {
            if (!this._muted && this.m_audioClip != AudioClipEnum.NONE)
            {
                PlayAudioEvent triggerEvent;
                if (this.m_audioClip == AudioClipEnum.CUSTOM)
                {
                    triggerEvent = new PlayAudioEvent(AudioEventTypeEnum.BUTTON, this.m_customAudioClip);
                }
                else
                {
                    triggerEvent = new PlayAudioEvent(AudioEventTypeEnum.BUTTON, this.m_audioClip);
                }
                EventManager.Instance.TriggerEvent(triggerEvent);
            }
        }
    }
}
