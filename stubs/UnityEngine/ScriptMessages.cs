// Part of the engine stand-in: calls a script's message methods (Awake, Start, Update, ... and Invoke's methods) by name, private or public, as Unity does.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    internal static class ScriptMessages
    {
        private static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> methods = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

        // Calls the message on the script if its class has it; an exception it throws is logged, as Unity does. False if it has no such method.
        internal static bool Send(MonoBehaviour target, string message, params object[] args)
        {
            MethodInfo method = methods.GetOrAdd((target.GetType(), message, args.Length), key => Find(key.Item1, key.Item2, key.Item3));
            if (method == null)
            {
                return false;
            }
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        // The most derived declaration, so that a private method of a base class is found too, and a script's own one before it.
        private static MethodInfo Find(Type type, string message, int parameterCount)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == message && method.GetParameters().Length == parameterCount && !method.ContainsGenericParameters)
                    {
                        return method;
                    }
                }
            }
            return null;
        }
    }
}
