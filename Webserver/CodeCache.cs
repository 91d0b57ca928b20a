/*
 * Caches source text per file, keyed by the absolute path from Path.GetFullPath, and supports
 * adding, replacing, renaming and removing entries.
 */
using System.Collections.Generic;

namespace Webserver {
    public class CodeCache {
        private Dictionary<string, string> Cache = new Dictionary<string, string>();

        /// <summary>
        /// Looks up the name exactly as passed, without converting it to a full path, and returns
        /// null when there is no entry.
        /// </summary>
        public string GetCode(string filename) {
            if (Cache.ContainsKey(filename))
                return Cache[filename];
            else
                return null;
        }

        /// <summary>
        /// Keeps an existing entry, so a second put for the same path is ignored; use Change to
        /// replace it.
        /// </summary>
        public void PutCode(string filename, string code) {
            if (!Cache.ContainsKey(System.IO.Path.GetFullPath(filename)))
                Cache.Add(System.IO.Path.GetFullPath(filename), code);
        }

        public void Rename(string newFilename, string oldFilename) {
            // Throws KeyNotFoundException when the old path is missing, and the Add below throws
            // when the new path is already present.
            string code = Cache[System.IO.Path.GetFullPath(oldFilename)];
            Cache.Remove(System.IO.Path.GetFullPath(oldFilename));
            Cache.Add(System.IO.Path.GetFullPath(newFilename), code);
        }

        public void Change(string key, string code) {
            Cache.Remove(System.IO.Path.GetFullPath(key));
            PutCode(key, code);
        }

        public void Delete(string filename) {
            Cache.Remove(System.IO.Path.GetFullPath(filename));
        }
    }
}
