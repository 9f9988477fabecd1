/*
 * Inspector-editable settings that pair a UI view prefab with its layer code and an optional view
 * model. SerializeReference lets that interface-typed field hold any serializable implementation.
 */
using System;
using UnityEngine;
using Whaledevelop.UI;

namespace Game
{
    [Serializable]
    public class UGUIViewSettings
    {
        [field: SerializeField] public UIView ViewPrefab { get; private set; }
        [field: SerializeField, Tooltip("Hud, sorting 0: persistent gameplay UI.\nScreen, sorting 100: fullscreen screens.\nPopup, sorting 200: popups, dialogs.\nOverlay, sorting 300: tutorials, dimming, global blockers.")] public UILayerCode LayerCode { get; private set; }
        [field: SerializeReference] public IUIViewModel TestModel { get; private set; }
    }
}
