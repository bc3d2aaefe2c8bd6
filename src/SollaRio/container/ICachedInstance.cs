namespace SollaRio.container
{
    /// <summary>
    /// What CachedInstanceManager needs of its instances.
    /// </summary>
    public interface ICachedInstance
    {
        bool Active { get; set; }

        /// <summary>
        /// Clears the instance each time it is handed out.
        /// </summary>
        void Reset();
    }
}
