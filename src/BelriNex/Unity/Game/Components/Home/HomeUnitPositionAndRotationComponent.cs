/*
 * Holds the shared data and helpers for one home-screen unit's state machine, which has born,
 * parked, fly and move-over states. Each frame, Update advances a wiggle clock and then delegates
 * to the current state. The State setter calls OnExit on the old state before OnEnter on the new
 * one. The helpers compute spawn and camp parking poses, add height bob, wiggle, bank and pitch to
 * a rotation, and step position and rotation at the speeds set in config. EffectsEnabled switches
 * propellers, animator, engine sound and particles together.
 */
using UnityEngine;
using Unity.Utils;
using BelriNex.Model.User;
using Unity.Utils.Animations;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Ui.Home;

namespace BelriNex.Unity.Game.Components.Home {
	public class HomeUnitPositionAndRotationComponent : IComponent {
		protected const float WiggleSpeed = 1;

		private readonly ConfigGraphics.BattleUnitConfig _config;
		private readonly float _flyHeight;
		private readonly bool _haveRotateWiggle;
		private readonly bool _haveRotateBank;
		private readonly bool _haveRotatePitch;
		private float _wiggleTime;

		private readonly UnitsHomeAnimation _unitsHomeAnimation;

		private Transform _campTransform;
		private CampBuilding _lastCampBuilding;

		private readonly IRotateBehaviour[] _propellers;
		private readonly Animator _animator;
		private readonly AudioUnitEngine _engine;
		private readonly ParticleSystem[] _effects;
		int _updates;

		public HomeUnitState BornState, ParkedState, FlyState, MoveOverState;
		private HomeUnitState _state;

		public HomeUnitPositionAndRotationComponent(
			GameObject obj,
			UnitAtHome unitModel,
			UnitsHomeAnimation unitsAnimation
		) {
			ModelTransform = obj.transform;
			UnitModel = unitModel;
			ModelSpeed = UnitModel.Description.ModelSpeed.ToFloat();
			_config = ConfigGraphics.GetUnitConfig(UnitModel.Description.Name, UnitModel.Level);
			_unitsHomeAnimation = unitsAnimation;
			_wiggleTime = Random.value * 2 * Mathf.PI;
			// Computed once, so the per-frame rotation helpers skip work when these config values
			// are exactly zero.
			_haveRotateWiggle = !(_config.WiggleRotX.Equals(0f) && _config.WiggleRotZ.Equals(0f));
			_haveRotateBank = !_config.Bank.Equals(0f);
			_haveRotatePitch = !_config.JetMaxPitchAngle.Equals(0f);

			IsFlying = UnitModel.ParkingType == ConfigGraphics.UnitParkingType.AirBig ||
			           UnitModel.ParkingType == ConfigGraphics.UnitParkingType.AirSmall;

			// Flying units cruise at their parking height. Ground units get a random height
			// between MinY and MaxY plus 0.94.
			_flyHeight = IsFlying ? UnitModel.ParkingHeight : Random.Range(_config.MinY, _config.MaxY) + 0.94f;

			Producer = UnitModel.Producer;

			_propellers = obj.GetComponentsInChildren<IRotateBehaviour>();
			_animator = obj.GetComponentInChildren<Animator>();
			_engine = obj.GetComponentInChildren<AudioUnitEngine>();
			_effects = obj.GetComponentsInChildren<ParticleSystem>();
			BornState = new HomeUnitStateBorn(this);
			ParkedState = new HomeUnitStateParked(this);
			FlyState = new HomeUnitStateFly(this);
			MoveOverState = new HomeUnitStateMoveOver(this);
			// All four states must exist before this line, because the born state's OnEnter can
			// switch straight to another state.
			State = BornState;
		}

		public bool IsFlying { get; private set; }

		public Transform ModelTransform { get; private set; }

		public UnitAtHome UnitModel { get; private set; }

