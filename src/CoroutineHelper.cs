/*
 * Declares an empty component that gets the persistent single instance from
 * MonoBehaviourSingleton.
 */
using UnityEngine;

public class CoroutineHelper : MonoBehaviourSingleton<CoroutineHelper>
{
}
