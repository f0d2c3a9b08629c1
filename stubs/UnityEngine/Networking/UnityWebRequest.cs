// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest, DownloadHandler, DownloadHandlerAssetBundle): there is no network and no asset bundle reader.
using System;

namespace UnityEngine.Networking
{
    /// <summary>
    /// A request finishes as soon as it is sent: a remote URL fails for want of a network, and a local
    /// file cannot be read as an asset bundle, so no bundle ever arrives.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        private readonly string _url;
        private bool _done;
        private string _error;

        private UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            _url = url;
            this.downloadHandler = downloadHandler;
        }

        public DownloadHandler downloadHandler { get; private set; }

        public bool isDone
        {
            get { return _done; }
        }

        public string error
        {
            get { return _error; }
        }

        public float downloadProgress
        {
            get { return _done ? 1f : 0f; }
        }

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest(uri, new DownloadHandlerAssetBundle(uri, hash, crc));
        }

        public AsyncOperation Send()
        {
            var operation = new UnityWebRequestAsyncOperation();
            _error = LocalFiles.IsRemote(_url)
                ? "Cannot connect to destination host"
                : "Unable to read data: the file is not an asset bundle";
            _done = true;
            operation.Finish();
            return operation;
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal void Finish()
        {
            Complete();
        }
    }

    public abstract class DownloadHandler
    {
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc)
        {
        }

        /// <summary>Always null: no bundle is ever downloaded.</summary>
        public AssetBundle assetBundle
        {
            get { return null; }
        }
    }
}
