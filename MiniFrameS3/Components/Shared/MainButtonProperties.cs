/*
 * Holds the style and caption strings for three buttons, one pair for each of the buttons numbered
 * 1 to 3.
 */
namespace MiniFrameS3.Components.Shared
{
    public class MainButtonProperties
    {
        public string Button1Style { get; set; }
        public string Button2Style { get; set; }
        public string Button3Style { get; set; }
        public string Button1Caption { get; set; }
        public string Button2Caption { get; set; }
        public string Button3Caption { get; set; }

        public MainButtonProperties() { }
    }
}
