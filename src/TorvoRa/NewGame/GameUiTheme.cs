/*
 * Groups nine sprites in one asset, matching the nine UiThemeSpriteRole values field for field.
 * Each sprite is exposed read-only under its role's name, and a field left unassigned is returned
 * as null.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Sprites for UiThemeImage, one per UiThemeSpriteRole.
    /// </summary>
    public sealed class GameUiTheme : ScriptableObject
    {
        /// <summary>
        /// The fields are private and serialized, so they are set in the inspector while code can
        /// only read them.
        /// </summary>
        [SerializeField] private Sprite topBar;
        [SerializeField] private Sprite bottomBar;
        [SerializeField] private Sprite largePanel;
        [SerializeField] private Sprite unitCard;
        [SerializeField] private Sprite buttonNormal;
        [SerializeField] private Sprite buttonSelected;
        [SerializeField] private Sprite buttonDisabled;
        [SerializeField] private Sprite circleNormal;
        [SerializeField] private Sprite circleSelected;

        public Sprite TopBar => topBar;
        public Sprite BottomBar => bottomBar;
        public Sprite LargePanel => largePanel;
        public Sprite UnitCard => unitCard;
        public Sprite ButtonNormal => buttonNormal;
        public Sprite ButtonSelected => buttonSelected;
        public Sprite ButtonDisabled => buttonDisabled;
        public Sprite CircleNormal => circleNormal;
        public Sprite CircleSelected => circleSelected;
    }
}
