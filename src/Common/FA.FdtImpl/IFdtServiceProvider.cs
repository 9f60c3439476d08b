namespace FA.FdtImpl.Services
{
    /// <summary>
    /// An FDT service provider that the frame hands in (an FDT 1.2 implementation service or the FDT 2.0 one).
    /// </summary>
    public interface IFdtServiceProvider
    {
        /// <summary>
        /// Shuts the service provider down.
        /// </summary>
        void Uninitialize();
    }
}
