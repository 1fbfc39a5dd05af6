/*
 * On Start, keeps its GameObject alive across scene loads.
 */
using UnityEngine;
using DG.Tweening;

public class DontDestroy : MonoBehaviour 
{
    void Start()
    {
        DontDestroyOnLoad(gameObject);
    }
}
