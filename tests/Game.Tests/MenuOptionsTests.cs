// Main menu jobs: the start-up alerts, daily bonus, parental gate, options, sound and music, the promo
// shelf and the characters around the shelf.
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Most tests start from QuietMenu, so the start-up alert chain has finished before they tap
/// anything; checks read logged lines, saved prefs and component state after timed Run steps.
/// </summary>
public class MenuOptionsTests : AppTest
{
	// The owned books are already on the device, so the first-visit download has nothing to fetch.
	void OwnedBooksDownloaded()
	{
		Unpacked("Princess", "Cinderella", "Meadow");
	}

	// The main menu after its start-up alerts have all been shown.
	MainMenu QuietMenu()
	{
		OwnedBooksDownloaded();
		MainMenu menu = StartToMainMenu();
		// The menu either reaches the end of the alert chain or stops at the daily bonus; either
		// one ends this wait, within 20 s.
		Assert.True(RunUntil(delegate { return Logged("CheckAlertsOrder 10") || Shown("AlertDailyBonus"); }, 20f));
		// When the bonus is open it waits out the slide-in, and a chest tap closes it so that the
		// chain can go on to step 10.
		if (Shown("AlertDailyBonus"))
		{
			Run(0.6f);
			Tap("Alerts/AlertDailyBonus/chest1");
			Assert.True(RunUntil(delegate { return Logged("CheckAlertsOrder 10"); }, 20f));
		}
		// Extra second after the chain ends, before the caller's first tap.
		Run(1f);
		return menu;
	}

	// Waits until the alert has opened and slid in.
	static void Opened(string name)
	{
		Assert.True(RunUntil(delegate { return Shown(name); }, 5f), name + " never opened");
		Run(0.6f);
	}

	static bool Shown(string name)
	{
		GameObject go = Find(name);
		// All three must hold: the object is found, it is active in the hierarchy, and its
		// AlertBase reports it open.
		return go != null && go.activeInHierarchy && go.GetComponent<AlertBase>().isOpen;
	}

	static AlertParentControl MainGate()
	{
		return Find(ParentalGate).GetComponent<AlertParentControl>();
	}

	// Taps the button that asks for the gate and waits until the gate has slid in.
	static void OpenGate(string button)
	{
		Tap(button);
		// Find is checked first because MainGate dereferences what Find returns.
		Assert.True(RunUntil(delegate { return Find(ParentalGate) != null && MainGate().isOpen; }, 5f));
		// The second lets the gate finish sliding in before any digit is tapped.
		Run(1f);
	}

	// Taps the digits the open gate spells out.
	static void PassGate()
	{
		// GateCode reads the digits the open gate asks for, and they are tapped in that order.
		TapGateDigits(ParentalGate, GateCode(ParentalGate));
		Run(1f);
	}

	static AudioSource Source(string name)
	{
		return Find(name).GetComponent<AudioSource>();
	}

	static bool Playing(string name, string clip)
	{
		AudioSource s = Source(name);
		// Source gives null when the object has no AudioSource, which counts as not playing.
		return s != null && s.isPlaying && s.clip.name == clip;
	}

	// ---- J8 start-up alerts ----

	[Fact]
	public void StartUpAlertsComeInTheirOrderAndEachClosedMovesTheChainOn()
	{
		OwnedBooksDownloaded();
		StartToMainMenu();
		Assert.True(RunUntil(delegate { return Logged("playing en/sounds/intro"); }, 5f));
		// 0.2 s after the intro starts, the tree's Speak animation runs and the chain has not yet
		// reached step 7.
		Run(0.2f);
		Assert.True(Array.Find(Find("Tree").GetComponents<AnimationFrames>(), a => a.AnimationName == "Speak").isAnimated);
		Assert.False(Logged("CheckAlertsOrder 7"));
		Assert.True(RunUntil(delegate { return Logged("CheckAlertsOrder 10"); }, 5f));
		// On this first start the chain ends without offering a daily bonus.
		Assert.False(Logged("dailyBonusAlert"));
		// With this flag saved, the next start shows the registration alert before the daily
		// bonus.
		Singleton<BookStorePrefs>.instance.SetInt("ShowRegInformAlert", 1);
		Singleton<BookStorePrefs>.instance.Save();
		Restart();
		StartToMainMenu();
		Opened("AlertRegistrationInform");
		Assert.False(Shown("AlertDailyBonus"));
		Tap("Alerts/AlertRegistrationInform/UI/signUp");
		Assert.True(Logged("log_in/?action=register"));
		Tap("Alerts/AlertRegistrationInform/close");
		Opened("AlertDailyBonus");
		// The hello sound waits until a chest is tapped.
		Assert.False(Logged("playing en/sounds/hello"));
		Tap("Alerts/AlertDailyBonus/chest3");
		Assert.True(RunUntil(delegate { return Logged("playing en/sounds/hello"); }, 10f));
		Assert.True(RunUntil(delegate { return Logged("CheckAlertsOrder 10"); }, 10f));
		// The chain removes the flag once its alert has been shown.
		Assert.False(Singleton<BookStorePrefs>.instance.HasKey("ShowRegInformAlert"));
	}

