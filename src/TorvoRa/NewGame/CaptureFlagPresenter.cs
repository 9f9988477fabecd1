using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Capture flag visual of an outpost; tints the flag's renderers with the owner's colour.
    /// </summary>
    public sealed class CaptureFlagPresenter : MonoBehaviour
    {
        [SerializeField] private Color neutralColor = Color.gray;
        [SerializeField] private Color playerColor = new Color(0.15f, 0.40f, 1.0f);
        [SerializeField] private Color enemyColor = new Color(0.85f, 0.15f, 0.10f);

        private Renderer[] _renderers;
        private MaterialPropertyBlock _block;

        /// <summary>
        /// The content placed the flag already; the presenter only collects the renderers to tint.
        /// </summary>
        public void Initialize(GameContentCatalog.CaptureFlagContentEntry content)
        {
            _renderers = GetComponentsInChildren<Renderer>(true);
        }

        public void SetOwner(Team team)
        {
            if (_renderers == null)
            {
                _renderers = GetComponentsInChildren<Renderer>(true);
            }

            Color color = team switch
            {
                Team.Player => playerColor,
                Team.Enemy => enemyColor,
                _ => neutralColor
            };
            if (_block == null) _block = new MaterialPropertyBlock();
            for (int i = 0; i < _renderers.Length; i++)
            {
                Renderer renderer = _renderers[i];
                if (renderer == null)
                {
                    continue;
                }

                // Same properties as OutpostController's ownership tint, so either shader works.
                renderer.GetPropertyBlock(_block);
                _block.SetColor(Shader.PropertyToID("_BaseColor"), color);
                _block.SetColor(Shader.PropertyToID("_Color"), color);
                renderer.SetPropertyBlock(_block);
            }
        }
    }
}