		/// <summary>
		/// The transform is cached and looked up again only when the Camp reference changes. If the
		/// lookup returns null, null is returned until the camp changes.
		/// </summary>
		public Transform CampTransform {
			get {
				if (UnitModel.Camp != _lastCampBuilding) {
					_lastCampBuilding = UnitModel.Camp;
					_campTransform = _lastCampBuilding == null ? null : GetCamp3DTransform();
				}
				return _campTransform;
			}
		}

		public ProducerBuilding Producer { get; private set; }
		public float ModelSpeed { get; private set; }

		public void Update() {
			_wiggleTime += Time.deltaTime;
			State.Update();
			_updates++;
		}

		public HomeUnitState State {
			get { return _state; }
			// Assigning the current state again still runs its OnExit and then its OnEnter. A null
			// state is skipped on either side.
			set {
				if (_state != null) {
					_state.OnExit();
				}
				_state = value;
				if (_state != null) {
					_state.OnEnter();
				}
			}
		}

		public Vector3 CampParkingPosition {
			get {
				// (-1, -1, -1) is returned when there is no camp transform. The states check
				// CampTransform before they use this position.
				return CampTransform != null
					? CampTransform.TransformPoint(SetUnitParkingHeight(UnitModel.CampLocalPosition))
					: new Vector3(-1, -1, -1);
			}
		}

		public Quaternion CampParkingRotation {
			get {
				// Yaw around the vertical axis: 270 degrees for AirBig, 225 for other flying
				// units, -135 for ground units.
				var angle = IsFlying
					? UnitModel.ParkingType == ConfigGraphics.UnitParkingType.AirBig ? 270 : 225
					: -135;
				var r = Quaternion.AngleAxis(angle, Vector3.up);
				return r;
			}
		}

		public Vector3 FreeSpawnPosition {
			get { return SetUnitFlyingHeight(_unitsHomeAnimation.GetUnitFreeSpawnPosition()); }
		}

		public Vector3 ProducerSpawnPosition {
			get {
				var producerModel = _unitsHomeAnimation.Get3DObjectModel(Producer);
				// A producer with no 3D model falls back to a free spawn point.
				if (producerModel == null) return FreeSpawnPosition;
				var pos = producerModel.transform.position;
				// Flying units scatter up to 0.4 in x and z at fly height. Ground units start 1
				// unit toward -z at height 0.2 with a slight x jitter.
				if (IsFlying) {
					pos.x += Random.Range(-0.4f, 0.4f);
					pos.z += Random.Range(-0.4f, 0.4f);
					pos = SetUnitFlyingHeight(pos);
				}
				else {
					pos.z -= 1;
					pos.x += Random.Range(-0.1f, 0.1f);
					pos.y = 0.2f;
				}
				return pos;
			}
		}

		public Vector3 SpawnPosition {
			get { return Producer == null ? FreeSpawnPosition : ProducerSpawnPosition; }
		}

		private bool _effectsInited;
		private bool _effectsEnabled = true;

		public bool EffectsEnabled {
			get { return _effectsEnabled; }
			set {
				// The first assignment always applies, even when it equals the default true, so
				// every effect starts from a known state.
				if (_effectsEnabled != value || !_effectsInited) {
					_effectsEnabled = value;
					_effectsInited = true;
					if (_propellers != null) {
						for (int i = 0; i < _propellers.Length; ++i)
							_propellers[i].enabled = _effectsEnabled;
					}
					UpdateParticleEffectsActivity();
					if (_animator != null)
						_animator.enabled = _effectsEnabled;
					if (_engine != null)
						_engine.Pause = !_effectsEnabled;
				}
			}
		}

		public void UpdateParticleEffectsActivity() {
			if (_effects == null) return;
			for (int i = 0; i < _effects.Length; ++i) {
				var fx = _effects[i];
				if (_effectsEnabled) {
					if (!fx.isPlaying)
						fx.Play(true);
				}
				else if (fx.isPlaying)
					fx.Stop();
			}
		}

