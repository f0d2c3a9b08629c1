/*
 * Shows the battle result screen and plays its reveal. Setup turns on the victory or defeat view,
 * the league bonus and the wall-post toggle, and passes the summary to the nested TextsFiller.
 * Update then lets TextsFiller count gold, steam, damage and rating up from zero over 0.8 s, after
 * a 0.7 s delay. Closing is held back: the background button stays disabled until the client
 * raises BattleReleased, and a close tapped before that is replayed by the handler. Victory
 * particles are placed in 3D from the screen position of a UI rect, and are placed again whenever
 * the camera aspect changes.
 */
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Unity.Localization;

namespace BelriNex.Unity.Game.Ui.Battle
{
    public class BattleCompleteLayer : BattleCompleteLayerBase
    {
        /// <summary>
        /// Counts the result labels up from zero to their final values. It holds label references
        /// copied from the outer layer. Setup must run before Update, because Update reads the
        /// start time and the chosen damage label that Setup sets. A start time of 0 means no
        /// animation is running.
        /// </summary>
        private class TextsFiller
        {
			/// <summary>
			/// Length of the count-up in seconds, measured from _animationStartTime.
			/// </summary>
			private const float AnimationTime = 0.8f;

			public TextMeshProUGUI Damage;
            public TextMeshProUGUI DamageValue100;
            public TextMeshProUGUI GainGold;
            public TextMeshProUGUI GainSteam;
            public TextMeshProUGUI RatingChange;
            public GameObject RatingBlock;

            /// <summary>
            /// Whichever damage label is visible. Setup picks it so that every text method writes
            /// only to the shown one.
            /// </summary>
            private TextMeshProUGUI _currentDamageLabel;

            private int _damageMaxValue;
            private int _goldMaxValue;
            private int _steamMaxValue;
            private int _ratingMaxValue;

            private float _animationStartTime;

            public void Setup(BelriNex.Model.Battle.Battle battle)
            {
                // A damage of exactly 100 uses its own label. Any other value uses the regular
                // Damage label.
                bool is100 = battle.Summary.Damage == 100;
                DamageValue100.gameObject.SetActive(is100);
                Damage.gameObject.SetActive(!is100);
                _currentDamageLabel = is100 ? DamageValue100 : Damage;

                // RatingBlock is optional. The text methods write RatingChange only while the
                // block is active, so a zero rating change leaves that label untouched.
                if (battle.Summary.AttackerRatingChange == 0 && RatingBlock != null)
                {
                    RatingBlock.SetActive(false);
                }
                else if (RatingBlock != null)
                {
                    RatingBlock.SetActive(true);
                }
                // Must run after the damage label is chosen and RatingBlock is toggled, since it
                // reads both. The labels stay blank during the start delay.
                ClearTexts();

				// Asks the home scene for a rating prompt only after a win outside the tutorial,
				// and only once the home scene exists.
				if (!QuestsUtils.InTutorial() && battle.Summary.Stars > 0 && Share.PrimaryScenes.HomeSceneMade())
				{
					Share.PrimaryScenes.HomeScene.SetGoodTimeForRateMe();
				}

				_damageMaxValue = battle.Summary.Damage;
                // Resource amounts are cast to int, so any fractional part is dropped from what is
                // shown.
                _goldMaxValue = (int)battle.Summary.Resources.Gold;
                _steamMaxValue = (int)battle.Summary.Resources.Steam;
                _ratingMaxValue = battle.Summary.AttackerRatingChange;

                // Counting starts 0.7 s from now. The value is also above zero, which Update reads
                // as running.
                _animationStartTime = Time.time + 0.7f;
            }

            public void Update()
            {
                // Does nothing while idle (0) or before the delayed start.
                if (_animationStartTime > 0 && Time.time >= _animationStartTime)
                {
                    // Once the duration has passed, the exact final values are written once and
                    // the state goes back to idle, so later frames skip all work.
                    if (Time.time >= _animationStartTime + AnimationTime)
                    {
                        SetAllToMax();
                        _animationStartTime = 0;
                    }
                    else
                    {
                        // t is the elapsed fraction, from 0 to 1. For example, 0.4 s into the 0.8
                        // s run gives t = 0.5, so a gold total of 1000 is drawn as 500.
                        SetAllToPercent((Time.time - _animationStartTime) / AnimationTime);
                    }
                }
            }

