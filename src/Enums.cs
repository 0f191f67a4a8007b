using System;

// Where the app runs an alert or gate from: the book store, inside a book, the Euro or the Russian menu.
public enum EnvironmentType { BOOKSTORE, INSIDE_BOOK, EURO, RUSSIAN }

public enum AlertKioskTabType { BUY_COINS, FREE_COINS, OPEN_BOOKS }

// Contents.cs indexes its labels by these values and casts stored ints onto them.
public enum ReadMode { None, readMySelf, readToMe, readWithoutStop }

[Flags]
public enum AnalyticsType { LOCALYTICS = 1, GA = 2, HISTORY = 4, FLURRY = 8, APPSFLYER = 16, AMAZON = 32, FB = 64 }

[Flags]
public enum UserGroupType { UNKNOWN = 1, ONETIME_READ = 2, OPEN_CHAPTERS = 4, WEEKLY_BOOKS = 8 }

public enum DownloadState { UNKNOWN, INPROGRESS, SUCCESS, FAIL }

// The level_type values of the Star Dust Statistics table (Rotate.win).
public enum ItemTypes { CLOSED_TO_PLAY = 0, OPEN_TO_PLAY = 1, PLAYED_ON_EASY_MODE = 2, PLAYED_ON_HARD_MODE = 3 }

public enum InviteBonusType { SENDER_BONUS, RECEIVER_BONUS, REGISTRATION_BONUS, VIDEO_ADV_BONUS, VKGROUP_JOIN_BONUS, APP_INSTALL_BONUS }

public enum FreeCoinJob { REGISTRATION, INVITE_FRIENDS, VKGROUP_JOIN, APP_INSTALL }

public enum JobState { SHOW, HIDE, GRAY }

public enum ShelfState { HIDED, CLOSED, OPEN, INPROGRESS }

public enum SettingsMenuState { None, Title, SettingsMenu }

// A book's packages: each names the suffix of its folder and archive (CustomFunctions.EnumStringValue).
public enum AssetType
{
	[StringValue("")] ASSET,
	[StringValue("_sounds")] AUDIO,
	[StringValue("_music")] MUSIC,
	[StringValue("_atlas")] ATLAS,
	ZIP
}

[AttributeUsage(AttributeTargets.Field)]
public class StringValueAttribute : Attribute
{
	public readonly string value;
	public StringValueAttribute(string value) { this.value = value; }
}

public enum PrefType { FLOAT, INT, STRING }

public enum FindPopUpObjectType { HIDDEN, BY_INDEX, BY_POSLIST, MOVABLE, BY_RANDOM, HIDE }
