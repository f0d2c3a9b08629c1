using System;
using System.Collections.Generic;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Ui;
using UnityEngine;
using Common.Nexus;
using Unity.Localization;
using Unity.Utils;
using Resources = BelriNex.Model.Types.Resources;

namespace BelriNex.Unity.Game.Common
{
    /// <summary>
    ///     Отсечка для эффекта сбора ресурсов.
    /// </summary>
    public static class ResourceCollectingUtils
    {
        /// <summary>
        ///     Максимумальное количество прилетающих иконок.
        /// </summary>
        public const int MaxCollectingParticles = 17;

        /// <summary>
        ///     Минимальное количество прилетающих иконок.
        /// </summary>
        public const int MinCollectingParticles = 5;

        /// <summary>
        /// Next real time at which each resource's arriving sound may play again, indexed by
        /// ResourceId.
        /// </summary>
        private static readonly float[] ArrivingSoundsTimes = new float[EnumUtils.Max<ResourceId>() + 1];

        /// <summary>
        ///     Массив максимальных количеств ресурсов в шахтах, используется для определения количества прилетающих иконок.
        /// </summary>
        public static int[] MinesMaxCapacity = new int[EnumUtils.Max<ResourceId>() + 1];

        /// <summary>
        /// Plays at most one arriving sound per resource every 0.5 s of real time, so many icons
        /// landing together make one sound. Real time ignores Time.timeScale, so pausing does not
        /// block it.
        /// </summary>
        public static void PlayArrivingSound(ResourceId res, AudioSounds sound)
        {
            var arrivingSoundsTime = ArrivingSoundsTimes[(int) res];
            if (arrivingSoundsTime < Time.realtimeSinceStartup)
            {
                ArrivingSoundsTimes[(int) res] = Time.realtimeSinceStartup + 0.5f;
                sound.Play();
            }
        }
        /// <summary>
        ///     Обновляет данные о максимумах ресурсов в шахтах
        /// </summary>
        /// <param name="building"></param>
        public static void UpdateMaxMinesCapacity(MineBuilding building)
        {
            MineBuilding mineBuilding = building;
            MineLevel level = mineBuilding.MineLevel;
            int capacity = level.Capacity;
            var res = (int) level.ProductionResource;
            int maxCapacity = MinesMaxCapacity[res];
            if (capacity > maxCapacity)
            {
                MinesMaxCapacity[res] = capacity;
            }
        }

        /// <summary>
        /// Scales the icon count from 5 to 17 by the share of the largest known mine capacity.
        /// Mathf.Lerp clamps that share to 0..1 and the cast truncates. With a capacity of 1000: 0
        /// gives 5, 250 gives 8 (5 + 12 * 0.25), 500 gives 11, and 2000 gives 17.
        /// </summary>
        public static int GetParticlesCount(ResourceId resourceId, int resourceCount)
        {
            var maxCapacity = MinesMaxCapacity[(int) resourceId];
            // No mine of this resource has been recorded yet, so there is nothing to scale against
            // and the full count is used.
            if (maxCapacity == 0)
            {
                return MaxCollectingParticles;
            }
            return (int) Mathf.Lerp(MinCollectingParticles, MaxCollectingParticles, resourceCount/(float) maxCapacity);
        }

