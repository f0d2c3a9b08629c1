/*
 * Read-write toggle for rotating only while visible.
 */
using UnityEngine;

namespace Unity.Utils.Animations
{
    public interface IRotateWhenVisibleBehaviour
    {
        bool RotateOnlyWhenVisible { get; set; }
    }
}
