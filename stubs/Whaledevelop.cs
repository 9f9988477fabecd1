// Stand-in for the maker's framework types (Whaledevelop, Whaledevelop.UI) that src/Game names; only what it needs to compile and run.
using UnityEngine;

namespace Whaledevelop
{
    /// <summary>Base of the game models; no lifetime behaviour is used by this code.</summary>
    public class SyncLifetime
    {
    }
}

namespace Whaledevelop.UI
{
    public class UIView : MonoBehaviour
    {
    }

    /// <summary>UI layers by sorting order.</summary>
    public enum UILayerCode
    {
        Hud = 0,
        Screen = 100,
        Popup = 200,
        Overlay = 300
    }

    public interface IUIViewModel
    {
    }
}
