/*
 * Stores, reads, checks and deletes values of type T keyed by string id.
 */
namespace Sydenor.Backend.Cache
{
public interface ICachedItemDao<T>
    {
        void SaveOrUpdate(string id, T value);
        T Get(string id);
        bool Exists(string id);
        void Delete(string id);
    }
}
