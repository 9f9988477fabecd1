/*
 * Registers TClass in a VContainer builder, exposed as TInterface. Once the container is built, it
 * resolves TInterface and passes the instance to the optional callback if it implements
 * IGameModel.
 */
using System;
using VContainer;
using Whaledevelop;

namespace Game
{
    public abstract class GameModel<TClass, TInterface> : SyncLifetime, IGameModel
    {
        public void Register(IContainerBuilder builder, Action<IGameModel> onRegistered = null, Lifetime lifetime = Lifetime.Singleton)
        {
            builder.Register<TClass>(lifetime)
                .As<TInterface>();

            builder.RegisterBuildCallback(resolver =>
            {
                if (resolver.Resolve<TInterface>() is IGameModel model)
                    onRegistered?.Invoke(model);
            });
        }
    }
}