            /// <summary>
            /// Each value is scaled by t and truncated by the int cast. Exact totals appear only
            /// through SetAllToMax.
            /// </summary>
            void SetAllToPercent(float t)
            {
                GainGold.text = TimeUtils.ToStringWithSpaces((int)(_goldMaxValue * t));
                GainSteam.text = TimeUtils.ToStringWithSpaces((int)(_steamMaxValue * t));
                _currentDamageLabel.text = (int)(_damageMaxValue * t) + "%";
                if (RatingBlock != null && RatingBlock.activeSelf)
                {
                    // The custom format puts a plus sign on gains and a minus on losses, and shows
                    // a bare 0: 12 gives "+12", -5 gives "-5".
                    RatingChange.text = ((int)(_ratingMaxValue * t)).ToString("+#;-#;0");
                }
            }

            void SetAllToMax()
            {
                GainGold.text = TimeUtils.ToStringWithSpaces(_goldMaxValue);
                GainSteam.text = TimeUtils.ToStringWithSpaces(_steamMaxValue);
                _currentDamageLabel.text = _damageMaxValue + "%";
                if (RatingBlock != null && RatingBlock.activeSelf)
                {
                    RatingChange.text = _ratingMaxValue.ToString("+#;-#;0");
                }
            }

            void ClearTexts()
            {
                GainGold.text = string.Empty;
                GainSteam.text = string.Empty;
                _currentDamageLabel.text = string.Empty;
                if (RatingBlock != null && RatingBlock.activeSelf)
                {
                    RatingChange.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Depth in world units in front of the main camera at which the particles are placed.
        /// </summary>
        private const float ParticlesDistanceFromCamera = 20f;
        public GameObject Victory;
        public GameObject Defeated;

        public TextMeshProUGUI GainGold;
        public TextMeshProUGUI GainSteam;

        public TextMeshProUGUI RatingChange;
        public TextMeshProUGUI DamageValue100;
        public GameObject RatingBlock;

        public GameObject LeagueBonus;
        public LeagueIcon LeagueIcon;
        public TextMeshProUGUI BonusPercent;
        public ResourceAmount BonusGold;
        public ResourceAmount BonusSteam;

        public Button BackgroundButton;

        public RectTransform ParticlesPosition;

		public Toggle WallPostChecker;

        /// <summary>
        /// Created on the first Setup and reused on every later Setup of this layer.
        /// </summary>
        private TextsFiller _textsFiller;
        private GameObject _particles;

        /// <summary>
        /// Aspect seen on the last check. Update compares against it to detect a screen resize or
        /// rotation.
        /// </summary>
        private float _lastCameraAspect;

        public override void Setup(BelriNex.Model.Battle.Battle battle)
        {
            base.Setup(battle);
            if (_textsFiller == null)
            {
                // Damage is the label field inherited from the base layer. The rest are this
                // layer's own fields.
                _textsFiller = new TextsFiller()
                {
                    Damage = Damage,
                    DamageValue100 = DamageValue100,
                    GainGold = GainGold,
                    GainSteam = GainSteam,
                    RatingBlock = RatingBlock,
                    RatingChange = RatingChange
                };
            }
            bool victory = battle.Summary.Stars > 0;
            Victory.SetActive(victory);
            Defeated.SetActive(!victory);
            _textsFiller.Setup(battle);

			bool leagueBonusOn = victory && battle.Summary.LeagueBonus.Gold > 0;
			LeagueBonus.SetActive(leagueBonusOn);
			if (LeagueBonus)
			{
				LeagueIcon.SetLeague(Share.User.League);
				// Bonus percent is stars times 100, divided by 3 in integer math: 1 star gives 33,
				// 2 give 66, 3 give 100.
				BonusPercent.text = "BattleComplete.Bonus".Lang(battle.Summary.Stars * 100 / 3);
                BonusGold.SetAmount((int)battle.Summary.LeagueBonus.Gold, true);
                BonusSteam.SetAmount((int)battle.Summary.LeagueBonus.Steam, true);
            }

            // Particles are only turned on here. They are hidden again in ActiveChanged when the
            // layer goes inactive.
            if (victory)
            {
                SetParticlesActive(true);
            }

			// The wall-post toggle is offered only for a three-star PvE result with a positive
			// resource total, and only when SocnetUtils reports that posting is possible.
			WallPostChecker.gameObject.SetActive(Pve && battle.Summary.Stars == 3 && battle.Summary.Resources.Total > 0 && SocnetUtils.CanWallPost);
        }

		protected override void AnimationOnEnable()
		{
		}

        /// <summary>
        /// Drives the text animation every frame. A change in camera aspect refreshes the 3D
        /// background and moves visible particles, because their position comes from screen
        /// geometry.
        /// </summary>
        public void Update()
        {
            if (_textsFiller != null)
            {
                _textsFiller.Update();
            }

            if (Camera.main.aspect != _lastCameraAspect)
            {
                _lastCameraAspect = Camera.main.aspect;
                UiBackground3D.UpdateTransform();
                if (_particles != null && _particles.activeSelf)
                {
                    SetParticlesActive(true);
                }
            }
        }

        /// <summary>
        /// starIndex is a child index under Stars. The sound plays only if base Setup left that
        /// star active, so unearned stars stay silent.
        /// </summary>
        public void PlayStarSound(int starIndex)
        {
            Transform t = Stars.transform.GetChild(starIndex);
            if (t != null && t.gameObject.activeSelf)
            {
                AudioSounds.BattleCompleteStarAnimation.Play();
            }
        }

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);
            if (value)
            {
                // Closing stays blocked until BattleReleased fires. See CanClose.
                BackgroundButton.enabled = false;
                Share.Client.BattleReleased += BattleReleased;
                // Records the current aspect so the next Update does not treat it as a change.
                _lastCameraAspect = Camera.main.aspect;
                UiBackground3D.Enable(Scene);
            }
            else
            {
                Share.Client.BattleReleased -= BattleReleased;
                SetParticlesActive(false);
                UiBackground3D.Disable();

				// The post is made when the layer is deactivated with the toggle on. The toggle is
				// then hidden, so a later deactivation cannot post again unless Setup shows it
				// once more.
				if(WallPostChecker.gameObject.activeSelf && WallPostChecker.isOn)
				{
					SocnetUtils.DoPostPveBattleVictory();
					WallPostChecker.gameObject.SetActive(false);
				}
            }
        }

