namespace HyperFlasher.Common.Constants
{
    /// <summary>
    /// The edition the program is built for, read from the "mode" app setting.
    /// </summary>
    public enum BuildType
    {
        Default,
        Prototype,
        BlackWhiteRed
    }
}
