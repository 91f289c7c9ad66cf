// Stand-in for AiUnity's ConfigurationItemFactory: registers [LayoutRenderer] classes with NLog so layouts can use them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AiUnity.NLog.Core.LayoutRenderers;
using NLog;

namespace AiUnity.NLog.Core.Config
{
    public class ConfigurationItemFactory
    {
        // Renderer name -> the property marked [DefaultParameter].
        private readonly Dictionary<string, string> defaultParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static ConfigurationItemFactory Default { get; } = new ConfigurationItemFactory();

        public void RegisterItemsFromAssembly(Assembly assembly)
        {
            // Only layout renderers marked with [LayoutRenderer] are registered here; targets,
            // filters and the other item kinds that NLog's own factory registers from an assembly
            // are skipped.
            foreach (var type in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(global::NLog.LayoutRenderers.LayoutRenderer).IsAssignableFrom(t)))
            {
                var name = type.GetCustomAttribute<LayoutRendererAttribute>()?.Name;
                if (name == null)
                {
                    continue;
                }

                global::NLog.LogManager.Setup().SetupExtensions(extensions => extensions.RegisterLayoutRenderer(name, type));
                var property = type.GetProperties().FirstOrDefault(p => p.IsDefined(typeof(DefaultParameterAttribute)));
                if (property != null)
                {
                    lock (defaultParameters)
                    {
                        defaultParameters[name] = property.Name;
                    }
                }
            }
        }

        // NLog knows only its own [DefaultParameter], so ${name:value} becomes ${name:Property=value} for registered renderers.
        internal string NameDefaultParameters(string text)
        {
            lock (defaultParameters)
            {
                foreach (var pair in defaultParameters)
                {
                    text = Regex.Replace(text, @"\$\{" + Regex.Escape(pair.Key) + @":(?=[^=:}]*[:}])", "${" + pair.Key + ":" + pair.Value + "=", RegexOptions.IgnoreCase);
                }
            }

            return text;
        }
    }
}
