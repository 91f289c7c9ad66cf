/*
 * NLog layout renderer registered as "unityapp" that inserts a Unity application value into log
 * layouts; persistentDataPath is the only name it accepts. The value is looked up once, when the
 * renderer initialises, and the same text is written for every log event.
 */
using System;
using System.Text;
using AiUnity.Common.Attributes;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.LayoutRenderers;
using AiUnity.NLog.Core.Layouts;
using UnityEngine;
using UnityEngine.Scripting;

namespace PeldaRia.Logging
{
    /// <summary>
    /// [Preserve] stops Unity code stripping from removing this type, which NLog reaches only by
    /// reflection.
    /// </summary>
    [LayoutRenderer("unityapp")]
    [Preserve]
    public class UnityApplicationLayoutRenderer : LayoutRenderer
    {
        [RequiredParameter]
        [DefaultParameter]
        public string Variable { get; set; }
        
        private SimpleLayout simpleLayout;


        protected override void InitializeLayoutRenderer()
        {
            base.InitializeLayoutRenderer();
            
            String value;
            if (Variable == "persistentDataPath")
            {
                value = Application.persistentDataPath;
            }
            else
            {
                // Any other variable name makes initialisation fail with this exception.
                throw new InvalidOperationException("Unknown variable name: " + Variable);
            }

            this.simpleLayout = new SimpleLayout(value);
        }

        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            if (simpleLayout == null)
            {
                // Before initialisation nothing is appended.
                return;
            }
            builder.Append(this.simpleLayout.Render(logEvent));
        }
    }
}
