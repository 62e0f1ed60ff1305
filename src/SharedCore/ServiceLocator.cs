using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SharedCore {
    /// <summary>
    /// All members are static, so one registry is shared by the whole app.
    /// </summary>
    public class ServiceLocator {

        /// <summary>
        /// Get<T> retrieves an object of generic type T from its list of already stored objects.
        /// </summary>
        /// <typeparam name="T">The generic type of the abject to get</typeparam>
        /// <returns>Returns the object of type T.</returns>
        public static T Get<T>() {

            // This searches newest first, so when several services match T, for example through a
            // base type or interface, the latest added wins.
            for (var i = services.Count - 1; i >= 0; i--) {
                if (ObjectMatchesType<T>(services[i])) {
                    return (T)services[i];
                }
            }

            // This throws rather than returning default; call Has<T>() first when absence is
            // expected.
            throw new Exception("Failed to get service of type: " + typeof(T).FullName);
        }

        private static readonly List<object> services = new List<object>();

        public static bool ObjectMatchesType<T>(object item) {
            // "is" also matches subclasses and implemented interfaces, and never matches null.
            return item is T;
        }

        /// <summary>
        /// Determines if our service locator has an object of type T
        /// </summary>
        /// <typeparam name="T">The generic type of the object</typeparam>
        /// <returns>true if we have it, false if we don't.</returns>
        public static bool Has<T>() {
            return services.Any(ObjectMatchesType<T>);
        }

        /// <summary>
        /// Useful for deleting object from our list.
        /// </summary>
        /// <typeparam name="T">The generic type for the object if we wish to remove it from our list.</typeparam>
        public static void Remove<T>() {
            // This removes every entry assignable to T, not just exact type matches.
            services.RemoveAll(ObjectMatchesType<T>);
        }

        /// <summary>
        /// Adds service that is also an "auto-instantiated" monobehavior, the passed in T object becomes a singleton. Should only be used for MonoBehaviors.
        /// </summary>
        /// <typeparam name="T">The generic type of the object to add.</typeparam>
        /// <param name="service">T object to add.</param>
        public static T Add<T>(T service) where T : MonoBehaviour {
            // Removing first leaves at most one entry assignable to T, so Get<T>() returns this
            // service.
            Remove<T>();
            services.Add(service);
            return service;
        }

        /// <summary>
        /// Use this function to Add objects to the service locator. If the added object is a MonoBehaviour please use Add<T>(T service) : a service and a monobehaviour type of object
        /// </summary>
        /// <typeparam name="T">The generic type of the object to add</typeparam>
        /// <param name="service">T object to add</param>
        /// <returns>returns the same T object that was added</returns>
        public static T AddRaw<T>(T service) {
            // A null service is stored here but can never be found or removed through a type
            // check.
            Remove<T>();
            services.Add(service);
            return service;
        }

    }
}
