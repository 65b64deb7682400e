namespace CEScripting
{
    /// <summary>
    /// The bytes of an in-memory build of the project's scripts; InMemoryAssembly is null when the build failed
    /// </summary>
    public class InMemoryBuildResult
    {
        public byte[] InMemoryAssembly { get; set; }
        public byte[] InMemorySymbolStore { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
    }
}
