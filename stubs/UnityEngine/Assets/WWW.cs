// Stand-in for Unity's WWW: reads local files (file:// or a path) at once; remote URLs fail, there is no network.
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Done on construction. A readable local file gives its bytes and text; anything else leaves an
    /// error. Images and sounds are not decoded: texture gives nothing, and GetAudioClip gives a silent
    /// clip named after the file when the file was read.
    /// </summary>
    public class WWW : CustomYieldInstruction
    {
        private readonly string _url;
        private readonly byte[] _bytes;
        private readonly string _error;

        public WWW(string url)
        {
            _url = url;
            if (LocalFiles.IsRemote(url))
            {
                _error = "Cannot connect to destination host";
                return;
            }
            var path = LocalFiles.PathOf(url);
            try
            {
                _bytes = File.ReadAllBytes(path);
            }
            catch (System.Exception e)
            {
                _error = "Couldn't open file " + path + ": " + e.Message;
            }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public bool isDone
        {
            get { return true; }
        }

        public string url
        {
            get { return _url; }
        }

        public string error
        {
            get { return _error; }
        }

        public string text
        {
            get { return _bytes != null ? Encoding.UTF8.GetString(_bytes) : string.Empty; }
        }

        public Texture2D texture
        {
            get { return null; }
        }

        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            if (_bytes == null)
                return null;
            return AudioClip.Create(Path.GetFileNameWithoutExtension(LocalFiles.PathOf(_url)), 0, 1, 44100, stream);
        }
    }
}
