/*
 * Edits T through callbacks: Save runs an action, while SaveIf's callback returns a bool.
 */
using System;

namespace Sydenor.Backend.Storage
{
    public interface IDataEditable<T>
    {
        void Save(Action<T> dataActions);
        void SaveIf(Func<T, bool> dataActionsFunc);
    }
}
