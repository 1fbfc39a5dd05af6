using UnityEngine;

namespace Zeus
{
	/// <summary>
	/// Draws a beam's particles in a straight line from the origin to the target. RootGameObject is
	/// the beam's whole object, destroyed when the beam ends.
	/// </summary>
	public class ParticleAttractorLinear : MonoBehaviour
	{
		public GameObject RootGameObject;
		public Transform target;
		public Transform origin;
	}
}
