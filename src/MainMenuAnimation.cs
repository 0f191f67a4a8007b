using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Simple mainmenu animation system.
/// </summary>
public class MainMenuAnimation : MonoBehaviour
{
    // list of all active animations
    public static List<MainMenuAnimation> playingAnimations;
    
    /// <summary>
    /// Public so Unity serializes it and it can be filled in the Inspector.
    /// </summary>
    public List<BOAnimation> animations;
}
