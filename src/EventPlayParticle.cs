/*
 * Plays a particle effect from one of two sources. With psInstance set, each play clones it under
 * the same parent with the same local transform, destroys the previous clone, sets the render
 * queue from psInstanceIndex and hides the template. Otherwise it activates bo and plays bo's own
 * ParticleSystem. Non-looping plays schedule Complete after time, and looping ones set time to -1.
 * Stopping or disabling stops the clone, or clears and stops bo's system.
 */
using UnityEngine;

public class EventPlayParticle : EventBase {
    public BookObject bo;
    public bool loop;
    public int psInstanceIndex = -1;
    public ParticleSystem psInstance;
    ParticleSystem ps;

    protected override void OnPlay() {
        if (psInstance != null) {
            psInstance.gameObject.SetActive(true);
            GameObject go = Instantiate(psInstance.gameObject) as GameObject;
            go.transform.parent = psInstance.transform.parent;
            go.transform.localPosition = psInstance.transform.localPosition;
            go.transform.localRotation = psInstance.transform.localRotation;
            go.transform.localEulerAngles = psInstance.transform.localEulerAngles;
            go.transform.localScale = psInstance.transform.localScale;
            if (ps != null) {
                ps.gameObject.SetActive(true);
                Destroy(ps.gameObject);
            }
            ps = go.GetComponent<ParticleSystem>();
            if (psInstanceIndex == -1 && bo != null) {
                // An index of -1 is taken from bo on the first play and kept afterwards. Example:
                // bo.index 4 gives a queue of BookObject.defaultQR + 12.
                psInstanceIndex = bo.index;
            }
            ps.renderer.material.renderQueue = BookObject.defaultQR + (psInstanceIndex * 3);
            psInstance.gameObject.SetActive(false);
        } else if (bo != null) {
            GameObject boGo = bo.gameObject;
            CustomFunctions.SetActiveRecursively(boGo, true);
            ps = boGo.GetComponent<ParticleSystem>();
        }
        if (ps != null) {
            ps.Play();
        }

        if (audio != null) {
            audio.loop = loop;
        }
        if (!loop) {
            Invoke("Complete", time);
        } else {
            time = -1;
        }
    }

    protected override void OnDisable() {
        stopParticle();
        base.OnDisable();
    }
    protected override void OnStop() {
        stopParticle();
        base.OnStop();
    }

    protected void stopParticle() {
        if (psInstance != null) {
            if (ps != null) {
                ps.Stop();
            }
        } else if (bo != null) {
            GameObject boGo = bo.gameObject;
            ParticleSystem boPS = boGo.GetComponent<ParticleSystem>();
            if (boPS != null) {
                boPS.Clear();
                boPS.Stop();
            }
        }
    }
}
