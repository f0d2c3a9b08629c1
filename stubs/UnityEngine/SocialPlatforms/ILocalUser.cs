// Stand-in for Unity's UnityEngine.SocialPlatforms namespace; the project only imports it, no member is called.
namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
    }
}
