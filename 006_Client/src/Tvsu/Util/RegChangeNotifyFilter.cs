using System;

namespace Tvsu.Util
{
    /// <summary>
    /// Registry Watcher filters
    /// </summary>
    [Flags()]
    public enum RegChangeNotifyFilter
    {
        /// <summary>
        /// Notify the caller if a change was made to a key name.
        /// </summary>
        Key = 1,
        /// <summary>
        /// Notify the caller if a change was made to an attribute of a key. 
        /// </summary>
        Attribute = 2,
        /// <summary>
        /// Notify the caller if a change was made to a value of a key. 
        /// </summary>
        Value = 4,
        /// <summary>
        /// Notify the caller if a change was made to the key's security descriptor. 
        /// </summary>
        Security = 8,
    }
}
