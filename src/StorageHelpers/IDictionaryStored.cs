/*
 * An object that is saved as a dictionary of its fields and restored from one.
 */
using System.Collections.Generic;

namespace StorageHelpers
{
    public interface IDictionaryStored
    {
        void Deserialize(Dictionary<string, object> storage);
        Dictionary<string, object> Serialize();
    }
}