        /// <summary>
        ///     Запускает эффект разлетания иконок ресурса в глобальную кнопку с панели ресурсов.
        /// </summary>
        /// <param name="layerTransform">родительский трансформ для эффекта, на нем должен быть MaskRect (RectTransfotm)</param>
        /// <param name="targetTransform">куда лететь частицам</param>
        /// <param name="unityPosition">положение в мире</param>
        /// <param name="resourceId">тип ресурса</param>
        /// <param name="count">количество ресурса</param>
        /// <param name="onParticleArrived">обработчик долета до финиша</param>
        public static void RunCollectingEffect(RectTransform layerTransform, RectTransform targetTransform,
            Vector3 unityPosition, ResourceId resourceId, int count, Action onParticleArrived = null, int numParticles = 0)
        {
            // With no target nothing is spawned and onParticleArrived is never called.
            if (targetTransform != null)
            {
                var ext = Share.Pools.UiPool.GetFromPool(Share.PrefabLinks.GetUiResCollectPrefab(resourceId));
                Vector2 collectedScreenPosition =
                    Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(unityPosition);
                Vector2 collectedAnchoredPosition;
                // The null camera means layerTransform is treated as screen-space overlay.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    layerTransform,
                    collectedScreenPosition,
                    null,
                    out collectedAnchoredPosition);
                // The target must be measured after the effect is parented and placed, because it
                // is expressed in the spawned effect's own local space.
                var rt = ext.RectTransform();
                rt.SetParent(layerTransform, false);
                rt.anchoredPosition = collectedAnchoredPosition;
                Vector2 targetAnchoredPosition;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    rt,
                    RectTransformUtility.WorldToScreenPoint(null, targetTransform.position),
                    null,
                    out targetAnchoredPosition);

