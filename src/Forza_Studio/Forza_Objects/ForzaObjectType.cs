namespace ForzaStudio
{
    /// <summary>
    /// Identifies what type of ForzaObject you are using.
    /// Useful for arrays and collections.
    /// </summary>
    public enum ForzaObjectType
    {
        /// <summary>
        /// Car parts read vertices as Car, and track parts read them as TrackObject.
        /// </summary>
        Car,
        Track,
        TrackObject,
        Texture
    }
}
