using TMPro;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Legacy outpost label; outposts now only switch it off.
    /// </summary>
    public sealed class OutpostWorldIndicator : MonoBehaviour
    {
        public void HideAllTextUi()
        {
            TMP_Text[] texts = GetComponentsInChildren<TMP_Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i].enabled = false;
            }
        }
    }
}
