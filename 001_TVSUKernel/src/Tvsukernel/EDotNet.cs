namespace Tvsukernel
{
    /// <summary>
    /// The versions of the .NET Framework the application can run on; the values index the framework names
    /// </summary>
    public enum EDotNet
    {
        /// <summary>
        /// The values are used as indexes, so keep them 0-based and consecutive.
        /// </summary>
        Framework35 = 0,
        Framework4Client = 1,
        Framework4Full = 2
    }
}
