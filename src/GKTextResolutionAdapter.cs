/*
 * Applies per-screen-type text layout to the GKText on the same object. Each supported screen type
 * has its own serialized settings block. On every enable, the block matching
 * ResolutionAdapter.resolution is chosen. If both its active and enabled flags are set, its
 * maxWidth, charSpacing, lineHeight and alignment are copied onto the text. Awake caches the text
 * component, which RequireComponent ensures is present, before OnEnable uses it. Any other screen
 * type leaves the text as it is.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(GKText))]
public class GKTextResolutionAdapter : MonoBehaviour {
    GKText text;
    static ResolutionAdapter.Resolution _resolution;

    [Serializable]
    public class RGKResolutionAdapt {
        public bool active;

        public bool enabled;

        public ResolutionAdapter.Resolution resolution;

        public float maxWidth;

        public float lineHeight = 1f;

        public float charSpacing = 1f;

        public TextAlignment alignment;

        public RGKResolutionAdapt(ResolutionAdapter.Resolution res) {
            this.resolution = res;
        }
    }

    public RGKResolutionAdapt resolution16x9 = new RGKResolutionAdapt(ResolutionAdapter.Resolution.Screen16x9);
    public RGKResolutionAdapt resolution16x10 = new RGKResolutionAdapt(ResolutionAdapter.Resolution.Screen16x10);
    public RGKResolutionAdapt resolution16x11 = new RGKResolutionAdapt(ResolutionAdapter.Resolution.Screen16x11);
    public RGKResolutionAdapt resolution3x2 = new RGKResolutionAdapt(ResolutionAdapter.Resolution.Screen3x2);
    public RGKResolutionAdapt resolution4x3 = new RGKResolutionAdapt(ResolutionAdapter.Resolution.Screen4x3);
    public RGKResolutionAdapt resolution1024x600 = new RGKResolutionAdapt(ResolutionAdapter.Resolution.Screen1024x600);
    public RGKResolutionAdapt resolution5x3 = new RGKResolutionAdapt(ResolutionAdapter.Resolution.Screen5x3);

    void Awake() {
        text = GetComponent<GKText>();
    }

    void OnEnable() {
        RGKResolutionAdapt ra = null;

        // These are separate checks of one value against distinct constants, so at most one
        // matches and their order does not matter.
        if (ResolutionAdapter.resolution == ResolutionAdapter.Resolution.Screen5x3) {
            ra = resolution5x3;
        }
        if (ResolutionAdapter.resolution == ResolutionAdapter.Resolution.Screen4x3) {
            ra = resolution4x3;
        }
        if (ResolutionAdapter.resolution == ResolutionAdapter.Resolution.Screen3x2) {
            ra = resolution3x2;
        }
        if (ResolutionAdapter.resolution == ResolutionAdapter.Resolution.Screen16x9) {
            ra = resolution16x9;
        }
        if (ResolutionAdapter.resolution == ResolutionAdapter.Resolution.Screen16x10) {
            ra = resolution16x10;
        }
        if (ResolutionAdapter.resolution == ResolutionAdapter.Resolution.Screen16x11) {
            ra = resolution16x11;
        }

        if (ResolutionAdapter.resolution == ResolutionAdapter.Resolution.Screen1024x600) {
            ra = resolution1024x600;
        }

        if (ra != null && ra.active && ra.enabled) {
            text.maxWidth = ra.maxWidth;
            text.charSpacing = ra.charSpacing;
            text.lineHeight = ra.lineHeight;
            text.align = ra.alignment;
        }
    }
}
