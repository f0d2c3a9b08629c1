/*
 * Animates a bomber model. It drops a bomb along a curved path, and it flies the body away,
 * speeding up toward a point above the camera, until the body is deactivated. After death it hides
 * the body following a short pause. While not flying away, Update keeps a smoothed estimate of the
 * body's speed, so the fly-away starts from the speed the body already had.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
	
	public class BomberAnimatorUnity : MonoBehaviour {

		private const float RotateSpeed = 90;
		
		public float BombSpeed = 3;

		public float FlyAwaySpeed = 7;

		public GameObject Bomb;

		public GameObject FlyBody;

		public GameObject FlySubBody;

		public float PauseBeforeHideModel = 0.2f;
		
		[Space(10)]
		public GameObject DeathEffectSubmesh;

		public GameObject GravePrefab;

		/// <summary>
		/// 0 means no bomb is in flight.
		/// </summary>
		private float _bombStartTime;

		private float _bombDuration;

		private Vector3 _bombStartPos;

		private Vector3 _bombEndPos;

		private Vector3 _bodyLastPos;

		private Vector3 _bodyEndPos;

		private float _bodySpeed;

		private bool _flyAway;

		/// <summary>
		/// 0 means no hide is pending.
		/// </summary>
		private float _hideAfter;

		public void ShowDeath(bool withGrave) {
			Bomb.SetActive(false);
			// A body that is flying away deactivates itself on arrival, so no timed hide or grave
			// is used then.
			if (!_flyAway) {
				_hideAfter = Time.time + PauseBeforeHideModel;
			}
			if (DeathEffectSubmesh != null) {
				DeathEffectSubmesh.SetActive(true);
			}
			if (withGrave && !_flyAway && GravePrefab != null) {
				var go = Instantiate(GravePrefab);
				go.transform.SetParent(transform, false);
				go.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(-180, 180), 0);
			}
		}

		[ContextMenu("Fly away")]
		public void StartFlyAway() {
			_flyAway = true;
			_bodyLastPos = FlyBody.transform.position;
			// Aims 20 units ahead of the body, at 10 above the camera's height.
			_bodyEndPos = _bodyLastPos + FlyBody.transform.TransformDirection(Vector3.forward) * 20;
			_bodyEndPos.y = Camera.main.transform.position.y + 10;
		}

		public void DropBomb(Vector3 worldPos) {
			_bombStartPos = Bomb.transform.position;
			_bombEndPos = worldPos;
			_bombStartTime = Time.time;
			// Distance over speed: 6 units at speed 3 gives 2 s.
			_bombDuration = (_bombStartPos - _bombEndPos).magnitude / BombSpeed;
		}

		public void Update() {
			if (_bombStartTime > 0) {
				var progress = (Time.time - _bombStartTime) / _bombDuration;
				if (progress > 1) {
					progress = 1;
					_bombStartTime = 0;
				}
				// The horizontal path uses the square root of progress and the vertical path uses
				// its square, so the bomb travels ahead first and falls late. At progress 0.5,
				// horizontal progress is 0.71 and vertical progress is 0.25.
				var progress1 = Mathf.Sqrt(progress);
				var bombPos = new Vector3(
					Mathf.Lerp(_bombStartPos.x, _bombEndPos.x, progress1),
					Mathf.Lerp(_bombStartPos.y, _bombEndPos.y, progress*progress),
					Mathf.Lerp(_bombStartPos.z, _bombEndPos.z, progress1));
				Bomb.transform.position = bombPos;
			}
			var bodyPos = FlyBody.transform.position;
			if (_flyAway) {
				// Speed rises by FlyAwaySpeed per second, so reaching top speed from rest takes 1
				// s.
				_bodySpeed = Mathf.MoveTowards(_bodySpeed, FlyAwaySpeed, FlyAwaySpeed*Time.deltaTime);
				bodyPos = Vector3.MoveTowards(bodyPos, _bodyEndPos, _bodySpeed*Time.deltaTime);
				FlyBody.transform.position = bodyPos;
				// Arrival is within about 0.32 units, since the squared distance is compared with
				// 0.1.
				if ((bodyPos - _bodyEndPos).sqrMagnitude < 0.1f) {
					_flyAway = false;
					FlyBody.SetActive(false);
				} else {
					float step = RotateSpeed * Time.deltaTime;
					FlyBody.transform.rotation = Quaternion.RotateTowards(FlyBody.transform.rotation, Quaternion.LookRotation(bodyPos - _bodyLastPos), step);
				}
			} else if (Time.deltaTime>0) {
				float speed = (bodyPos - _bodyLastPos).magnitude / Time.deltaTime;
				// Each frame, the estimate moves a tenth of the way toward the measured speed.
				_bodySpeed += (speed-_bodySpeed)/10; //smoothFlyAwaySpeed
			}
			// animator hide end hide
			if (_hideAfter > 0 && _hideAfter <= Time.time) {
				_hideAfter = 0;
				FlyBody.SetActive(false);
			}
			// Kept for next frame's speed estimate and fly-away heading.
			_bodyLastPos = bodyPos;
		}

		/// <summary>
		/// Editor test: drops a bomb at a point 2 units ahead of the bomb and 2 units below it.
		/// </summary>
		[ContextMenu("Drop bomb")]
		public void TestDropBomb() {
			var dir = FlyBody.transform.TransformDirection(Vector3.forward);
			dir.y = 0;
			var point = Bomb.transform.position + dir * 2;
			point.y -= 2;
			DropBomb(point);
		}

	}

}
