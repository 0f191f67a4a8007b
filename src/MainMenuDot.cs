/*
 * Draws one page-indicator dot with an active and an inactive image and keeps at most one
 * registered dot active at a time. Dots with both textures assigned add themselves to a static
 * list on Awake, and SetActive(true) on one turns every other listed dot off. Tapping an inactive
 * dot raises OnTap with its offset.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MainMenuDot : MonoBehaviour
{
    public event Action<int> OnTap;

    public Texture2D activeDot;
    public Texture2D unactiveDot;

    [HideInInspector]
    public int offset;
    [HideInInspector]
    public static GameObject parent = null;

    private GKObject activeState;
    private GKObject unactiveState;

    private bool isInitialized = false;
    private bool isActive = false;

    private static List<MainMenuDot> dots = new List<MainMenuDot>();

    private void Awake()
    {
        if (activeDot != null && unactiveDot != null)
        {
            if (!dots.Contains(this))
            {
                dots.Add(this);
            }
        }

        if (parent == null)
        {
            // Set by the first dot to wake and kept for all later dots.
            parent = this.transform.parent.gameObject;
        }
    }

    /// <summary>
    /// Builds both 66-by-66 images once; SetActive does nothing until this has run. Only the
    /// inactive image gets a tap handler.
    /// </summary>
    public void Initialize()
    {
        if (!this.isInitialized)
        {
            activeState = GameKitChild.CreateMobileDicedObject(transform, "active", activeDot, GameKit.Anchor.CenterCenter, 66f, 66f);
            activeState.gameObject.AddComponent<BoxCollider>();
            unactiveState = GameKitChild.CreateMobileDicedObject(transform, "unactiv", unactiveDot, GameKit.Anchor.CenterCenter, 66f, 66f);
            unactiveState.gameObject.AddComponent<BoxCollider>();

            unactiveState.onTap += OnDotTap;

            activeState.gameObject.SetActive(false);
            unactiveState.gameObject.SetActive(true);

            isInitialized = true;
            isActive = false;
        }
    }

    public void SetActive(bool state)
    {
        if (isInitialized)
        {
            if (state)
            {
                activeState.gameObject.SetActive(true);
                unactiveState.gameObject.SetActive(false);
                isActive = true;

                foreach (MainMenuDot dot in dots)
                {
                    if (dot != this)
                    {
                        // The other dots are called with false, which takes the else branch and
                        // does not walk the list again.
                        dot.SetActive(!state);
                    }
                }
            }
            else
            {
                if (activeState != null && unactiveState != null)
                {
                    activeState.gameObject.SetActive(false);
                    unactiveState.gameObject.SetActive(true);
                }
                isActive = false;
            }
        }
    }

    private void OnDotTap(GKBase self, int tapCount)
    {
        // A tap on the dot that is already active is ignored.
        if ((OnTap != null) && !isActive)
        {
            OnTap(this.offset);
        }
    }
}
