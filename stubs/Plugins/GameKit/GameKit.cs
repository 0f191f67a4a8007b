// Stand-in for GameKit's GameKit class (the 2D kit's entry point): the Anchor names and the diced-object builder.
using UnityEngine;

public class GameKit : MonoBehaviour
{
	public enum Anchor { TopLeft, TopCenter, TopRight, CenterLeft, CenterCenter, CenterRight, BottomLeft, BottomCenter, BottomRight }

	// The desktop builder makes the same grid mesh as the mobile one the game derives from this class.
	public static GKObject CreateDicedObject(Transform parent, string name, Texture2D image, Anchor anchor, int dicex, int dicey, float[] diceXScale, float[] diceYScale)
	{
		return GameKitChild.CreateMobileDicedObject(parent, name, image, anchor, dicex, dicey, diceXScale, diceYScale);
	}
}
