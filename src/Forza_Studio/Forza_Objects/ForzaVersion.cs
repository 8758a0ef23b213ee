namespace ForzaStudio
{
    /// <summary>
    /// Identifies which Forza game a ForzaObject's format belongs to.
    /// </summary>
    public enum ForzaVersion
    {
        Unknown,
        Forza3
    }
}
