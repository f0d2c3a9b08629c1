// Stand-in helper (no Unity counterpart): how the stand-in WWW and UnityWebRequest tell remote URLs from local files.
using System;

namespace UnityEngine
{
    internal static class LocalFiles
    {
        public static bool IsRemote(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && !uri.IsFile;
        }

        /// <summary>The file path of a file:// URL or of a plain path.</summary>
        public static string PathOf(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile)
                return uri.LocalPath;
            var query = url.IndexOf('?');
            return query >= 0 ? url.Substring(0, query) : url;
        }
    }
}
