/*
 * Lane selection button. A click selects the configured lane and plays a UI sound, and the
 * selectedVisual object is shown only while this button's lane is the current selection.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    [RequireComponent(typeof(Button))]
    public sealed class LaneButton : MonoBehaviour
    {
        [SerializeField] private LaneId lane;
        [SerializeField] private GameObject selectedVisual;

        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(Select);
        }

        private void Start()
        {
            if (GameContext.LaneSelection != null)
            {
                GameContext.LaneSelection.SelectionChanged += Refresh;
                Refresh(GameContext.LaneSelection.SelectedLane);
            }
        }

        private void Select()
        {
            GameContext.LaneSelection?.Select(lane);
            // Uses the audio service from the game context and falls back to the static active
            // instance.
            GameAudioService audio = GameContext.Audio != null ? GameContext.Audio : GameAudioService.Active;
            AudioClip clip = null;
            if (audio != null && audio.Library != null)
            {
                clip = audio.Library.LaneSelect;
                // With an alternate clip assigned, about 18% of clicks play it instead of the
                // usual lane sound.
                if (audio.Library.LaneSelectAlternate != null && Random.value < 0.18f)
                {
                    clip = audio.Library.LaneSelectAlternate;
                }
            }
            // The null check on audio skips playback when no service is found; the clip may still
            // be null if no library exists.
            audio?.PlayUi(clip, 0.8f);
        }

        private void Refresh(LaneId selected)
        {
            if (selectedVisual != null)
            {
                selectedVisual.SetActive(selected == lane);
            }
        }

        private void OnDestroy()
        {
            // Removes the click listener added in Awake.
            if (_button != null)
            {
                _button.onClick.RemoveListener(Select);
            }

            if (GameContext.LaneSelection != null)
            {
                GameContext.LaneSelection.SelectionChanged -= Refresh;
            }
        }
    }
}
