/*
 * Fetches lyrics for a MusicBee track from Netease Cloud Music. RetrieveLyrics searches by title
 * and artist, takes the first result whose name equals the title, and then requests that song's
 * lyrics. Both requests go through Get, which deserializes the JSON reply into the small result
 * classes. When a translation exists, LyricProcessor splits both LRC texts into timestamped
 * entries and appends each translated line to the original line with the same timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace MusicBeePlugin {
    public partial class Plugin {
        const string providerName = "Netease Cloud Music";

        public PluginInfo Initialise(IntPtr apiInterfacePtr) {
            return new PluginInfo { Name = "Netease Lyrics", Type = PluginType.LyricsRetrieval };
        }

        public string[] GetProviders() {
            return new[] { providerName };
        }

        public string RetrieveLyrics(string sourceFileUrl, string artist, string trackTitle, string album, bool synchronisedPreferred, string provider) {
            // MusicBee may call every registered plugin, so requests for any other provider name
            // return null at once.
            if (provider != providerName) return null;
            var search = Get<SearchResult>("/search/get?type=1&s=" + Uri.EscapeDataString(trackTitle + " " + artist));
            if (search.code != 200 || search.result.songCount <= 0) return null;
            // The title match ignores case but is otherwise exact, so a result with extra words in
            // its name is skipped.
            var song = search.result.songs.FirstOrDefault(s => string.Equals(s.name, trackTitle, StringComparison.OrdinalIgnoreCase));
            if (song == null) return null;
            var lyrics = Get<LyricResult>("/song/lyric?lv=-1&tv=-1&id=" + song.id);
            if (lyrics.code != 200 || lyrics.lrc == null) return null;
            // The original lyrics are returned unchanged when the translation is missing or empty.
            return string.IsNullOrEmpty(lyrics.tlyric?.lyric) ? lyrics.lrc.lyric : LyricProcessor.InjectTranslation(lyrics.lrc.lyric, lyrics.tlyric.lyric);
        }

        static T Get<T>(string path) {
            // The NETEASE_API environment variable replaces the default base URL; each path
            // already starts with "/".
            var url = (Environment.GetEnvironmentVariable("NETEASE_API") ?? "http://music.163.com/api") + path;
            return JsonConvert.DeserializeObject<T>(new WebClient { Encoding = Encoding.UTF8 }.DownloadString(url));
        }
    }

    class SearchResult {
        public SearchResultResult result;
        public int code;
    }

    class SearchResultResult {
        public int songCount;
        public IEnumerable<SearchResultSong> songs;
    }

    class SearchResultSong {
        public string name;
        public long id;
    }

    class LyricResult {
        public LyricInner lrc;
        public LyricInner tlyric;
        public int code;
    }

    class LyricInner {
        public string lyric;
    }

    static class LyricProcessor {
        public static string InjectTranslation(string originalLrc, string translationLrc) {
            var originals = Parse(originalLrc);
            var translations = Parse(translationLrc);
            foreach (var originalEntry in originals) {
                // Timestamps are compared as raw text, so "[00:12.3]" and "[00:12.30]" do not
                // pair.
                var translationEntry = translations.FirstOrDefault(entry => entry.timeLabel == originalEntry.timeLabel);
                if (translationEntry != null) {
                    // For example, "Hello" with translation "Bonjour" becomes "Hello/Bonjour".
                    originalEntry.content += "/" + translationEntry.content;
                }
            }
            return string.Join("\n", originals);
        }

        static List<LyricEntry> Parse(string lrc) {
            // Group 2 captures each leading tag, so "[00:01][00:30]Hi" yields two entries sharing
            // "Hi". A tag-only line has no text for group 3 and is dropped.
            return lrc.Split('\n')
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .Select(line => Regex.Matches(line, @"((\[.+?])+)(.+)"))
                .Where((matches) => matches.Count >= 1)
                .Select(matches => matches[0])
                .Where((match) => match.Groups.Count >= 3)
                .Select(match => new { match, content = match.Groups[3].Value })
                .SelectMany(e =>
                    e.match.Groups[2].Captures.Cast<Capture>()
                        .Select((capture) => new LyricEntry(capture.Value, e.content))
                )
                .ToList();
        }
    }

    class LyricEntry {
        public string timeLabel;
        public string content;

        public LyricEntry(string timeLabel, string content) {
            this.timeLabel = timeLabel;
            this.content = content;
        }

        public override string ToString() {
            // This rebuilds "[tag]text", which string.Join relies on to write the merged LRC.
            return timeLabel + content;
        }
    }
}