        private void SetParticlesActive(bool active)
        {
            if (active)
            {
                if (_particles == null)
                {
                    // Instantiated on first use and kept for reuse. Turning particles off only
                    // deactivates the object.
                    _particles = (GameObject)Instantiate(Share.PrefabLinks.BattleCompleteEffectPrefab);
                }
                var uiCorners = new Vector3[4];
                var positionCorners = new Vector3[4];
                (Share.UiEngine.UiCanvas.transform as RectTransform).GetWorldCorners(uiCorners);
                ParticlesPosition.GetWorldCorners(positionCorners);
                // Center of ParticlesPosition, taken as the midpoint between its bottom-left (0)
                // and top-right (2) world corners.
                var positionCenter = positionCorners[0] + (positionCorners[2] - positionCorners[0]) * 0.5f;
                // Divides by the canvas width and height from its corners to get a viewport
                // fraction. For example, a center at x 960 on a canvas running from 0 to 1920
                // gives 0.5.
                var viewportX = positionCenter.x / (uiCorners[3].x - uiCorners[0].x);
                var viewportY = positionCenter.y / (uiCorners[2].y - uiCorners[0].y);
                var camera = Camera.main;
                _particles.transform.localPosition = camera.ViewportToWorldPoint(new Vector3(viewportX, viewportY, ParticlesDistanceFromCamera));
                // Rotated to face back toward the camera.
                _particles.transform.localRotation = Quaternion.LookRotation(camera.transform.TransformDirection(Vector3.back));
                _particles.transform.parent = Scene.Root.transform;
                _particles.SetActive(true);
            }
            else if (_particles != null)
            {
                _particles.SetActive(false);
            }
        }

        public override bool CanClose()
        {
			// In the editor closing is always allowed. Elsewhere it is allowed only once
			// BattleReleased has enabled the background button.
			return Share.IsEditor || BackgroundButton.enabled;
        }

        protected override bool HaveCloseAnimation
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Unblocks closing. If the player already tapped close while it was blocked, ClosePressed
        /// is set, and the close is carried out now.
        /// </summary>
        private void BattleReleased()
        {
            BackgroundButton.enabled = true;
            if (ClosePressed)
            {
                OnCloseClick();
            }
        }
    }
}
