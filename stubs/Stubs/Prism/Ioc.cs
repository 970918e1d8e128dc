// Stand-in for Prism's container and module types (Prism is not served here): registered instances,
// constructor injection for everything else, and the views registered for region navigation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterInstance<TInterface>(TInterface instance);
        void RegisterForNavigation<TView, TViewModel>();
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public class Container : IContainerRegistry, IContainerProvider
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        /// <summary>View type and view model type of each navigation target, by the view's type name.</summary>
        public Dictionary<string, (Type View, Type ViewModel)> Navigation { get; } = new Dictionary<string, (Type View, Type ViewModel)>();

        public void RegisterInstance<TInterface>(TInterface instance) => _instances[typeof(TInterface)] = instance;

        public void RegisterForNavigation<TView, TViewModel>() => Navigation[typeof(TView).Name] = (typeof(TView), typeof(TViewModel));

        public object Resolve(Type type)
        {
            if (_instances.TryGetValue(type, out var instance)) return instance;
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}

namespace Prism.Modularity
{
    using Prism.Ioc;

    public interface IModule
    {
        void OnInitialized(IContainerProvider containerProvider);
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
