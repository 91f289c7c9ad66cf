/*
 * Describes one video file of a route by quality, URL and size, along with the standard quality
 * constants. AllQualitites lists all four constants, while StreamingQualities leaves out 1440.
 * Each call returns a new array.
 */
namespace Sydenor.Backend.Route.Info
{
    public class RouteVideoData
    {
        public const int MobileQuality = 540;
        public const int DesktopQuality = 720;
        public const int HdQuality = 1080;
        public const int QhdQuality = 1440;

        /// <summary>
        /// True pokud je video vytvořeno v Oflow.
        /// </summary>
        public bool IsOFlow;
        /// <summary>
        /// 720 => SD, 1080 => FULL_HD
        /// </summary>
        public int Quality;
        public string Url;
        public long Size;

        public static int[] AllQualitites()
        {
            return new int[] { MobileQuality, DesktopQuality, HdQuality, QhdQuality };
        }

        public static int[] StreamingQualities()
        {
            return new int[] { MobileQuality, DesktopQuality, HdQuality };
        }
    }
}
