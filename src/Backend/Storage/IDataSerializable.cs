/*
 * Produces a T data form; T is covariant, so IDataSerializable<Derived> converts to
 * IDataSerializable<Base>.
 */
namespace Sydenor.Backend.Storage
{
    public interface IDataSerializable<out T>
    {        
        T ToData();
    }
}
