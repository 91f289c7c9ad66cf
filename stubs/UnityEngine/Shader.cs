// Stand-in for the Unity engine's Shader: a named shader and the name-to-id table of shader properties; nothing is compiled or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();

        public Shader(string name)
        {
            this.name = name;
        }

        // Every shader name resolves to a named placeholder, as no shader files exist here.
        public static Shader Find(string name)
        {
            return new Shader(name);
        }

        // Each property name gets one id for the whole run, as in Unity.
        public static int PropertyToID(string name)
        {
            lock (PropertyIds)
            {
                int id;
                if (!PropertyIds.TryGetValue(name, out id))
                {
                    id = PropertyIds.Count + 1;
                    PropertyIds[name] = id;
                }
                return id;
            }
        }
    }
}
