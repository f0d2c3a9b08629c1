// Stand-in for Unity's AssetBundle, its load requests, Caching and Hash128: no bundle file can be read, the cache holds nothing.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>No bundle format can be read here, so loading from a file gives no bundle.</summary>
    public class AssetBundle : Object
    {
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc)
        {
            Debug.LogError("Unable to open archive file: " + path);
            var request = new AssetBundleCreateRequest();
            request.Finish();
            return request;
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            var request = new AssetBundleRequest();
            request.Finish();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            Destroy(this);
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle
        {
            get { return null; }
        }

        internal void Finish()
        {
            Complete();
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object[] allAssets
        {
            get { return new Object[0]; }
        }

        internal void Finish()
        {
            Complete();
        }
    }

    /// <summary>The download cache: ready at once and always empty.</summary>
    public static class Caching
    {
        public static bool enabled
        {
            get { return true; }
        }

        public static bool ready
        {
            get { return true; }
        }

        /// <summary>True only when this URL's version is cached; nothing ever is.</summary>
        public static bool MarkAsUsed(string url, Hash128 hash)
        {
            return false;
        }
    }

    /// <summary>A 128-bit hash written as 32 hex digits.</summary>
    public struct Hash128
    {
        private readonly uint _u0;
        private readonly uint _u1;
        private readonly uint _u2;
        private readonly uint _u3;

        private Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            _u0 = u32_0;
            _u1 = u32_1;
            _u2 = u32_2;
            _u3 = u32_3;
        }

        /// <summary>Reads up to 32 hex digits; missing or bad digits count as zero.</summary>
        public static Hash128 Parse(string hashString)
        {
            var parts = new uint[4];
            hashString = hashString ?? string.Empty;
            for (var i = 0; i < 4; i++)
            {
                var start = i * 8;
                if (start >= hashString.Length)
                    break;
                var chunk = hashString.Substring(start, Math.Min(8, hashString.Length - start)).PadRight(8, '0');
                uint value;
                if (uint.TryParse(chunk, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                    parts[i] = value;
            }
            return new Hash128(parts[0], parts[1], parts[2], parts[3]);
        }

        public override string ToString()
        {
            return _u0.ToString("x8") + _u1.ToString("x8") + _u2.ToString("x8") + _u3.ToString("x8");
        }
    }
}
