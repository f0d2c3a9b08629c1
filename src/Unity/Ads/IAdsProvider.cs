using System;

namespace Unity.Ads
{
    /// <summary>
    /// Интерфейс для реализации каналов реклам
    /// </summary>
    public interface IAdsProvider
    {
        /// <summary>
        /// Besides the provider, raised with a string argument.
        /// </summary>
        event Action<IAdsProvider, string> OnWatch;
        /// <summary>
        /// Название канала
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Typed channel kept alongside the free-text Name.
        /// </summary>
        AdsChannel Channel { get; }

        /// <summary>
        /// Готов к показу
        /// </summary>
        bool IsReady { get; }
        /// <summary>
        /// Сейчас показывается
        /// </summary>
        bool IsShow { get; }
        /// <summary>
        /// Закачивает рекламу
        /// </summary>
        bool Preloading { get; }
        /// <summary>
        /// Начать скачиввать рекламу
        /// </summary>
        void Preload();
        /// <summary>
        /// Показать рекламу через реалм
        /// </summary>
        bool Show();
        /// <summary>
        /// Оповещает провайдер о событиии уничтожения объекта, ассоциированного скриптом, использующим провайдер
        /// </summary>
        void OnDestroy();
        /// <summary>
        /// Named after Unity's application messages; a caller must forward them through this
        /// interface, as it receives none on its own. OnReward carries a success flag, a string and
        /// a float amount; Show returns a bool.
        /// </summary>
        void OnApplicationPause(bool paused);
        void OnApplicationFocus(bool focus);

        /// <summary>
        /// Rewarded video was watched successfully
        /// </summary>
        event Action<IAdsProvider, bool, string, float> OnReward;

        /// <summary>
        /// Advertisment stored in cache and ready to show
        /// </summary>
        event Action<IAdsProvider> OnLoaded;

        /// <summary>
        /// Ad close callback
        /// </summary>
        event Action<IAdsProvider> OnClosed;

        /// <summary>
        /// Provider initialization/reinitialization event
        /// </summary>
        event Action<IAdsProvider> OnInit;
    }
}
