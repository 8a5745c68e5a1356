/*
 * Spins its object about its own up axis at 20 degrees per second.
 */
using UnityEngine;

public class ItemRotate : MonoBehaviour {

    Transform trans_;

    Vector3 up_ = Vector3.up * 20f;

    void Start () {
        trans_ = transform;
    }
    
    void Update () {
        trans_.Rotate(up_ * Time.deltaTime, Space.Self);
    }
}