	// ---- J13 daily bonus ----

	[Fact]
	public void DailyBonusChestAddsCoinsOnceADay()
	{
		QuietMenu();
		Restart();
		StartToMainMenu();
		Opened("AlertDailyBonus");
		Assert.Equal(0, Singleton<UserData>.instance.getCoins());
		Tap("Alerts/AlertDailyBonus/chest2");
		Assert.True(RunUntil(delegate { return !Shown("AlertDailyBonus"); }, 10f));
		// The first chest gives the one-time amount, and the date saved with it is today's.
		int first = Singleton<ABTestPushParser>.instance.OneTimeReadCoins;
		Assert.Equal(first, Singleton<UserData>.instance.getCoins());
		Assert.Equal(DateTime.Now.Date, DateTime.Parse(Singleton<BookStorePrefs>.instance.GetString("DailyBonusDate")).Date);
		Restart();
		StartToMainMenu();
		// On a second start the same day, the chain passes step 7 with no bonus and the coins stay
		// as they were.
		Assert.True(RunUntil(delegate { return Logged("CheckAlertsOrder 7"); }, 5f));
		Assert.False(Shown("AlertDailyBonus"));
		Assert.Equal(first, Singleton<UserData>.instance.getCoins());
	}

	[Fact]
	public void LaterDailyBonusesComeFromTheDailyBonusCoinsConstant()
	{
		QuietMenu();
		// Once this flag is set, the one-time amount no longer applies and the chest gives one of
		// the listed values.
		Singleton<BookStorePrefs>.instance.SetInt("IsOneTimeReadBonusGived", 1);
		Singleton<BookStorePrefs>.instance.Save();
		Restart();
		StartToMainMenu();
		Opened("AlertDailyBonus");
		Tap("Alerts/AlertDailyBonus/chest4");
		Assert.True(RunUntil(delegate { return !Shown("AlertDailyBonus"); }, 10f));
		Assert.Contains(Singleton<UserData>.instance.getCoins(), new int[] { 5, 10, 15, 30 });
	}

	// ---- J17 parental gate ----

	[Fact]
	public void GateAsksThreeDigitsInWordsAndTheRightOnesRunTheSuccessAction()
	{
		MainMenu menu = QuietMenu();
		OpenGate("ParentControlAndroid");
		int[] code = GateCode(ParentalGate);
		Assert.Equal(3, code.Length);
		Assert.DoesNotContain(-1, code);
		// The three digits differ from each other and none is -1.
		Assert.True(code[0] != code[1] && code[1] != code[2] && code[0] != code[2]);
		Assert.True(EnvironmentBase.isBlocked);
		TapGateDigits(ParentalGate, code);
		Run(1f);
		Assert.False(MainGate().isOpen);
		// Success closes the gate and runs its action, which opens the options.
		Assert.True(menu.options.isOpen);
	}

	[Fact]
	public void WrongDigitGivesANewCodeAndClosingRunsTheFailureAction()
	{
		MainMenu menu = QuietMenu();
		OpenGate("ParentControlAndroid");
		int[] code = GateCode(ParentalGate);
		// (code[0] + 1) % 10 always differs from code[0]; for example 9 becomes 0. Two taps show
		// as "**".
		TapGateDigits(ParentalGate, new int[] { (code[0] + 1) % 10, code[1] });
		Assert.Equal("**", MainGate().gkanswer.text);
		// The third digit ends the attempt: the entry clears, the gate stays open and a new
		// three-digit code is set.
		TapGateDigits(ParentalGate, new int[] { code[2] });
		Assert.Equal("", MainGate().gkanswer.text);
		Assert.True(MainGate().isOpen);
		Assert.False(menu.options.isOpen);
		Assert.Equal(3, GateCode(ParentalGate).Length);
		// Closing runs the failure action: no options, no open alert, and the environment is
		// unblocked.
		Tap(ParentalGate + "/close");
		Run(1f);
		Assert.False(MainGate().isOpen);
		Assert.False(menu.options.isOpen);
		Assert.False(AlertBase.isOtherAlertOpen);
		Assert.False(EnvironmentBase.isBlocked);
	}

	// ---- J16 options ----

