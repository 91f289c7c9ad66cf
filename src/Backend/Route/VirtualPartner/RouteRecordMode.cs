/*
 * Enums for virtual-partner records: the record mode with Unspecified fixed at 0, the ordering key
 * and direction, and the partner source.
 */
namespace Sydenor.Backend.Route.VirtualPartner
{
    public enum RouteRecordMode
    {
        Unspecified = 0,
        TimeTrial,
        Normal
    }

    public enum VirtualPartnerOrderBy
    {
        Wattkg,  // Power
        Time     // Speed
    }
    
    public enum VirtualPartnerType
    {
        AnotherPerson,  
        MyPersonalBest
    }
    
    public enum VirtualPartnerOrderDirection
    {
        Ascending,
        Descending
    }
}
