/*
 * Objects that have a string key and blend toward another instance by factor t.
 */
namespace WELVALIO.Scripts.Params {
    public interface IGlobalLightLerp {
        string GetLightKey();
        void Lerp(IGlobalLightLerp to, float t);
    }
}