                // The same projection as above, kept as Vector3 because the effect needs z, the
                // depth from the camera.
                Vector3 coordToLocalZ = Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(unityPosition);
                var effect = ext.GetComponent<UiCollectingResources>();
                // A numParticles of zero or less means the count is derived from the amount.
                effect.Run(targetAnchoredPosition, coordToLocalZ.z, numParticles <= 0? 
                    GetParticlesCount(resourceId, count): numParticles, onParticleArrived);
            }
        }

        /// <summary>
        ///     Получает строку, содержащую все валидные по модулю ресурсы, разделенные запятой
        /// </summary>
        /// <param name="resources"></param>
        /// <returns></returns>
        public static string ToResourcesString(this Resources resources)
        {
            var stringsList = new List<string>();
            if (resources.Gems.Value > 0)
            {
                stringsList.Add(resources.Gems.Value.ToGemsString());
            }
            if (resources.Gold.Value > 0)
            {
                stringsList.Add(resources.Gold.Value.ToGoldString());
            }
            if (resources.Steam.Value > 0)
            {
                stringsList.Add(resources.Steam.Value.ToSteamString());
            }
            return stringsList.Join(", ");
        }

        public static string ToResourcesStringWithSpace(this Resources resources)
        {
            var stringsList = new List<string>();
            if (resources.Gems.Value > 0)
            {
                stringsList.Add(resources.Gems.Value.ToGemsStringWithSpace());
            }
            if (resources.Gold.Value > 0)
            {
                stringsList.Add(resources.Gold.Value.ToGoldStringWithSpace());
            }
            if (resources.Steam.Value > 0)
            {
                stringsList.Add(resources.Steam.Value.ToSteamStringWithSpace());
            }
            return stringsList.Join(", ");
        }
        public static string ToRewardStringWithSpaces(this Resources resources)
        {
            return resources.ToRewardStringWithSpaces("   ");
        }
        /// <summary>
        /// Unlike the other formats, the icon follows the number and is enlarged by the size tag.
        /// </summary>
        public static string ToRewardStringWithSpaces(this Resources resources, string separator)
        {
            var stringsList = new List<string>();
            if (resources.Gems.Value > 0)
            {
                stringsList.Add(resources.Gems.Value.ToRewardGemsStringWithSpaces());
            }
            if (resources.Gold.Value > 0)
            {
                stringsList.Add(resources.Gold.Value.ToRewardGoldStringWithSpaces());
            }
            if (resources.Steam.Value > 0)
            {
                stringsList.Add(resources.Steam.Value.ToRewardSteamStringWithSpaces());
            }
            return stringsList.Join(separator);
        }
        public static string ToRewardGemsStringWithSpaces(this int value)
        {
            return string.Format("{0} <size=+6>{1}</size>", value.ToStringWithSpaces(), ConfigGraphics.GemsIconTextImage);
        }

        public static string ToRewardGoldStringWithSpaces(this int value)
        {
            return string.Format("{0} <size=+6>{1}</size>", value.ToStringWithSpaces(), ConfigGraphics.GoldIconTextImage);
        }

        public static string ToRewardSteamStringWithSpaces(this int value)
        {
            return string.Format("{0} <size=+6>{1}</size>", value.ToStringWithSpaces(), ConfigGraphics.SteamIconTextImage);
        }

        /// <summary>
        ///     Получает строку с числом простых кристаллов и иконкой ресурса в начале
        /// </summary>
        /// <returns></returns>
        public static string ToGemsString(this int value)
        {
            return string.Format("{0}{1}", ConfigGraphics.GemsIconTextImage, value.ToStringWithSpaces());
        }

        /// <summary>
        ///     Получает строку с количеством золота и иконкой ресурса в начале
        /// </summary>
        /// <returns></returns>
        public static string ToGoldString(this int value)
        {
            return string.Format("{0}{1}", ConfigGraphics.GoldIconTextImage, value.ToStringWithSpaces());
        }

        /// <summary>
        ///     Возвращает количество вещества с иконкой ресурса в начале
        /// </summary>
        /// <returns></returns>
        public static string ToSteamString(this int value)
        {
            return string.Format("{0}{1}", ConfigGraphics.SteamIconTextImage, value.ToStringWithSpaces());
        }

        /// <summary>
        ///     Получает строку с числом простых кристаллов и иконкой ресурса в начале
        /// </summary>
        /// <returns></returns>
        public static string ToGemsStringWithSpace(this int value)
        {
            return string.Format("{0} {1}", ConfigGraphics.GemsIconTextImage, value.ToStringWithSpaces());
        }

        /// <summary>
        ///     Получает строку с числом простых кристаллов и иконкой ресурса в начале
        /// </summary>
        /// <returns></returns>
        public static string ToGemsStringWithSpace(this int value, string rgb)
        {
            return string.Format("{0} <#{1}>{2}</color>", ConfigGraphics.GemsIconTextImage, rgb, value.ToStringWithSpaces());
        }

        /// <summary>
        ///     Получает строку с количеством золота и иконкой ресурса в начале
        /// </summary>
        /// <returns></returns>
        public static string ToGoldStringWithSpace(this int value)
        {
            return string.Format("{0} {1}", ConfigGraphics.GoldIconTextImage, value.ToStringWithSpaces());
        }

        /// <summary>
        ///     Получает строку с количеством золота и иконкой ресурса в начале
        /// </summary>
        /// <returns></returns>
        public static string ToGoldStringWithSpace(this int value, string rgb)
        {
            return string.Format("{0} <#{1}>{2}</color>", ConfigGraphics.GoldIconTextImage, rgb, value.ToStringWithSpaces());
        }

        /// <summary>
        ///     Возвращает количество вещества с иконкой ресурса в начале
        /// </summary>
        /// <returns></returns>
        public static string ToSteamStringWithSpace(this int value)
        {
            return string.Format("{0} {1}", ConfigGraphics.SteamIconTextImage, value.ToStringWithSpaces());
        }

        /// <summary>
        ///     Возвращает количество вещества с иконкой ресурса в начале
        /// </summary>
        /// <returns></returns>
        public static string ToSteamStringWithSpace(this int value, string rgb)
        {
            return string.Format("{0} <#{1}>{2}</color>", ConfigGraphics.SteamIconTextImage, rgb, value.ToStringWithSpaces());
        }

        /// <summary>
        ///     Возвращает строку ресурса, в зависимости от предоставленного его типа.
        /// </summary>
        public static string ToResourceString(this int value, ResourceId resourceId)
        {
            // Other resources get the plain number with no icon. This overload, unlike the others,
            // does not use ToStringWithSpaces.
            switch (resourceId)
            {
                case ResourceId.Gems:
                    return value.ToGemsString();
                case ResourceId.Gold:
                    return value.ToGoldString();
                case ResourceId.Steam:
                    return value.ToSteamString();
            }
            return value.ToString();
        }

        /// <summary>
        ///     Возвращает строку ресурса, в зависимости от предоставленного его типа.
        /// </summary>
        public static string ToResourceStringWithSpaces(this int value, ResourceId resourceId)
        {
            switch (resourceId)
            {
                case ResourceId.Gems:
                    return value.ToGemsStringWithSpace();
                case ResourceId.Gold:
                    return value.ToGoldStringWithSpace();
                case ResourceId.Steam:
                    return value.ToSteamStringWithSpace();
            }
            return value.ToStringWithSpaces();
        }
        /// <summary>
        ///     Возвращает строку ресурса, в зависимости от предоставленного его типа и цвета.
        /// </summary>
        public static string ToResourceStringWithSpaces(this int value, ResourceId resourceId, string rgb)
        {
            switch (resourceId)
            {
                case ResourceId.Gems:
                    return value.ToGemsStringWithSpace(rgb);
                case ResourceId.Gold:
                    return value.ToGoldStringWithSpace(rgb);
                case ResourceId.Steam:
                    return value.ToSteamStringWithSpace(rgb);
            }
            return value.ToStringWithSpaces();
        }
        /// <summary>
        ///     Возвращает строку ресурса, в зависимости от предоставленного его типа и цвета.
        /// </summary>
        public static string ToResourceStringWithSpaces(this int value, ResourceId resourceId, Color color)
        {
            // ColorUtility gives "RRGGBB" without "#" or alpha, matching the rgb overloads.
            var rgb = ColorUtility.ToHtmlStringRGB(color);
            switch (resourceId)
            {
                case ResourceId.Gems:
                    return value.ToGemsStringWithSpace(rgb);
                case ResourceId.Gold:
                    return value.ToGoldStringWithSpace(rgb);
                case ResourceId.Steam:
                    return value.ToSteamStringWithSpace(rgb);
            }
            return value.ToStringWithSpaces();
        }

        /// <summary>
        ///     Проигрывает звук получения ресурса
        /// </summary>
        /// <param name="resourceId"></param>
        public static void PlayResourceSound(ResourceId resourceId)
        {
            switch (resourceId)
            {
                case ResourceId.Gems:
                    AudioSounds.ResGotCrystal.Play();
                    break;
                case ResourceId.Gold:
                    AudioSounds.ResGotGold.Play();
                    break;
                case ResourceId.Steam:
                    AudioSounds.ResGotSteam.Play();
                    break;
            }
        }

        /// <summary>
        ///     Рисует на слое летящие багажники с ресурсами
        /// </summary>
        /// <param name="layer">слой, который отвечает за отрисовку</param>
        /// <param name="resources">ресурсы, при сборе которых появляются багажники</param>
        /// <param name="startX">точка старта, X координата</param>
        /// <param name="startY">точка старта, Y координата</param>
        /// <param name="deltaX">сдвиг каждого следующего багажника относительно предыдущего, X оси</param>
        /// <param name="deltaY">сдвиг каждого следующего багажника относительно предыдущего, Y оси</param>
        public static void ShowCollectedResources(ICollectResources2D layer, Resources resources,
            float startX, float startY, float deltaX, float deltaY)
        {
            Camera camera = Share.Graphics.Camera3D.CameraRaw;

            float x = startX;
            float y = startY;

            // x and y are viewport coordinates (0..1). They advance only for resources actually
            // shown, so there are no gaps. For example, with start 0.5, delta 0.1, and only gold
            // and steam, the positions are 0.5 and then 0.6.
            foreach (ResourceId resourceId in Resources.All)
            {
                if (resources[resourceId] > 0)
                {
                    // The point is placed 2 units past the near clip plane so it stays in front of
                    // the camera.
                    Vector3 worldPoint = camera.ViewportToWorldPoint(new Vector3(x, y, camera.nearClipPlane + 2));
                    x += deltaX;
                    y += deltaY;
                    layer.ShowResourceCollectEffect2D(resourceId, resources[resourceId], worldPoint);
                    PlayResourceSound(resourceId);
                }
            }
        }
    }
}
