// Stand-in for the MusicBee plug-in types used here.
namespace MusicBeePlugin {
    public partial class Plugin {
        public class PluginInfo {
            public string Name;
            public PluginType Type;
        }

        public enum PluginType {
            LyricsRetrieval
        }
    }
}
