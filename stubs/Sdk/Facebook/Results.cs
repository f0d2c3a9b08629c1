// Stand-in for the Facebook SDK for Unity result types (Facebook.Unity.IResult and kin, AccessToken).
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }

        IDictionary<string, object> ResultDictionary { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }

        Texture2D Texture { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IPayResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    public interface IAppInviteResult : IResult
    {
    }

    public class AccessToken
    {
        /// <summary>Nobody is ever logged in.</summary>
        public static AccessToken CurrentAccessToken
        {
            get { return null; }
        }

        /// <summary>
        /// TokenString, UserId and Permissions have no public setter and no constructor sets them,
        /// so they stay null; the real AccessToken carries them.
        /// </summary>
        public string TokenString { get; private set; }

        public string UserId { get; private set; }

        public IEnumerable<string> Permissions { get; private set; }
    }

    /// <summary>An answer without data: either an error or a cancellation.</summary>
    internal class Result : IGraphResult, ILoginResult, IPayResult, IShareResult, IAppRequestResult, IAppInviteResult
    {
        public Result(string error, bool cancelled)
        {
            Error = error;
            Cancelled = cancelled;
            RawResult = cancelled ? "{\"cancelled\":true}" : "{\"error\":\"" + error + "\"}";
        }

        public string Error { get; private set; }

        public IDictionary<string, object> ResultDictionary
        {
            // Always null, even though RawResult holds JSON; the real results parse RawResult into
            // this dictionary.
            get { return null; }
        }

        public string RawResult { get; private set; }

        public bool Cancelled { get; private set; }

        public IList<object> ResultList
        {
            get { return null; }
        }

        public Texture2D Texture
        {
            get { return null; }
        }

        public AccessToken AccessToken
        {
            get { return null; }
        }

        public override string ToString()
        {
            return RawResult;
        }
    }
}
