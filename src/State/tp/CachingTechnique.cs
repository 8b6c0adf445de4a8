namespace com.norvano.vw.tp
{
    /// <summary>Which cache a cache model serves.</summary>
    public enum CachingTechnique
    {
        /// <summary>Replies (out packets) of cacheable services.</summary>
        OUTTDCaching,
        /// <summary>Data kept per user session.</summary>
        USER_SESSION
    }
}