	[Fact]
	public void OptionsKeepTheAutoFlipSwitchAndOpenRateAndPrivacy()
	{
		MainMenu menu = QuietMenu();
		OpenGate("ParentControlAndroid");
		PassGate();
		// The switch starts off and one tap turns it on.
		Assert.False(menu.options.autoFlip.isOn);
		Tap("switchButton");
		Assert.True(menu.options.autoFlip.isOn);
		Tap("rate");
		// The rate link opens a page on the local bundle server's port.
		Assert.True(Logged("OpenURL http://127.0.0.1:" + bundlePort + "/rate.html"));
		Tap("policy");
		Assert.True(Logged("/en/privacy/"));
		Tap("Alerts/AlertOptions/close");
		Run(1f);
		// Closing the options saves the switch as 1, and the restart below finds it still on.
		Assert.Equal(1, Singleton<BookStorePrefs>.instance.GetInt("autoPageFlip"));
		Restart();
		menu = QuietMenu();
		OpenGate("ParentControlAndroid");
		PassGate();
		Assert.True(menu.options.autoFlip.isOn);
	}

	// ---- J18 sound and music ----

	[Fact]
	public void SliderDragsChangeTheVolumesApplyThemAndKeepThemAfterARestart()
	{
		QuietMenu();
		OpenGate("ParentControlAndroid");
		PassGate();
		// The two opposite 80 px drags must leave music at 0.25 and sound at 0.75, to two
		// decimals.
		Assert.True(Program.Drag("MusicSlider", -80f, 0f));
		Run(0.5f);
		Assert.True(Program.Drag("SoundSlider", 80f, 0f));
		Run(0.5f);
		float music = Singleton<BookStorePrefs>.instance.GetFloat("MusicVolume");
		float sound = Singleton<BookStorePrefs>.instance.GetFloat("SoundVolume");
		Assert.Equal(0.25f, music, 2);
		Assert.Equal(0.75f, sound, 2);
		// The music volume is applied to the background music source at once, and again after the
		// restart.
		Assert.Equal(music, Source("backgroundMusic").volume, 3);
		Assert.Equal(0f, Find("musicButton").transform.localPosition.x, 2);
		Restart();
		QuietMenu();
		Assert.Equal(music, Source("backgroundMusic").volume, 3);
		Assert.Equal(sound, Singleton<BookStorePrefs>.instance.GetFloat("SoundVolume"), 3);
	}

	// ---- J19 characters ----

	[Fact]
	public void TappedCharactersPlayTheirAnimationAndSoundButNotWhileAnAlertIsOpen()
	{
		MainMenu menu = QuietMenu();
		OpenGate("ParentControlAndroid");
		PassGate();
		// While the options alert is open, a tap on the gnome starts nothing, so no AudioSource is
		// on it yet.
		Assert.True(menu.options.isOpen);
		Tap("Gnome");
		Run(1f);
		Assert.Null(Source("Gnome"));
		Tap("Alerts/AlertOptions/close");
		Run(1f);
		Tap("Gnome");
		// With the alert closed, the tap plays gnome_out and runs the StandUp animation.
		Assert.True(Playing("Gnome", "gnome_out"));
		Assert.True(Array.Find(Find("Gnome").GetComponents<AnimationFrames>(), a => a.AnimationName == "StandUp").isAnimated);
		Tap("Gorinich");
		Assert.True(Playing("Gorinich", "dragon_center"));
		Tap("Tree");
		// The tree plays either of its two clips.
		Assert.True(Playing("Tree", "tree1") || Playing("Tree", "tree2"));
	}

	// ---- J20 promo shelf ----

	[Fact]
	public void PromoShelfListsScrollsAndSendsTheBannerThroughTheGateToTheStore()
	{
		QuietMenu();
		Tap("BuyBooks");
		Assert.True(RunUntil(delegate { return Find("BookShelf") != null; }, 10f));
		// After 4 s the shelf holds four children.
		Run(4f);
		Assert.NotNull(Find("The Whale SongNormal"));
		Assert.Equal(4, Find("BookShelf").transform.childCount);
		float x = Find("BookShelf").transform.position.x;
		// A 300 px drag to the left must move the shelf more than one unit left.
		Assert.True(Program.Drag("The Star GazerNormal", -300f, 0f));
		Run(1.5f);
		Assert.True(Find("BookShelf").transform.position.x < x - 1f);
		Tap("Firefly NightNormal");
		Opened("AlertAdvBanner");
		// The banner's agree button asks for the gate, and passing it logs the store link.
		OpenGate("agree");
		PassGate();
		Assert.True(Logged("OpenURL https://play.google.com/store/apps/details?id="));
		Tap("Menu");
		// Menu returns to the main menu, and the shelf is gone.
		Assert.True(RunUntil(delegate { return MainMenu.mainMenu != null && Find("BookShelf") == null; }, 10f));
	}
}
