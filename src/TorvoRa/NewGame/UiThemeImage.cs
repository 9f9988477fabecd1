/*
 * Sets the sibling Image's sprite from a theme asset, picked by role, in Awake. Apply can be
 * called again after the theme changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    /// <summary>Small binder that swaps an Image sprite from the assignable theme at runtime.</summary>
    [RequireComponent(typeof(Image))]
    public sealed class UiThemeImage : MonoBehaviour
    {
        [SerializeField] private GameUiTheme theme;
        [SerializeField] private UiThemeSpriteRole role;
        [SerializeField] private Image.Type imageType = Image.Type.Sliced;

        private void Awake()
        {
            Apply();
        }

        public void Apply()
        {
            // With no theme the Image is left fully untouched, its type included.
            if (theme == null)
            {
                return;
            }
            Image image = GetComponent<Image>();
            image.sprite = role switch
            {
                UiThemeSpriteRole.TopBar => theme.TopBar,
                UiThemeSpriteRole.BottomBar => theme.BottomBar,
                UiThemeSpriteRole.LargePanel => theme.LargePanel,
                UiThemeSpriteRole.UnitCard => theme.UnitCard,
                UiThemeSpriteRole.ButtonNormal => theme.ButtonNormal,
                UiThemeSpriteRole.ButtonSelected => theme.ButtonSelected,
                UiThemeSpriteRole.ButtonDisabled => theme.ButtonDisabled,
                UiThemeSpriteRole.CircleNormal => theme.CircleNormal,
                UiThemeSpriteRole.CircleSelected => theme.CircleSelected,
                _ => image.sprite
            };
            image.type = imageType;
        }
    }
}
