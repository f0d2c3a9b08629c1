using UnityEngine;
using UnityEngine.Rendering;

namespace BelriNex.Unity.Game.Common
{
    public class SkyboxAmbient : MonoBehaviour
    {
        /// <summary>
        /// Назначенный скайбокс
        /// </summary>
        public Material SkyBoxMaterial;

        /// <summary>
        /// кубическая текстура, которая вставляется на отображение луж и блесков 
        /// неба в поверхностях, в основном это было нужно для железного моста и его луж
        /// https://docs.unity3d.com/Manual/class-Reflect
        /// </summary>
        public Cubemap CubemapTexture;

        /// <summary>
        /// если не выбран скайбок, работает данный цвет, тупая однотонная
        /// подсветка для всех объектов на сцене
        /// </summary>
        public Color AmbientColor;

        /// <summary>
        ///  Enable realtime reflection probes.
        /// </summary>
        public bool EnableRealtimeReflectionProbes;

        /// <summary>
        /// интенсивность окружения, используется железным мостом
        /// </summary>
        public float AmbientIntensity = 1f;

        /// <summary>
        /// RenderSettings are global, so the most recently enabled instance decides the scene's sky
        /// and ambient light.
        /// </summary>
        public void OnEnable()
        {
            UpdateSkyBox();
        }

        private void UpdateSkyBox()
        {
            RenderSettings.skybox = SkyBoxMaterial;
            
            RenderSettings.ambientIntensity = AmbientIntensity;
            QualitySettings.realtimeReflectionProbes = EnableRealtimeReflectionProbes;
            // Reflections always come from CubemapTexture, whether or not a skybox is set.
            RenderSettings.defaultReflectionMode = DefaultReflectionMode.Custom;
            RenderSettings.customReflection = CubemapTexture;

            if (SkyBoxMaterial == null)
            {
                RenderSettings.ambientMode = AmbientMode.Flat;
                RenderSettings.ambientLight = AmbientColor;
            }
            else
            {
                RenderSettings.ambientMode = AmbientMode.Skybox;
            }
            // Recomputes the ambient and reflection data so the new settings take effect.
            DynamicGI.UpdateEnvironment();
        }
    }
}
