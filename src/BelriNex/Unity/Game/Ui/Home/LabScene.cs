/*
 * Hosts the laboratory layer and carries out its two actions for this lab's index: starting a
 * research and finishing the current one at once. Bind must run before either action, because both
 * read the stored building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Client;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using Unity.GameEngine;
using Unity.Localization;
using UnityEngine;
using Random = Common.Nexus.Random;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class LabScene : SceneBase
    {
        public LabScene()
            : base("Lab", BackingSceneMode.Transparent)
        {
            _layer = InstantiateLayer<LabLayer>(Share.UiLayerManager);
            _layer.Init();
        }

        private LaboratoryBuilding _lab;

        public void Bind(LaboratoryBuilding lab)
        {
            _lab = lab;

            _layer.Bind(lab, OnNow, OnResearch);
        }

        void OnResearch(IWeaponDescription desc)
        {
            // The first call passes false. Only when it returns Ok is the analytics event logged
            // and the same call repeated with true.
            var status = Share.Client.City.Research(_lab.Index, desc.Type, desc.Id, false);

            if (status == ChangeCityReply.Ok)
            {
                FlurryUtils.Research(desc);
                Share.Client.City.Research(_lab.Index, desc.Type, desc.Id, true);
            }
            else
            {
                Debug.LogWarning("need message box error on start research " + status);
            }
        }

        private void OnNow()
        {
            // Uses the same two-step pattern: the call with true runs only after the call with
            // false returns Ok.
            var res = Share.CityService.ImmediateComplete(_lab.Index, false);

            if (res == ChangeCityReply.Ok)
                Share.CityService.ImmediateComplete(_lab.Index, true);
            else
            {
                Debug.LogWarningFormat("Immedaite complete failed: {0}", res);
            }
        }

        private readonly LabLayer _layer;

        protected override void Init()
        {
        }

        protected override IInputState CreateInputState(IList<global::Unity.GameEngine.Touch> touches)
        {
            return null;
        }

        void Changed()
        {
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            Changed();
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
        }
    }
}
