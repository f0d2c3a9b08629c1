/*
 * Drives a test rotation cycle for a building prefab. DoRotate keeps a private DemoBuilding whose
 * rotation starts at StartRotate and advances one quarter turn on each later call. It can turn
 * this transform to match, then passes the building to every IBuildingEnvironment on this object
 * and its children. Start makes the first call, Update repeats it every RotatePeriod seconds, and
 * the context menu entry triggers it by hand.
 */
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class BuildingRotateTimerTest : MonoBehaviour
    {
        public Rotation StartRotate;
        public float RotatePeriod = 2f;

        float _rotateTime;
        private DemoBuilding _demoBuilding;

        public void DoRotate(bool rotateModel)
        {
            // The first call only creates the building at StartRotate; later calls advance it,
            // wrapping R270 or beyond back to R0.
            if (_demoBuilding == null)
            {
                _demoBuilding = new DemoBuilding() { Rotation = StartRotate };
            }
            else
            {
                if (_demoBuilding.Rotation >= Rotation.R270)
                {
                    _demoBuilding.Rotation = Rotation.R0;
                }
                else
                {
                    _demoBuilding.Rotation++;
                }
            }

            var tr = transform;

            if (rotateModel)
            {
                // The enum's integer value times 90 gives the Y angle, so a value of 2 turns the
                // model 180 degrees.
                tr.localRotation = Quaternion.Euler(0f, (int) _demoBuilding.Rotation * 90f, 0f);
            }

            // Passing true also collects components on inactive children.
            var list = tr.GetComponentsInChildren<IBuildingEnvironment>(true);
            foreach (var env in list)
            {
                env.UpdateEnvironment(_demoBuilding);
            }
        }

        [ContextMenu("Rotate")]
        public void DoRotateModel()
        {
            DoRotate(true);
        }

        public void Start()
        {
            DoRotate(true);
        }

        public void Update()
        {
            _rotateTime += Time.deltaTime;
            if (_rotateTime >= RotatePeriod)
            {
                // Subtracting keeps the overshoot: with RotatePeriod 2, a total of 2.5 s rotates
                // once and starts the next wait at 0.5 s.
                _rotateTime -= RotatePeriod;
                DoRotate(true);
                Debug.Log("Rotated to " + _demoBuilding.Rotation);
            }
        }

        /// <summary>
        /// Minimal IBuilding: Size is never set and stays default, Level is 0, Fill is empty, and
        /// it is never under construction.
        /// </summary>
        private class DemoBuilding : IBuilding
        {
            public FVector Position { get; set; }
            public Rotation Rotation { get; set; }
            public FSize Size { get; private set; }
            public BuildingDescription Description { get; set; }
            public int Level { get { return 0; } }
            public BuildingFill Fill { get { return BuildingFill.Empty; } }
            public bool UnderConstruction { get { return false; } }
        }
    }
}
