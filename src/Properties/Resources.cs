namespace DorreTor.Properties
{
    /// <summary>
    /// Names the embedded Resources.resx for ResourceManager: the strings "update" and "setup",
    /// the "logo" icon and the "press", "move" and "winner" sounds.
    /// </summary>
    internal class Resources
    {
    }
}
