/*
 * Tilts this board to a given z angle with a 0.3-second bouncing iTween rotation, while easing the
 * two objects that Start looks up by name back to a z angle of 0 over the same time.
 */
using UnityEngine;

public class Seesaw : MonoBehaviour
{
    GameObject angel_;
    GameObject devil_;

    void Start()
    {
        angel_ = Util.Find(gameObject, "Mon_Angel");
        devil_ = Util.Find(gameObject, "Mon_Devil");
    }

    /// <summary>
    /// 시소 보드를 회전시킨다.
    /// </summary>
    /// <param name="zAngle">회전각</param>
    public void Rotate(float zAngle)
    {
        iTween.RotateTo(gameObject, iTween.Hash("z", zAngle, "time", 0.3f, "easetype", "easeOutBounce"));
        // Unity's object truth test skips a lookup that found nothing or whose object was
        // destroyed.
        if (angel_)
        {
            iTween.RotateTo(angel_, iTween.Hash("z", 0.0f, "time", 0.3f, "easetype", "easeOutBounce"));
        }
        if (devil_)
        {
            iTween.RotateTo(devil_, iTween.Hash("z", 0.0f, "time", 0.3f, "easetype", "easeOutBounce"));
        }
    }
}
