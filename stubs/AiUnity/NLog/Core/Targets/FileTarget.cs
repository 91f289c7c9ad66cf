// Stand-in for AiUnity's FileTarget: hands on to NLog's FileTarget.
using AiUnity.NLog.Core.Layouts;

namespace AiUnity.NLog.Core.Targets
{
    public class FileTarget : TargetWithLayout
    {
        public Layout FileName { get; set; }

        internal override global::NLog.Targets.Target ToNLog()
        {
            var target = new global::NLog.Targets.FileTarget
            {
                Name = Name,
                FileName = FileName?.ToNLog()
            };
            if (Layout != null)
            {
                target.Layout = Layout.ToNLog();
            }

            return target;
        }
    }
}
