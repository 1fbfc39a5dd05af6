/*
 * Destroys its GameObject one particle-system duration after each enable.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class Lifespan : MonoBehaviour
{
    void  OnEnable()
    {
        Destroy(this.gameObject, this.GetComponent<ParticleSystem>().main.duration);
    }
}
