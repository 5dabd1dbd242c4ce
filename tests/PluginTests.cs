/*
 * Tests lyrics retrieval end to end: it writes lyric and translation files to the working
 * directory and starts a Python server on port 18765 that serves them. It then points the plug-in
 * at that server through NETEASE_API, checks the returned lyrics, and kills the server at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using MusicBeePlugin;
using Xunit;

public class PluginTests {
    [Fact]
    public void RetrievesLyricsWithTranslationsJoined() {
        File.WriteAllText("Band - Song.lrc", "[ar:Band]\n[00:01][00:03]Hi\n[00:02]World");
        File.WriteAllText("Band - Song.tlrc", "[00:01]Salut\n[00:01]Allo\n[00:03]Adieu");
        File.WriteAllText("Band - Love Song.lrc", "[00:01]Love\n");
        var server = Process.Start("python3", "../../../../stubs/netease.py . 18765");
        Environment.SetEnvironmentVariable("NETEASE_API", "http://127.0.0.1:18765/api");
        try {
            // Fixed wait, so the server is listening before the first request.
            System.Threading.Thread.Sleep(2000);
            var plugin = new Plugin();
            Assert.Equal(Plugin.PluginType.LyricsRetrieval, plugin.Initialise(IntPtr.Zero).Type);
            var provider = plugin.GetProviders()[0];
            Func<string, string, string> retrieve = (title, name) => plugin.RetrieveLyrics(null, "Band", title, null, true, name);
            // The title "song" still finds the "Song" files. Each timestamp of the repeated-tag
            // line gets its own line. At 00:01, which has two translations, only the first one,
            // Salut, is joined.
            Assert.Equal("[00:01]Hi/Salut\n[00:03]Hi/Adieu\n[00:02]World", retrieve("song", provider));
            Assert.Equal("[00:01]Love\n", retrieve("Love Song", provider));
            Assert.Null(retrieve("Missing", provider));
            Assert.Null(retrieve("Song", "Other"));
        } finally {
            server.Kill();
        }
    }
}
