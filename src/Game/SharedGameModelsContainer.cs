/*
 * Caches one model per requested type. The first GetOrCreate for a type calls the factory and
 * stores the result, and later calls return the stored instance without calling it.
 */
using System;
using System.Collections.Generic;

namespace Game
{
    public sealed class SharedGameModelsContainer : ISharedGameModelsContainer
    {
        private readonly Dictionary<Type, IGameModel> _models = new Dictionary<Type, IGameModel>();

        public TModel GetOrCreate<TModel>(Func<TModel> createModel)
            where TModel : class, IGameModel
        {
            Type modelType = typeof(TModel);
            if (_models.TryGetValue(modelType, out IGameModel existing))
                return (TModel)existing;

            TModel model = createModel();
            _models.Add(modelType, model);
            return model;
        }
    }
}
