/*
 * Holds a replaceable list of models exposed read-only; SetModels clears the current entries
 * before copying in the given list.
 */
using System.Collections.Generic;

namespace Game
{
    public sealed class RuntimeModelsContainer : IRuntimeModelsContainer
    {
        private readonly List<IGameModel> _models = new List<IGameModel>();

        public IReadOnlyList<IGameModel> Models => _models;

        public void SetModels(IReadOnlyList<IGameModel> models)
        {
            _models.Clear();
            _models.AddRange(models);
        }
    }
}
