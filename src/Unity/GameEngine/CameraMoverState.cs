/*
 * Base gesture state whose Update and Release do nothing unless overridden.
 */
using UnityEngine;

namespace Unity.GameEngine
{
    class CameraMoverState : ICameraMoverState
    {
        public virtual void Update()
        {
        }

        public virtual void Release()
        {
        }
    }
}
