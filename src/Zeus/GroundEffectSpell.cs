/*
 * Holds two default radius constants and a per-instance ScaleFactor; it defines no behaviour of
 * its own.
 */
using log4net;
using UnityEngine;

namespace Zeus
{
    public class GroundEffectSpell : MonoBehaviour
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(GroundEffectSpell));
        
        public const float DefaultXRadius = 2.1f;
        public const float DefaultYRadius = 1.7f;

        public float ScaleFactor = 1;
    }
}
