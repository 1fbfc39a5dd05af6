/*
 * An empty MonoBehaviour that adds no fields or behaviour.
 */
using UnityEngine;
using Zeus.Simulation;

public class LevelToolOverview : MonoBehaviour
{
    
}
