/*
 * Declares an empty Unity component that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.Networking;

public class APIHelper : MonoBehaviour
{
}
