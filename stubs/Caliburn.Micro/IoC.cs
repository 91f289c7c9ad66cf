// Stand-in for Caliburn.Micro's IoC: the static service locator that the bootstrapper points at its container.
using System;

namespace Caliburn.Micro
{
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (service, key) =>
            throw new InvalidOperationException("IoC is not initialized.");

        public static T Get<T>(string key = null)
        {
            return (T)GetInstance(typeof(T), key);
        }
    }
}
