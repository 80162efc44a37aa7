namespace Enterprise_Store
{
    /// <summary>
    /// The configuration that writeW8CSConfFile serializes.
    /// </summary>
    public class xmlConfFile
    {
    }
}
