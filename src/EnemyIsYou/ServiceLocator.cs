/*
 * Static registry keyed by type. Register stores one instance per type and replaces any earlier
 * one, while Resolve throws when nothing is registered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EnemyIsYou
{
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> _services = new();

        /// <summary>
        /// The key is the generic argument, not the runtime type, so an instance registered as a
        /// base type resolves only through that base type.
        /// </summary>
        public static void Register<T>(T instance) => _services[typeof(T)] = instance;

        public static T Resolve<T>()
        {
            if (_services.TryGetValue(typeof(T), out var service)) return (T)service;
            throw new InvalidOperationException($"Service of type {typeof(T)} is not registered.");
        }

        public static void Clear() => _services.Clear();

        //чтобы при перезагрузке домена не было мусорных ссылок
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset() => _services.Clear();
    }
}
