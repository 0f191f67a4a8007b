/*
 * Spins its object endlessly around the z axis from Awake, using a looping, linear iTween RotateBy
 * of one negative turn.
 */
using UnityEngine;

public class Rotation : MonoBehaviour
{
    void Awake()
    {

        iTween.RotateBy(gameObject, iTween.Hash(
                                        "z", -1,
                                        "EaseType", "linear",
                                        "delay", 0.0f,
                                        "loopType", "loop",
                                        "speed", 30.0f
                                        ));
    }
}
