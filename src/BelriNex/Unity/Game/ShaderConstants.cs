/*
 * Looks up the integer ids of the animated material parameters once, when the class is first used.
 * Scripts can then set those parameters by id instead of passing the name on every call.
 */
using UnityEngine;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// Property ids of the material parameters that scripts animate, looked up once.
    /// </summary>
    public static class ShaderConstants
    {
        /// <summary>
        /// Each name must match the shader's property exactly. A name that does not match still
        /// gets an id, but setting it has no visible effect.
        /// </summary>
        public static readonly int MaterialIntensityId = Shader.PropertyToID("_Intensity");
        public static readonly int MaterialShakeAmplitudeId = Shader.PropertyToID("_ShakeAmplitude");
        public static readonly int MaterialShakeRandomPhaseId = Shader.PropertyToID("_ShakeRandomPhase");
        public static readonly int MaterialDmg1Id = Shader.PropertyToID("_Dmg1");
        public static readonly int MaterialDmg2Id = Shader.PropertyToID("_Dmg2");
        public static readonly int MaterialGraveFadeStartId = Shader.PropertyToID("_GraveFadeStart");
        public static readonly int MaterialGraveFadeEndId = Shader.PropertyToID("_GraveFadeEnd");
    }
}