		/// <summary>
		/// SetActive is called only when the active flag actually changes.
		/// </summary>
		public void SetModelActive(bool value) {
			var go = ModelTransform.gameObject;
			if (value && go.activeSelf == false) {
				go.SetActive(true);
			}
			else if (!value && go.activeSelf == true) {
				go.SetActive(false);
			}
		}

		/// <summary>
		/// Parking uses ParkingHeight and flight uses _flyHeight. Only flying units add the sine
		/// bob.
		/// </summary>
		public Vector3 SetUnitParkingHeight(Vector3 pos) {
			if (IsFlying) {
				pos.y = UnitModel.ParkingHeight + _config.WiggleHeight * Mathf.Sin(_wiggleTime * WiggleSpeed);
			}
			else {
				pos.y = UnitModel.ParkingHeight;
			}
			return pos;
		}

		public Vector3 SetUnitFlyingHeight(Vector3 pos) {
			if (IsFlying) {
				pos.y = _flyHeight + _config.WiggleHeight * Mathf.Sin(_wiggleTime * WiggleSpeed);
			}
			else {
				pos.y = _flyHeight;
			}
			return pos;
		}

		public Quaternion AddWiggleRotation(Quaternion r) {
			if (_haveRotateWiggle) {
				r *= Quaternion.Euler(
					_config.WiggleRotX * Mathf.Sin(_wiggleTime * WiggleSpeed * 0.9f),
					0,
					_config.WiggleRotZ * Mathf.Sin(_wiggleTime * WiggleSpeed * 1.1f));
			}
			return r;
		}

		public Quaternion AddBankRotation(Quaternion r) {
			if (_haveRotateBank) {
				// Compares the target yaw with the current yaw. Example: a target of 90 and a
				// current of 80 give 10, above 4, so the model rolls by -Bank.
				var diffY = r.eulerAngles.y - ModelTransform.rotation.eulerAngles.y;
				if (diffY > 4) {
					r *= Quaternion.Euler(0, 0, -_config.Bank);
				}
				else if (diffY < -4) {
					r *= Quaternion.Euler(0, 0, _config.Bank);
				}
			}
			return r;
		}

		public Quaternion AddPitchRotation(Quaternion r) {
			if (_haveRotatePitch) {
				r *= Quaternion.Euler(_config.JetMaxPitchAngle, 0, 0);
			}
			return r;
		}

		public Quaternion RotateTowards(Quaternion from, Quaternion to, float speedCoeff = 1) {
			// For the first four frames the large step snaps straight to the target rotation, so a
			// new unit does not sweep from its spawn orientation.
			return Quaternion.RotateTowards(from, to,
				_updates < 4 ? 10000 : _config.RotateSpeed * speedCoeff * Time.deltaTime);
		}

		public Quaternion RotateTowards(Quaternion from, Quaternion to, out float rotationAngle, float speedCoeff = 1f) {
			// Reports the speed-limited step, not the angle actually turned. This holds even
			// during the first-frames snap or when less rotation was left. Move-over subtracts it
			// to count down its turn.
			rotationAngle = _config.RotateSpeed * speedCoeff * Time.deltaTime;
			return Quaternion.RotateTowards(from, to, _updates < 4 ? 10000 : rotationAngle);
		}

		public void MoveTowards(Vector3 position, float speedCoeff = 1) {
			// ModelSpeed is in units per second and is scaled by speedCoeff.
			ModelTransform.position = Vector3.MoveTowards(
				ModelTransform.position, position, ModelSpeed * speedCoeff * Time.deltaTime);
		}

		private Transform GetCamp3DTransform() {
			var campModel = _unitsHomeAnimation.Get3DObjectModel(UnitModel.Camp);
			return campModel != null ? campModel.transform : null;
		}

		public ICityObject GetCityObjectOverPoint(Vector3 point) {
			return _unitsHomeAnimation.GetCityObjectOverPoint(point);
		}
	}
}
