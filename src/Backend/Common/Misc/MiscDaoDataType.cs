/*
 * Data kinds for misc storage; only CustomerCareContact, at zero, exists.
 */
namespace Sydenor.Backend.Common.Misc
{
    public enum MiscDaoDataType
    {
        CustomerCareContact = 0
    }
}
