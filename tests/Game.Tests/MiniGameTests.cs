// The pop-up games of the book scenes: each opened as a user does, from the shelf into a free book, the
// pages turned to its scene page and the game's icon tapped, then played through the input path.
using System.IO;
using UnityEngine;
using Xunit;

public class MiniGameTests : BookTest
{
	// The free books as their zips leave them in caches/en: blank pictures, voices, music and sounds, and
	// what the games load from the bundles.
	void Downloaded()
	{
		foreach (string scene in new string[] { "Princess", "Cinderella", "Meadow" })
		{
			string d = UnzippedBook(scene, Png(150));
			foreach (string name in new string[] { "maze_atlas", "task_bg", "task_cup", "task_spoon", "task_plate" })
				File.WriteAllBytes(Path.Combine(d, name + ".unity3d"), Png(150));
			foreach (string name in new string[] { "_music/theme", "_music/scene", "_sounds/hero", "_sounds/leaves", "_sounds/maze_intro", "_sounds/maze_outro", "_sounds/maze_gate",
				"_sounds/maze_guard", "_sounds/maze_key", "_sounds/maze_caught", "_sounds/maze_finish", "_sounds/task_tap" })
				Wav(d + name + ".unity3d", 1f);
		}
	}

	// A blank picture of size x size pixels: the header the stand-in reads.
	static byte[] Png(int size)
	{
		byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, (byte)size, 0, 0, 0, (byte)size, 8, 6, 0, 0, 0 };
		return png;
	}

	// From the shelf into the book of the item, the pages turned to the scene page; waits for its icons.
	void OpenScene(string item, int page)
	{
		Downloaded();
		OpenFromShelf(item);
		for (int i = 0; i < page; i++)
		{
			Tap("RightButton");
			Run(3f);
		}
		Assert.True(RunUntil(delegate { return Active("ActivePopUP0Normal"); }, 10f), "no game icon: " + Program.Show());
		Run(1.5f);
	}

	// A maze step: a finger put on the character and moved a cell (100 px) that way; waits until it stands.
	static void Step(string who, char dir)
	{
		Vector2 p;
		Assert.True(Program.ScreenPosition(who, out p), "no " + who);
		Vector2 d = new Vector2(dir == 'R' ? 100f : dir == 'L' ? -100f : 0f, dir == 'U' ? 100f : dir == 'D' ? -100f : 0f);
		Player.Touch(0, p, TouchPhase.Began);
		Player.Touch(0, p + d, TouchPhase.Moved);
		Player.Touch(0, p + d, TouchPhase.Ended);
		Run(0.1f);
		CinderellaPlayer player = Find(who).GetComponent<CinderellaPlayer>();
		RunUntil(delegate { return !player.isMoving; }, 5f);
	}

	static void Walk(string who, string route)
	{
		foreach (char dir in route)
			Step(who, dir);
	}

	// The maze cell (row, column) a character stands on.
	static string Cell(string who)
	{
		Vector3 p = Find(who).transform.localPosition;
		return Mathf.RoundToInt(2.5f - p.y) + "," + Mathf.RoundToInt(p.x + 3.5f);
	}

	static float Tint(string name)
	{
		return Find(name).renderer.material.GetColor("_TintColor").a;
	}

	// Opens the game of the icon and waits until its characters answer the finger.
	static void Play(int icon, float seconds)
	{
		Tap("ActivePopUP" + icon + "Normal");
		Run(seconds);
	}

	// The page's icon of the game shows it was played and its prize picture has faded in.
	static void AssertPlayed(string game, int icon)
	{
		Assert.True(RunUntil(delegate { return Active("PlayedPopUP" + icon + "Normal"); }, 10f), "not played: " + Program.Show());
		Assert.True(Find(game).GetComponent<PopUpBase>().isPlayed);
		Run(1.5f);
		Assert.Equal(1f, Find(game + "Prize").GetComponent<GKObject>().opacity);
	}

	// Cinderella's maze: a wall stops her, a tilt moves her, a gate stops her until she picks up its key,
	// the guard catching her sends her back to the start and closes the gates again, and the way
	// over the gates with their keys to the finish plays the outro and wins.
	[Fact]
	public void CinderellaMaze()
	{
		OpenScene("book2", 3);
		Play(0, 4f);
		Step("Cinderella", 'D');
		Assert.Equal("1,0", Cell("Cinderella"));
		Player.Tilt(new Vector3(0.5f, 0f, -0.8f));
		Run(1f);
		Player.Tilt(new Vector3(0f, 0f, -1f));
		Assert.Equal("1,1", Cell("Cinderella"));
		Walk("Cinderella", "UR");
		Assert.Equal("0,1", Cell("Cinderella"));
		Walk("Cinderella", "DDLD");
		Assert.Equal("3,0", Cell("Cinderella"));
		Run(0.5f);
		Assert.Equal(0f, Tint("Key1"));
		Assert.Equal(0f, Tint("Gate1"));
		Walk("Cinderella", "URDDD");
		Assert.Equal("5,1", Cell("Cinderella"));
		Assert.True(RunUntil(delegate { return Cell("Cinderella") == "1,0"; }, 8f), "the guard never came");
		Run(0.5f);
		Assert.Equal(1f, Tint("Key1"));
		Walk("Cinderella", "RUR");
		Assert.Equal("0,1", Cell("Cinderella"));
		Walk("Cinderella", "DDLDURUUR");
		Assert.Equal("0,2", Cell("Cinderella"));
		Walk("Cinderella", "RRDLLDDDRRRULLURRR");
		Assert.Equal("2,6", Cell("Cinderella"));
		Walk("Cinderella", "LLLDRRDLLLUUURRRRUR");
		Assert.Equal("0,7", Cell("Cinderella"));
		Walk("Cinderella", "LDRDDDL");
		Assert.Equal("4,6", Cell("Cinderella"));
		Assert.True(RunUntil(delegate { return Cell("Guard") == "5,3"; }, 8f));
		Walk("Cinderella", "DR");
		Assert.Equal("5,7", Cell("Cinderella"));
		AssertPlayed("CinderellaMaze", 0);
	}

	// Beauty and the Beast: the father walks to the rose; a wall stops him on the way.
	[Fact]
	public void BBMazeToTheRose()
	{
		OpenScene("book1", 3);
		Play(1, 4f);
		Step("Otec", 'D');
		Assert.Equal("2,0", Cell("Otec"));
		Walk("Otec", "RDLDDRURDRURURDRRULURU");
		Assert.Equal("1,7", Cell("Otec"));
		AssertPlayed("BBMaze", 1);
	}

	// The fable: the mouse goes to the lion; the boar catching it sends everyone back, then the mouse
	// slips past the boar and the bear while they are at the far ends of their rounds.
	[Fact]
	public void BasniMazeToTheLion()
	{
		OpenScene("book3", 3);
		Play(0, 4f);
		Walk("BasniMouse", "RDLDR");
		Assert.Equal("2,1", Cell("BasniMouse"));
		Assert.True(RunUntil(delegate { return Cell("Kaban") == "2,2"; }, 8f));
		Step("BasniMouse", 'R');
		Assert.True(RunUntil(delegate { return Cell("BasniMouse") == "0,0"; }, 3f), "the boar did not catch the mouse");
		Run(1f);
		Walk("BasniMouse", "RDLDR");
		Assert.True(RunUntil(delegate { return Cell("Kaban") == "3,0"; }, 8f));
		Walk("BasniMouse", "RURURR");
		Assert.True(RunUntil(delegate { return Cell("Medved") == "2,7"; }, 8f));
		Walk("BasniMouse", "DLDRDDDRURD");
		Assert.Equal("5,7", Cell("BasniMouse"));
		AssertPlayed("BasniMaze", 0);
	}

	// Puss in Boots: the mouse finds the way to the lion; a wall stops it at the start.
	[Fact]
	public void PIBMazeToTheLion()
	{
		OpenScene("book3", 3);
		Play(1, 4f);
		Step("PIBMouse", 'R');
		Assert.Equal("0,1", Cell("PIBMouse"));
		Walk("PIBMouse", "DLDRRURURRDLDRDDDRURD");
		Assert.Equal("5,7", Cell("PIBMouse"));
		AssertPlayed("PIBMaze", 1);
	}

	// A swing of the prince's sword: a tap on the maze.
	static void Swing()
	{
		Assert.True(Program.Tap("MazeBg"));
		Run(0.3f);
	}

	// Sleeping Beauty: the prince picks up a sword (the hint shows how to swing it) and cuts the bushes
	// in front of the gates; the boar kills him while he does not swing, and dies when he does; past
	// the bear and the wolf to the castle.
	[Fact]
	public void SBMazeWithTheSword()
	{
		OpenScene("book1", 3);
		Play(0, 4f);
		Walk("Princ", "UUURD");
		Assert.True(Active("HintHand"));
		Tap("HintPixel");
		Run(1.5f);
		Walk("Princ", "ULDDRRD");
		Swing();
		Swing();
		Run(0.5f);
		Assert.Equal(0f, Tint("Bush1"));
		Assert.Equal(Vector3.zero, Find("Bush1").transform.localScale);
		Walk("Princ", "RUU");
		Assert.Equal("3,3", Cell("Princ"));
		Assert.True(RunUntil(delegate { return Cell("Princ") == "5,0"; }, 10f), "the boar did not catch the prince");
		Run(1f);
		Walk("Princ", "UUURDULDDRRD");
		Swing();
		Swing();
		Walk("Princ", "RUU");
		for (int i = 0; i < 40 && !Logged("BeastCatchedPrinc"); i++)
			Swing();
		Assert.Equal("3,3", Cell("Princ"));
		Walk("Princ", "RRDRRDLLL");
		Walk("Princ", "RRRULLURRUUL");
		Assert.Equal("1,7", Cell("Princ"));
		Swing();
		Swing();
		Walk("Princ", "LDLLL");
		Assert.True(RunUntil(delegate { return Cell("SBMedved") == "0,0"; }, 8f));
		Walk("Princ", "LURR");
		Swing();
		Swing();
		Assert.True(RunUntil(delegate { return Cell("Volk") == "0,3"; }, 8f));
		Walk("Princ", "RURR");
		Assert.Equal("0,7", Cell("Princ"));
		AssertPlayed("SBMaze", 0);
	}

	// Taps a thing of the find game and waits out its squeeze.
	static void TapFind(string name)
	{
		Tap(name);
		Run(0.6f);
	}

	static bool Found(string name)
	{
		return Find(name).GetComponent<FindPopUpObject>().isFound;
	}

	// Find in order: the hint names the next fruit after 10 s; a fruit out of turn is not found; the
	// three in turn go to the row below and the last ends the game.
	[Fact]
	public void FindByIndex()
	{
		OpenScene("book1", 5);
		Play(0, 4f);
		Assert.False(Logged("en/find/apple"));
		Run(10f);
		Assert.True(Logged("en/find/apple"));
		TapFind("FindByIndexpear");
		Assert.False(Found("FindByIndexpear"));
		TapFind("FindByIndexapple");
		TapFind("FindByIndexpear");
		Assert.True(Found("FindByIndexapple") && Found("FindByIndexpear") && !Found("FindByIndexplum"));
		Assert.False(Active("FindByIndexapple"));
		Assert.True(Active("FindByIndexappleFound"));
		TapFind("FindByIndexplum");
		AssertPlayed("FindByIndex", 0);
	}

	// Find in any order: each found fruit takes the next place of the list below.
	[Fact]
	public void FindByPosList()
	{
		OpenScene("book3", 5);
		Play(0, 4f);
		TapFind("FindByPosListplum");
		TapFind("FindByPosListapple");
		Run(1f);
		Assert.Equal(new Vector3(1.2f, -2f, -0.1f), Find("FindByPosListplumFound").transform.localPosition);
		Assert.Equal(new Vector3(0f, -2f, -0.1f), Find("FindByPosListappleFound").transform.localPosition);
		TapFind("FindByPosListpear");
		AssertPlayed("FindByPosList", 0);
	}

	// Hidden things: the leaf is not one of them; after 10 s a hint names one not found yet.
	[Fact]
	public void FindHidden()
	{
		OpenScene("book3", 5);
		Play(1, 4f);
		TapFind("FindHiddenleaf");
		TapFind("FindHiddenpear");
		Assert.False(Found("FindHiddenleaf"));
		Assert.True(Found("FindHiddenpear"));
		log.Clear();
		Run(10.5f);
		Assert.True(Logged("en/find/apple") || Logged("en/find/plum"));
		Assert.False(Logged("en/find/pear"));
		TapFind("FindHiddenplum");
		TapFind("FindHiddenapple");
		AssertPlayed("FindHidden", 1);
	}

	// Tap the things: each flies down to the shelf, a second tap on one counts nothing, the last ends it.
	[Fact]
	public void PopUpTaskToTheShelf()
	{
		OpenScene("book2", 5);
		Play(0, 2f);
		Tap("GUI/PopUpTask/1");
		Run(1f);
		Assert.Equal(new Vector3(0f, -2.5f, -0.2f), Find("GUI/PopUpTask/1").transform.localPosition);
		Assert.Equal(0.5f, Find("GUI/PopUpTask/1").transform.localScale.x, 3);
		Tap("GUI/PopUpTask/1");
		Tap("GUI/PopUpTask/0");
		Run(1f);
		Assert.False(Find("PopUpTask").GetComponent<PopUpBase>().isPlayed);
		Tap("GUI/PopUpTask/2");
		AssertPlayed("PopUpTask", 0);
	}

	// Drags a medal piece by its pivot onto the medal's centre.
	static void DragToMedal(string piece)
	{
		Vector3 from = Camera.main.WorldToScreenPoint(Find(piece).transform.position);
		Vector3 to = Camera.main.WorldToScreenPoint(Find("MedalQuarter0").transform.parent.TransformPoint(new Vector3(0f, 1.2f, 0f)));
		Assert.True(Program.Drag(piece, to.x - from.x, to.y - from.y));
		Run(1.5f);
	}

	// A piece of the row on offer: shown and not yet placed.
	static bool Offered(string piece)
	{
		GameObject go = Find(piece);
		return go.activeInHierarchy && go.collider.enabled && go.GetComponent<GKObject>().opacity == 1f;
	}

	// The medal: for each missing quarter a row of four pieces, one of the quarter's colour; a piece of
	// another colour dropped on the medal goes back to its place, the right one stays; the full medal wins.
	[Fact]
	public void GameMedalPieces()
	{
		OpenScene("book2", 5);
		Assert.False(Active("MedalTray"));
		Play(1, 3f);
		bool wrongTried = false;
		for (int round = 0; round < 3; round++)
		{
			int state = -1;
			Assert.True(RunUntil(delegate { for (state = 0; state < 4 && !Offered("MedalPiece" + state + "0"); state++) { } return state < 4; }, 5f), "no pieces: " + Program.Show());
			Color want = Find("MedalQuarter" + state).GetComponent<MedalPiece>().stone.color;
			for (int j = 0; j < 4; j++)
			{
				string piece = "MedalPiece" + state + j;
				bool right = Find(piece).GetComponent<MedalPiece>().stone.color == want;
				if (right == wrongTried)
				{
					Vector3 home = Find(piece).transform.localPosition;
					DragToMedal(piece);
					Assert.Equal(right, Find(piece).transform.localPosition != home);
					wrongTried = true;
					j = right ? 4 : -1;
				}
			}
		}
		AssertPlayed("GameMedal", 1);
	}

	// A tap at screen x tapX once the mouse, running to the left, has passed x (in the units of the
	// half-scale game); the hat falls under the finger.
	static void DropHatWhenMouseAt(float x, float tapX)
	{
		float last = float.NaN;
		Assert.True(RunUntil(delegate
		{
			GameObject mouse = Find("PIBRunner(Clone)");
			float now = mouse != null && mouse.activeInHierarchy ? mouse.transform.localPosition.x * 0.5f : float.NaN;
			bool at = now < last && now <= x;
			last = now;
			return at;
		}, 10f), "the mouse never came");
		Player.Tap(new Vector2(tapX, 600f));
		Run(0.1f);
		Assert.Equal(tapX, Camera.main.WorldToScreenPoint(Find("Hat(Clone)").transform.position).x, 0);
		Run(0.9f);
	}

	// Catch the mouse: a hat dropped when the mouse has run past falls to the floor; one dropped just
	// before it comes catches it, and the game is won 2 s later.
	[Fact]
	public void PIBHatCatchesTheMouse()
	{
		OpenScene("book3", 3);
		Play(2, 1.5f);
		DropHatWhenMouseAt(-1f, 840f);
		Assert.Equal(1, MouseSpawner.missCount);
		Assert.NotNull(Find("PIBRunner(Clone)"));
		DropHatWhenMouseAt(2.4f, 640f);
		Assert.True(Logged("BOOOM"));
		Assert.Null(Find("PIBRunner(Clone)"));
		AssertPlayed("PIB", 2);
	}

	// The close button answers only after 4 s; closing leaves the game unplayed, and it opens again.
	[Fact]
	public void CloseButtonAfterFourSeconds()
	{
		OpenScene("book1", 3);
		Play(1, 2f);
		Tap("BBMazeClose");
		Run(1f);
		Assert.True(Active("Otec"));
		Run(1.5f);
		Tap("BBMazeClose");
		Assert.True(RunUntil(delegate { return Find("BBMaze").GetComponent<PopUpBase>().isClosed; }, 3f));
		Assert.False(Active("Otec"));
		Assert.True(RunUntil(delegate { return Active("ActivePopUP1Normal"); }, 2f));
		Assert.Equal(0f, Find("BBMazePrize").GetComponent<GKObject>().opacity);
		Play(1, 4f);
		Assert.True(Active("Otec"));
		Walk("Otec", "RD");
		Assert.Equal("3,1", Cell("Otec"));
	}
}
