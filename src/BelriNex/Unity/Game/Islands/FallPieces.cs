/*
 * Makes a game object fall out of view. DoFallPiece attaches or reuses the component and stores a
 * callback. Start drops the object 0.2 units and draws a random start speed and acceleration.
 * Update speeds the fall, shrinks the object between 13 and 50 units of fall, then deactivates it
 * and runs the callback.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace BelriNex.Unity.Game.Islands
{
    public class FallPieces : MonoBehaviour
    {
        const float heightDown = 50.0F;
        float _time;
        float _distance;
        float _startSpeed;
        float _acc;
        Action _onDone;
        public static void DoFallPiece(GameObject obj, Action onDone = null)
        {
            var go = (FallPieces)obj.GetComponent(typeof(FallPieces));
            if (go == null)
            {
                go = (FallPieces)obj.AddComponent(typeof(FallPieces));
            }
            go._onDone = onDone;
        }

        public void Start()
        {
            _distance = 0.2f;
            transform.Translate(0, -_distance, 0);

            _time = 0;
            _startSpeed = 4.0F*UnityEngine.Random.Range(0.5f, 1.5f);
            _acc = 10.0F * UnityEngine.Random.Range(0.8f, 1.2f);
        }

        public void Update()
        {
            if (_distance < heightDown)
            {
                float deltaDist = (_startSpeed + _acc*_time)*Time.deltaTime;
                transform.Translate(0, -deltaDist, 0, Space.World);
                _distance += deltaDist;
                _time += Time.deltaTime;
                // Example: at distance 31.5, size = 1 - 18.5 / 37 = 0.5, reaching 0 at 50.
                var size = Mathf.Clamp01(1 - (_distance - 13f)/37f);
                if (size < 1 && size > 0)
                {
                    transform.localScale = new Vector3(size, size, size);
                }
            }
            else
            {
                Done();
            }
        }

        
        private void Done()
        {
            gameObject.SetActive(false);
            if (_onDone != null)
            {
                _onDone.Invoke();
            }
        }
    }
}
