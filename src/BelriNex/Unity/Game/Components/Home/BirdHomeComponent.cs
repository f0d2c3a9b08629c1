/*
 * Flies a decorative bird over the city, starting at a random city position, height and heading.
 * Each Update steers it toward a target position supplied by UnitsHomeAnimation and banks it into
 * turns, and every new target also re-rolls the flight height, speed and turn rate. Hurt starts a
 * short freeze, after which the bird flees straight ahead at a boosted speed that decays every
 * update. When that speed falls below MaxSpeed, normal wandering resumes with a fresh target.
 */
using System;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;
using Unity.Utils;
using Random = UnityEngine.Random;

namespace BelriNex.Unity.Game.Components.Home
{
    public class BirdHomeComponent : IComponent, IUpdatableComponent
    {
        // Максимальная скорость полета
        private const float MaxSpeed = 1.8f;

        // Минимальная скорость полета
        private const float MinSpeed = 1.4f;

        // Максимальная скорость поворота
        private const float MaxRotateSpeed = 15;

        // Минимальная скорость поворота
        private const float MinRotateSpeed = 12;

        // Минимальная высота полета
        private const float MinFlyHeight = 7;

        // Максимальная высота полета
        private const float MaxFlyHeight = 11;

        // Креняк
        private const float Bank = 35;

        // Задержка перед возможностью получить урон после атаки
        private const float HurtDelay = 0.45f;

        // Задержка перед поворотом на точку после получения урона
        private const float HurtRotationDelay = 0.1f;

        // Скорость поворота при получении урона
        private const float HurtedRotationSpeed = 8f;

        // Множитель скорости при "убегании" от напавшего (FlyAway)
        private const float FlyAwaySpeedMul = 7f;

        // Коэффициент торможения при "убегании"
        private const float FlyAwayBrakingCoeff = 0.99f;

        // Название параметра скорости анимации для полетов
        private const string SpeedMulParamName = "FlySpeedMul";

        // Трансформ модели
        private readonly Transform _modelTransform;

        // Менеджер анимации животных
        private readonly UnitsHomeAnimation _unitsHomeAnimation;

        // Анимация объекта
        private readonly Animator _animator;

        // Целевая точка
        private Vector3 _targetPosition;

        // Флаг показывающий, что объект был атакован
        private bool _hurted;

        // Флаг убегания
        private bool _flyAway;

        // Время когда можно будет снова атаковать
        private float _nextTimeCanBeHurted;

        // Текущая скорость
        private float _currentSpeed;

        // Текущая скорость поворота
        private float _currentRotateSpeed;

        public BirdHomeComponent(GameObject obj, UnitsHomeAnimation unitsAnimation)
        {
            _modelTransform = obj.transform;
            _unitsHomeAnimation = unitsAnimation;
            // The Animator may be absent. In that case Update skips its animation calls and Hurt
            // ignores the bird entirely.
            _animator = _modelTransform.GetComponentInChildren<Animator>();
            Init();
        }

        public void Init()
        {
            _modelTransform.position = SetHeight(_unitsHomeAnimation.GetCityRandomPosition());
            _modelTransform.localRotation = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up);
            SetTargetPosition();
        }

        public void Update()
        {
            if (_hurted)
            {
                // During the hurt delay the method returns before any movement, so the bird hangs
                // in place for 0.45 s after a hit.
                if (Time.time < _nextTimeCanBeHurted) return;
                _hurted = false;
                _flyAway = true;
                if (_animator != null)
                    _animator.SetFloat(SpeedMulParamName, FlyAwaySpeedMul/2);
                // Flee speed starts at 1.8 × 7 = 12.6, and the fly animation plays at 7 / 2 = 3.5
                // times its normal speed.
                _currentSpeed = MaxSpeed * FlyAwaySpeedMul;
            }

            Vector3 forward = _modelTransform.forward;

            if (_flyAway)
            {
                // Braking is applied once per Update call rather than scaled by deltaTime. 12.6 ×
                // 0.99^n drops below 1.8 after about 194 calls, which ends the flee.
                _currentSpeed *= FlyAwayBrakingCoeff;
                if (_currentSpeed < MaxSpeed)
                {
                    _flyAway = false;
                    if (_animator != null)
                        _animator.SetFloat(SpeedMulParamName, 1);
                    // SetTargetPosition also re-rolls _currentSpeed to 1.4–1.8, replacing the
                    // decayed flee speed.
                    SetTargetPosition();
                }
            }
            else
            {
                Vector3 direction = _targetPosition - _modelTransform.position;
                // The normalized vector is taken before y is zeroed, so it keeps the climb or
                // descent toward the target's height. The flattened vector drives the arrival test
                // and the yaw.
                Vector3 normalizedDirection = direction.normalized;
                direction.y = 0;

                // A squared horizontal distance of 0.05 is about 0.22 units. Only horizontal
                // distance counts, so the bird may still be at a different height when a new
                // target is picked.
                if (direction.sqrMagnitude <= 0.05)
                {
                    SetTargetPosition();
                }

                Quaternion rotation = Quaternion.LookRotation(direction);

                // The raw difference of the two yaw angles chooses the bank: above 1 degree it
                // adds a roll of -35, below -1 it adds +35, and within ±1 the bird stays level.
                float y = rotation.eulerAngles.y - _modelTransform.rotation.eulerAngles.y;
                if (y > 1)
                {
                    rotation *= Quaternion.Euler(0, 0, -Bank);
                }
                else if (y < -1)
                {
                    rotation *= Quaternion.Euler(0, 0, Bank);
                }

                _modelTransform.localRotation = Quaternion.RotateTowards(_modelTransform.localRotation, rotation,
                    _currentRotateSpeed*Time.deltaTime);
                forward = _modelTransform.forward;

                // The horizontal part comes from the current facing and the vertical part from the
                // direction to the target. The vector is not renormalized, so climbing or
                // descending adds to the distance covered.
                forward.y = normalizedDirection.y;
            }

            _modelTransform.position += forward*_currentSpeed*Time.deltaTime;
        }

        /// <summary>
        /// Установка параметров атаки (игрока по птице)
        /// </summary>
        public void Hurt()
        {
            // A hit while already hurt is ignored, so repeated hits do not extend the delay.
            if (_animator != null && !_hurted)
            {
                _hurted = true;
                _animator.SetTrigger("Hurt");
                _nextTimeCanBeHurted = Time.time + HurtDelay;
                Vector3 localEulerAngles = _modelTransform.localRotation.eulerAngles;
                localEulerAngles.x = 0;
                localEulerAngles.z = 0;
            }
        }

        /// <summary>
        /// Расчет точки назначения
        /// </summary>
        private void SetTargetPosition()
        {
            _targetPosition = SetHeight(_unitsHomeAnimation.GetNextPositionForBird(_modelTransform.position,
                20f));
            _currentSpeed = Random.Range(MinSpeed, MaxSpeed);
            _currentRotateSpeed = Random.Range(MinRotateSpeed, MaxRotateSpeed);
        }

        /// <summary>
        /// Установка случайной высоты 
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        private Vector3 SetHeight(Vector3 pos)
        {
            // Each call picks a new height between 7 and 11, so the start position and every
            // target sit at varying heights.
            pos.y = Random.Range(MinFlyHeight, MaxFlyHeight);
            return pos;
        }
    }
}
