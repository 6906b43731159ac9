/*
 * An in-process publish/subscribe registry driven by attributes. Register scans an object's
 * methods, including private and inherited ones, for DomainEventHandler attributes and records a
 * target, method and event type for each. Publish invokes every recorded method whose event type
 * accepts the event. UnRegister drops all entries of an object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Modules.Core.Domain.Events
{
    /// Marks a method `void M(TEvent e)` that receives the published events of type TEvent once its object is registered.
    public abstract class DomainEventHandler : Attribute
    {
        /// <summary>
        /// One static list shared by all subclasses, with one entry per attribute. A method
        /// carrying two matching attributes is therefore invoked twice for one event.
        /// </summary>
        private static readonly List<(object Target, MethodInfo Method, Type EventType)> Handlers =
            new List<(object Target, MethodInfo Method, Type EventType)>();

        public Type EventType { get; }

        protected DomainEventHandler(Type eventType)
        {
            EventType = eventType;
        }

        public static void Register(object target)
        {
            // An object that is already registered is skipped, so calling Register again adds no
            // duplicates.
            if (Handlers.Any(handler => handler.Target == target)) return;
            // Walks up the base types with DeclaredOnly, so each method is found once, at the type
            // that declares it.
            for (var type = target.GetType(); type != null; type = type.BaseType)
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    foreach (var attribute in method.GetCustomAttributes<DomainEventHandler>())
                        Handlers.Add((target, method, attribute.EventType));
        }

        public static void UnRegister(object target) => Handlers.RemoveAll(handler => handler.Target == target);

        public static void Publish(object domainEvent)
        {
            // ToArray snapshots the matches, so a handler may register or unregister objects
            // during Publish. IsInstanceOfType also matches subtypes of the event type.
            foreach (var handler in Handlers.Where(handler => handler.EventType.IsInstanceOfType(domainEvent)).ToArray())
                handler.Method.Invoke(handler.Target, new[] { domainEvent });
        }
    }
}
