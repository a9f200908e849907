namespace Lanlelia.FileStorage
{
    /// <summary>
    /// The folder under which attachments are kept; bound from the settings section of this name.
    /// </summary>
    public class RootDirConfig
    {
        public string Path { get; set; }
    }
}
