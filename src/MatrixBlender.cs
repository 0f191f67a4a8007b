/*
 * Animates a camera's projection matrix from its current value to a target over a set time.
 * BlendToMatrix starts a per-frame coroutine that blends all sixteen elements and snaps to the
 * target at the end.
 */
using UnityEngine;
using System.Collections;

public class MatrixBlender : MonoBehaviour {
	 
    public  static Matrix4x4 MatrixLerp(Matrix4x4 src, Matrix4x4 dest, float time) {
        Matrix4x4 ret = new Matrix4x4();
        for (int i = 0; i < 16; ++i) {
            ret[i] = Mathf.Lerp(src[i], dest[i], time);
        }
        return ret;
    }
 
    /// <summary>
    /// With duration 2 and 0.5 seconds elapsed, the blend factor is 0.25. A zero duration skips the
    /// loop, so the target is applied at once.
    /// </summary>
    IEnumerator LerpFromTo(Matrix4x4 src, Matrix4x4 dest, float duration) {
        float startTime = Time.time;
         
        while (Time.time - startTime < duration) {
			camera.projectionMatrix = MatrixLerp(src, dest, (Time.time - startTime) / duration);
            yield return 1;
        }
        camera.projectionMatrix = dest;
    }
 
    public Coroutine BlendToMatrix(Matrix4x4 targetMatrix, float duration) {
        // Stopping every coroutine first keeps two blends from writing the matrix in the same
        // frame.
        StopAllCoroutines();
        return StartCoroutine(LerpFromTo(camera.projectionMatrix, targetMatrix, duration));
    }
}
