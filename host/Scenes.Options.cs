// The scene table's part for the main menu's options, the parental gate ("ParentControl", loaded
// additively), the promo shelf ("M2BookShelf"), sound settings and the main menu's characters.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Registers the two scenes built here by name. Options, Sound and Characters are not
	/// registered; they fill in the objects of a MainMenu that is passed to Options.
	/// </summary>
	static void RegisterOptions()
	{
		Player.RegisterScene("ParentControl", ParentControlScene);
		Player.RegisterScene("M2BookShelf", PromoShelfScene);
	}

	// The gate scene: ParentControl with the three gates under it. In the menus they stand in front of
	// the menu's camera; inside a book (moved aside) the gate's own short-range camera sees them.
	static void ParentControlScene()
	{
		// The gate root is created with no parent. Everything else in this scene hangs under its
		// transform, so moving the root moves the gates and their camera together.
		ParentControl.ParentControl control = Obj("ParentControl", null, 0f, 0f, -4f).AddComponent<ParentControl.ParentControl>();
		Transform root = control.transform;
		// The camera is orthographic and its far clip plane is 4, so it only sees what lies within
		// 4 units in front of it. Depth 5 makes it draw after cameras of lower depth. Clearing
		// only depth keeps their picture and lays the gates over it.
		Camera cam = Obj("ParentControlCamera", root, 0f, 0f, -2f).AddComponent<Camera>();
		cam.orthographic = true;
		cam.farClipPlane = 4f;
		cam.depth = 5f;
		cam.clearFlags = CameraClearFlags.Depth;
		// The gates' unused options and face references point at a switched-off holder.
		GameObject unused = Obj("Unused", root, 0f, 0f, 0f);
		// The holder is switched off before the two components are added. Unity does not run Awake
		// or Update on components of an inactive object, so these two only serve as references.
		unused.SetActive(false);
		AlertOptions options = unused.AddComponent<AlertOptions>();
		AnimatedTreeOnAlert face = unused.AddComponent<AnimatedTreeOnAlert>();
		// All three gates share the one options component and the one face component; only their
		// names differ.
		control.control_Main = Gate("AlertParentControl_main", root, options, face);
		control.control_Euro = Gate("AlertParentControl_euro", root, options, face);
		control.control_Ru = Gate("AlertParentControl_rus", root, options, face);
	}

	// A gate: title, the code in words, the stars of the answer and the digit buttons 0-9 (numbers[i] is digit i).
	static AlertParentControl Gate(string name, Transform parent, AlertOptions options, AnimatedTreeOnAlert face)
	{
		// The gate is created at (0, -16, 0), the same point that is set as its hide position
		// below, so it starts off screen. It moves to showPosition (zero) in moveTime, 0.5.
		AlertParentControl gate = Add<AlertParentControl>(name, parent, 0f, -16f, 0f);
		// The 1600×1000 pixel is a sibling of the gate under the same parent, not its child, so it
		// does not travel with the gate. It starts switched off.
		gate.pixel = Gk(name + "_pixel", parent, 0f, 0f, 1f, 1600f, 1000f, true);
		gate.pixel.gameObject.SetActive(false);
		gate.options = options;
		gate.animatedTree = face;
		gate.background = "alerts/background";
		// The chained assignment gives hidePosition and tempHidePosition the same value.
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

	// ---- the main menu's part ----

	static void Options(MainMenu menu)
	{
		// Everything is built under the menu's existing AlertOptions, so menu.options must already
		// be set. A null there fails at the transform access.
		AlertOptions o = menu.options;
		Transform t = o.transform;
		o.gktitle = Text("title", t, 0f, 3.2f, -0.1f);
		o.gkflippage = Text("flipText", t, -1.5f, 2.2f, -0.1f);
		o.informText = Text("informText", t, 2f, -3.2f, -0.1f);
		// The switch button is a child of the switcher, so it moves with the switcher.
		o.autoFlip = Add<Switcher>("AutoFlip", t, 1f, 2.2f, -0.1f);
		o.autoFlip.switchButton = Gk("switchButton", o.autoFlip.transform, 0f, 0f, -0.1f, 80f, 80f, true);
		// The three left-hand buttons share x -3.88 and step down by 1.9 each: y 0.6, -1.3 and
		// -3.2. Each button's label is its child at offset zero, which centres the label on the
		// button.
		o.redownloadbooks = Gk("redownloadbooks", t, -3.88f, 0.6f, -0.1f, 300f, 90f, true);
		o.redownloadtxt = Text("redownloadText", o.redownloadbooks.transform, 0f, 0f, -0.1f);
		o.rate = Gk("rate", t, -3.88f, -1.3f, -0.1f, 300f, 90f, true);
		o.gkrate = Text("rateText", o.rate.transform, 0f, 0f, -0.1f);
		o.policy = Gk("policy", t, -3.88f, -3.2f, -0.1f, 300f, 90f, true);
		o.gkpolicy = Text("policyText", o.policy.transform, 0f, 0f, -0.1f);
		o.authenticate = Gk("authenticate", t, 2f, -2.6f, -0.1f, 300f, 90f, true);
		o.gkauthenticate = Text("authenticateText", o.authenticate.transform, 0f, 0f, -0.1f);
		o.vkLoginLogout = Gk("vkLoginLogout", t, 2f, 0.6f, -0.1f, 300f, 90f, true);
		// Sound expects soundSettins to have its buttons and sliders already set, because it sets
		// the layers of their objects. Characters runs last.
		Sound(menu.soundSettins);
		CloseButton(menu.alertRegInform);
		Characters(menu);
	}

	// The knobs slide along the tracks (-1..3 in the settings' space) and let touches through to the tracks.
	static void Sound(SoundSettingsHandler sound)
	{
		// The knob travel runs from x -1 to x 3, 4 units in all.
		sound.button_start_x = -1f;
		sound.button_end_x = 3f;
		// Layer 2 is Unity's built-in Ignore Raycast layer, so raycasts pass through the buttons
		// and knobs.
		sound.musicButton.gameObject.layer = sound.soundButton.gameObject.layer = 2;
		sound.musicSlider.button.layer = sound.soundSlider.button.layer = 2;
	}

	// The characters around the shelf: each a tappable picture with its frame animations and sounds.
	static void Characters(MainMenu menu)
	{
		// The characters' root is created at the scene root, not under the menu.
		Transform c = Obj("Characters", null, 0f, 0f, 0f).transform;

		// The branch is at z 1.1, just behind the owl's z of 1.
		GKObject owlBranch = Gk("OwlBranch", c, -4.5f, 3.5f, 1.1f, 200f, 40f, false);
		OwlMove owl = Gk("Owl", c, -4.5f, 3.9f, 1f, 90f, 90f, true).gameObject.AddComponent<OwlMove>();
		// The three landing points lie on the branch at x -0.6, 0 and 0.6 relative to it. owl_pos
		// is placed at the coordinates the owl itself was created at, (-4.5, 3.9, 1).
		owl.branch1 = Obj("branch1", owlBranch.transform, -0.6f, 0f, 0f);
		owl.branch2 = Obj("branch2", owlBranch.transform, 0f, 0f, 0f);
		owl.branch3 = Obj("branch3", owlBranch.transform, 0.6f, 0f, 0f);
		owl.owl_pos = Obj("owlPlace", c, -4.5f, 3.9f, 1f);
		// Both particle objects are children of the branch, not of the owl.
		owl.feathers = Particles("feathers", owlBranch.transform);
		owl.feathers_tale = Particles("feathersTail", owlBranch.transform);
		// animationGO is the owl's own object, the same object the three Anim calls below add
		// their AnimationFrames to.
		owl.animationGO = owl.gameObject;
		// Sit is created with playing and loop both true. Flying loops but is created with playing
		// false. Sitdown has both false.
		Anim(owl.gameObject, "Sit", 2, true, true);
		Anim(owl.gameObject, "Flying", 2, false, true);
		Anim(owl.gameObject, "Sitdown", 2, false, false);
		owl.branchMusic = "sounds/owl_branch";
		owl.shootMusic = "sounds/owl_shoot";
		owl.owlTapMusic = "sounds/owl_tap";
		owl.owlBackMusic = "sounds/owl_back";

		GnomeAnim gnome = Character<GnomeAnim>("Gnome", c, -3.6f, -4.3f, 80f, 100f);
		gnome.go = gnome.gameObject;
		Anim(gnome.go, "Stand", 2, false, true);
		Anim(gnome.go, "StandUp", 2, false, false);
		Anim(gnome.go, "Kolokolchik", 2, false, false);
		gnome.outMusic = "sounds/gnome_out";
		gnome.stayMusic = "sounds/gnome_stay";
		gnome.inMusic = "sounds/gnome_in";

		HouseAnim house = Character<HouseAnim>("House", c, 3.6f, -4.2f, 100f, 100f);
		house.go = house.gameObject;
		house.houseMusic = "sounds/house";
		// Each list holds a single element. The chimney and the roof are children of the house at
		// z -0.05, in front of it.
		house.rotateObjects = new List<rot> { Add<rot>("chimney", house.transform, 0.3f, 0.5f, -0.05f) };
		house.positionObjects = new List<up_down> { Add<up_down>("roof", house.transform, 0f, 0.4f, -0.05f) };
		// Index 0 is the roof that was just added.
		house.positionObjects[0].distance = 0.05f;
		house.smoke = Add<smoke_anim>("smoke", house.transform, 0.3f, 0.8f, -0.05f);
		// puff keeps the ParticleSystem component. The door's ps further down keeps the GameObject
		// that Particles returns.
		house.puff = Particles("puff", house.transform).GetComponent<ParticleSystem>();

		GorinichAnim dragon = Character<GorinichAnim>("Gorinich", c, 4.5f, 3.8f, 100f, 100f);
		dragon.go = dragon.gameObject;
		Anim(dragon.go, "Stand", 2, true, true);
		Anim(dragon.go, "Head2", 2, false, false);
		Anim(dragon.go, "Head3", 2, false, false);
		dragon.centerHeadMusic = "sounds/dragon_center";
		dragon.rightHeadMusic = "sounds/dragon_right";

		DoorAnim door = Character<DoorAnim>("Door", c, 3.2f, 3.8f, 80f, 100f);
		door.go = door.gameObject;
		door.ps = Particles("light", door.transform);
		// Frames alternate between the two pictures. Open's 4 frames show 1, 2, 1, 2 and last 0.8
		// s. Close's 9 frames end on picture 1, because frame 8 is even, and last 1.8 s.
		Anim(door.go, "Open", 4, false, false);
		Anim(door.go, "Close", 9, false, false);
		Anim(door.go, "Light", 2, false, true);

		Dragonfly fly = Character<Dragonfly>("Dragonfly", c, -3.3f, 3.9f, 60f, 40f);
		fly.daf = fly.gameObject;
		Anim(fly.daf, "Fly", 2, true, true);

		// The tree is the menu's existing treeAmination. Its go must already be set, because Anim
		// parents new pictures under it.
		TreeAnim tree = menu.treeAmination;
		tree.onTapSounds = new string[] { "sounds/tree1", "sounds/tree2" };
		Anim(tree.go, "Eyes", 2, true, true);
		Anim(tree.go, "Speak", 2, false, true);
	}

	/// <summary>
	/// The picture is always created at z 1 with the bool argument true, and T is added to that
	/// same object.
	/// </summary>
	static T Character<T>(string name, Transform parent, float x, float y, float w, float h) where T : Component
	{
		return Gk(name, parent, x, y, 1f, w, h, true).gameObject.AddComponent<T>();
	}

	/// <summary>
	/// The GameObject is returned rather than the ParticleSystem, so a caller that needs the
	/// component calls GetComponent, as the house's puff does.
	/// </summary>
	static GameObject Particles(string name, Transform parent)
	{
		GameObject go = Obj(name, parent, 0f, 0f, -0.1f);
		go.AddComponent<ParticleSystem>();
		return go;
	}

	// A frame animation switching between two pictures of the character (frames 0.2 s each).
	static AnimationFrames Anim(GameObject go, string name, int count, bool playing, bool loop)
	{
		// Two 10×10 pictures named name+"1" and name+"2" are placed at z -0.02, in front of the
		// character. Only the first is left active. Calling Anim more than once on one object adds
		// one AnimationFrames component per call, each told apart by its AnimationName.
		GameObject a = Gk(name + "1", go.transform, 0f, 0f, -0.02f, 10f, 10f, false).gameObject;
		GameObject b = Gk(name + "2", go.transform, 0f, 0f, -0.02f, 10f, 10f, false).gameObject;
		b.SetActive(false);
		AnimationFrames af = go.AddComponent<AnimationFrames>();
		af.AnimationName = name;
		af.playStop = playing;
		af.loop = loop;
		// Even frames show a and hide b; odd frames do the reverse. With count 2, that gives a
		// then b, a 0.4 s cycle. A count of 0 adds no frames. af.frames is appended to, so it must
		// already exist.
		for (int i = 0; i < count; i++)
		{
			AnimationFrame f = new AnimationFrame();
			f.on = new GameObject[] { i % 2 == 0 ? a : b };
			f.off = new GameObject[] { i % 2 == 0 ? b : a };
			// An empty array, not null, so each frame carries no transform changes.
			f.transforms = new AnimationTransforms[0];
			f.time = 0.2f;
			af.frames.Add(f);
		}
		return af;
	}

	// ---- the promo shelf ----

	static void PromoShelfScene()
	{
		// The camera stands at z -20, looking at the shelf content placed around z 0.
		Camera cam = Cam("Main Camera", 0f);
		cam.transform.position = new Vector3(0f, 0f, -20f);
		M2BooksShelf shelf = Obj("BookShelf", null, 0f, 0.3f, 0f).AddComponent<M2BooksShelf>();
		shelf.mainCamera = cam;
		shelf.booksize = new Vector2(300f, 400f);
		shelf.shadowsize = new Vector2(320f, 60f);
		shelf.bookScale = Vector3.one;
		shelf.bookShadow = Blank("bookShadow");
		shelf.btnClickSound = "Bundles/MainMenu/click";
		// The depths run as follows: background at z 5, shelf near 0, the alert pixel at -1.5, and
		// the loader pixel at -5, in front of everything. The menu button sits in the top-left
		// corner at (-7.2, 4.2).
		Gk("ShelfBackground", null, 0f, 0f, 5f, 1280f, 800f, false);
		shelf.menu = Gk("Menu", null, -7.2f, 4.2f, -0.5f, 120f, 120f, true);
		shelf.loaderPixel = Gk("LoaderPixel", null, 0f, 0f, -5f, 1600f, 1000f, true);
		GKObject pixel = Gk("AlertPixel", null, 0f, 0f, -1.5f, 1600f, 1000f, true);
		pixel.gameObject.SetActive(false);
		// The banner is created with the switched-off alert pixel. Its agree button is 300×90 and
		// sits 2.4 below the banner's centre, with its label centred on it.
		AlertAdvBanner banner = Alert<AlertAdvBanner>("AlertAdvBanner", null, pixel);
		banner.agree = Gk("agree", banner.transform, 0f, -2.4f, -0.1f, 300f, 90f, true);
		banner.agreeBtnGKText = Text("agreeText", banner.agree.transform, 0f, 0f, -0.1f);
		CloseButton(banner);
		shelf.alertBanner = banner;
	}
}
