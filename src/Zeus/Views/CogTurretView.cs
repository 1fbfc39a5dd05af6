/*
 * Poses a turret from two values every frame, also in the editor. Pitch tilts the master pitch
 * transform about X, and yaw spins each listed cog about its own axis at its own rate. Callers set
 * Yaw and Pitch and read FiringLocator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zeus.Views
{

    [ExecuteInEditMode]
    public class CogTurretView : MonoBehaviour
    {
        [SerializeField]
        private Transform masterPitchTransform;
        [SerializeField]
        private Transform firingLocator;
        [Header("Animation Controls")]
        [SerializeField]
        private float yaw;
        [SerializeField]
        private float pitch;
        [Header("Cog Setup")]
        [SerializeField]
        private List<Cog> cogs = new List<Cog>();

        public float Yaw {
            get { return yaw; }
            set { yaw = value; }
        }
        public float Pitch {
            get { return pitch; }
            set { pitch = value; }
        }

        public Transform FiringLocator
        {
            get { return firingLocator; }
        }

        private void Update()
        {
            if (masterPitchTransform != null)
            {
                masterPitchTransform.localEulerAngles = new Vector3(pitch, 0, 0);
            }

            for(int i = 0; i< cogs.Count;i++)
            {
                Cog c = cogs[i];
                // Yaw is scaled per cog: axis (0,1,0), speed 2 and yaw 45 give a local rotation of
                // (0,90,0). The rotation is overwritten each frame, not accumulated.
                c.transform.localEulerAngles = c.axis * c.speed * Yaw;
            }
        }

        /// <summary>
        /// One geared part: its transform's local rotation becomes axis times speed times the
        /// turret yaw.
        /// </summary>
        [System.Serializable]
        public class Cog
        {
            [SerializeField]
            public float speed;
            [SerializeField]
            public Vector3 axis;
            [SerializeField]
            public Transform transform;
        }
    }

}
