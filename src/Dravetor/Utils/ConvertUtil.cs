/*
 * Supplies a fixed rotation of 180 degrees about the Y axis.
 */
using UnityEngine;

namespace Dravetor.Utils
{
    public static class ConvertUtil
    {
        public static Quaternion CocosCameraRotation
        {
            get
            {
                return Quaternion.Euler(0, 180f, 0);
            }
        }
    } 
}
