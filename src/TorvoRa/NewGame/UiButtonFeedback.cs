/*
 * Gives a button hover and click sounds and an eased scale change when the pointer enters, leaves,
 * presses or releases. The hover and pressed scales multiply the scale captured in Awake. Each new
 * pointer event stops any running tween and starts a new one from the current scale.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TorvoRa.NewGame
{
    /// <summary>Common button feedback: sounds on hover and click, quick scale on hover, down and up.</summary>
    public sealed class UiButtonFeedback : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private RectTransform target;
        [SerializeField] private Vector3 hoverScale = new Vector3(1.04f, 1.04f, 1f);
        [SerializeField] private Vector3 pressedScale = new Vector3(0.96f, 0.96f, 1f);
        [SerializeField, Min(0.01f)] private float tweenSeconds = 0.08f;
        [SerializeField] private AudioCue hoverAudio;
        [SerializeField] private AudioCue clickAudio;
        private Vector3 _normalScale;
        private Coroutine _tween;
        private bool _hovered;

        private void Awake()
        {
            // ReferenceEquals finds only a field that was never assigned; the component's own
            // RectTransform is used instead.
            if (ReferenceEquals(target, null))
            {
                target = transform as RectTransform;
            }

            // Captured once; hover and pressed scales multiply it component by component.
            _normalScale = target != null ? target.localScale : Vector3.one;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _hovered = true;
            // GameContext.Audio is preferred and GameAudioService.Active is the fallback; if both
            // are null, no sound plays.
            GameAudioService audio = GameContext.Audio != null ? GameContext.Audio : GameAudioService.Active;
            if (hoverAudio.IsValid)
            {
                audio?.Play(hoverAudio, Vector3.zero);
            }
            TweenTo(Vector3.Scale(_normalScale, hoverScale));
        }
        public void OnPointerExit(PointerEventData eventData) { _hovered = false; TweenTo(_normalScale); }
        public void OnPointerDown(PointerEventData eventData) { TweenTo(Vector3.Scale(_normalScale, pressedScale)); }
        /// <summary>
        /// On release the button goes back to the hover scale if the pointer is still over it.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData) { TweenTo(_hovered ? Vector3.Scale(_normalScale, hoverScale) : _normalScale); }
        public void OnPointerClick(PointerEventData eventData)
        {
            GameAudioService audio = GameContext.Audio != null ? GameContext.Audio : GameAudioService.Active;
            if (clickAudio.IsValid)
            {
                audio?.Play(clickAudio, Vector3.zero);
            }
            else
            {
                // Without an assigned click cue, the library's UiClick is played through PlayUi.
                audio?.PlayUi(audio.Library != null ? audio.Library.UiClick : null, 0.55f);
            }
        }

        private void TweenTo(Vector3 scale)
        {
            if (target == null)
            {
                return;
            }

            // The new tween starts from wherever the stopped one left the scale, so a quick hover
            // then press has no jump.
            if (_tween != null)
            {
                StopCoroutine(_tween);
            }

            _tween = StartCoroutine(TweenRoutine(scale));
        }

        private IEnumerator TweenRoutine(Vector3 destination)
        {
            Vector3 start = target.localScale;
            float elapsed = 0f;
            while (elapsed < tweenSeconds)
            {
                // Unscaled time keeps the animation running when Time.timeScale is zero.
                elapsed += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(elapsed / tweenSeconds);
                // Ease-out cubic: at half the duration, t = 0.5 becomes 1 − 0.5³ = 0.875.
                t = 1f - Mathf.Pow(1f - t, 3f);
                target.localScale = Vector3.LerpUnclamped(start, destination, t);
                yield return null;
            }

            // Snaps exactly to the destination, since the last eased step may stop short of it.
            target.localScale = destination;
            _tween = null;
        }
    }
}
