namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// One agenda of the accounting system: its id, the name shown and its folder.
    /// </summary>
    public class Agenda
    {
        public string Guid { get; set; }
        public string DisplayName { get; set; }
        public string Folder { get; set; }
    }
}
