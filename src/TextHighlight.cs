/*
 * Subclass of Contents that adds no members, so it behaves exactly as Contents.
 */
using UnityEngine;

public class TextHighlight : Contents {
}
