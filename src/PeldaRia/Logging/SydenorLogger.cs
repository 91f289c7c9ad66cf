/*
 * Creates NLog loggers named after a type, a method's declaring type or an object's runtime type,
 * all passed to NLogManager by name. The parameterless overload names the logger after the class
 * that calls it, so a static field can call GetLogger() without repeating its own type.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using AiUnity.NLog.Core;
using UnityEngine;

namespace PeldaRia.Logging
{
    public static class SydenorLogger
    {
        public static NLogger GetLogger(string name)
        {
            return NLogManager.Instance.GetLogger(name);
        }

        public static NLogger GetLogger(Type type)
        {
            return GetLogger(GetNiceTypeName(type, true));
        }

        public static NLogger GetLogger(System.Reflection.MethodBase method)
        {
            return GetLogger(method.DeclaringType);
        }

        public static NLogger GetLogger(object obj)
        {
            return GetLogger(obj.GetType());
        }

        /// <summary>
        /// NoInlining keeps this method in its own stack frame, so frame 1 is the caller; in a
        /// static field initialiser that is the type's static constructor, whose DeclaringType is
        /// the class itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NLogger GetLogger()
        {
            try
            {
                return GetLogger(new System.Diagnostics.StackFrame(1, false).GetMethod().DeclaringType);
            }
            catch (Exception e)
            {
                // If stack inspection fails, the logger is named after this class and the failure
                // is logged through it.
                var typeLogger = GetLogger(typeof(SydenorLogger));
                typeLogger.Error(e, $"Unable to init logger properly, using default {typeof(SydenorLogger)}");
                return typeLogger;
            }
        }

        private static string GetNiceTypeName(Type type, bool full = false)
        {
            string name = full ? type.FullName : type.Name;
            if (type.IsGenericType)
            {
                // Cuts the "`1" arity suffix and appends the short argument names recursively, so
                // Dictionary<string,int> with full names gives
                // "System.Collections.Generic.Dictionary<String,Int32>".
                name = name.Substring(0, name.IndexOf('`'));
                name = name + "<" +
                       string.Join(",", type.GetGenericArguments().Select(arg => GetNiceTypeName(arg))) + ">";
            }

            return name;
        }
    }
}
