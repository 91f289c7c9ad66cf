// Stand-in for Backtrace's ReportFilterType: what kind of report a skip filter is asked about.
namespace Backtrace.Unity.Types
{
    public enum ReportFilterType
    {
        Message,
        Exception
    }
}
