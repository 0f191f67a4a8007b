// The scene table's part for the main menu's options, the parental gate ("ParentControl", loaded
// additively), the promo shelf ("M2BookShelf"), sound settings and the main menu's characters.
using UnityEngine;

public static partial class Scenes
{
	static void RegisterOptions()
	{
		Player.RegisterScene("ParentControl", ParentControlScene);
	}

	// The gate scene: ParentControl with its own camera and the three gates under it, so that moving
	// the root (PCManager / ParentControl.Show) moves what the gate's camera sees.
	static void ParentControlScene()
	{
		ParentControl.ParentControl control = Obj("ParentControl", null, 0f, 0f, -4f).AddComponent<ParentControl.ParentControl>();
		Transform root = control.transform;
		Camera cam = Obj("ParentControlCamera", root, 0f, 0f, -10f).AddComponent<Camera>();
		cam.orthographic = true;
		cam.depth = 5f;
		cam.clearFlags = CameraClearFlags.Depth;
		// The gates' unused options and face references point at a switched-off holder.
		GameObject unused = Obj("Unused", root, 0f, 0f, 0f);
		unused.SetActive(false);
		AlertOptions options = unused.AddComponent<AlertOptions>();
		AnimatedTreeOnAlert face = unused.AddComponent<AnimatedTreeOnAlert>();
		control.control_Main = Gate("AlertParentControl_main", root, options, face);
		control.control_Euro = Gate("AlertParentControl_euro", root, options, face);
		control.control_Ru = Gate("AlertParentControl_rus", root, options, face);
	}

	// A gate: title, the code in words, the stars of the answer and the digit buttons 0-9 (numbers[i] is digit i).
	static AlertParentControl Gate(string name, Transform parent, AlertOptions options, AnimatedTreeOnAlert face)
	{
		AlertParentControl gate = Add<AlertParentControl>(name, parent, 0f, -16f, 0f);
		gate.pixel = Gk(name + "_pixel", parent, 0f, 0f, 1f, 1280f, 800f, true);
		gate.pixel.gameObject.SetActive(false);
		gate.options = options;
		gate.animatedTree = face;
		gate.background = "alerts/background";
		gate.hidePosition = gate.tempHidePosition = new Vector3(0f, -16f, 0f);
		gate.showPosition = Vector3.zero;
		gate.moveTime = 0.5f;
		Transform g = gate.transform;
		gate.gktitle = Text("title", g, 0f, 2.6f, -0.1f);
		gate.gksubtitle = Text("subtitle", g, 0f, 2f, -0.1f);
		gate.gkcode = Text("code", g, 0f, 1.2f, -0.1f);
		gate.gkanswer = Text("answer", g, 0f, 0.5f, -0.1f);
		gate.numbers = new GKObject[10];
		for (int i = 0; i < 10; i++)
			gate.numbers[i] = Gk("digit" + i, g, -3.2f + 1.6f * (i % 5), i < 5 ? -0.6f : -2f, -0.1f, 120f, 120f, true);
		CloseButton(gate);
		return gate;
	}
}
