/*
 * Spawns a copy of particleEffect at bo's position plus Offset, with bo's rotation. It then sets
 * render queues down the copy's hierarchy, and the root itself gets none.
 */
using UnityEngine;

public class EventShowParticle : EventBase {
    public GameObject particleEffect;
    public BookObject bo;
    public Vector3 Offset;
    GameObject particleObject;
    public int renderOrder = 5000;

    protected override void OnPlay() {
        if (particleEffect != null && bo != null) {
            GameObject target = bo.gameObject;
            if (target != null) {
                particleObject = (GameObject)Instantiate(particleEffect, target.transform.position + Offset, target.transform.rotation);
                // This activates the copy just made.
                CustomFunctions.SetActiveRecursively(particleObject, true);
                SetRecursive(particleObject.transform, renderOrder);
            }
        }
    }

    private void SetRecursive(Transform trans, int val) {
        int childCount = trans.childCount;
        ParticleSystem ps = null;
        ParticleRenderer pr = null;
        if (childCount > 0) {
            for (int i = 0; i < childCount; i++) {
                Transform child = trans.GetChild(i);
                // Each child receives the val passed to its parent's call, so with renderOrder
                // 5000 direct children get 5000, their children 5001, and so on.
                SetRecursive(child, val + 1);
                ps = child.GetComponent<ParticleSystem>();
                pr = child.GetComponent<ParticleRenderer>();
                if (ps != null) {
                    ps.renderer.material.renderQueue = val;
                }
                if (pr != null) {
                    pr.renderer.material.renderQueue = val;
                }
            }
        }
    }
}
