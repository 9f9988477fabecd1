/*
 * Declares the game model contracts: an empty marker interface, a container whose model list is
 * replaced as a whole, and a shared container that returns a model or creates one on request.
 */
using System;
using System.Collections.Generic;

namespace Game
{
    public interface IGameModel
    {
    }

    public interface IRuntimeModelsContainer
    {
        IReadOnlyList<IGameModel> Models { get; }

        void SetModels(IReadOnlyList<IGameModel> models);
    }

    public interface ISharedGameModelsContainer
    {
        TModel GetOrCreate<TModel>(Func<TModel> createModel)
            where TModel : class, IGameModel;
    }
}
