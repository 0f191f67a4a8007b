// Stand-in for the VK (VKontakte) SDK: the SDK initialises, but sign-in is refused and every API call
// answers its callback with an authorisation error.
using System;
using System.Collections;
using UnityEngine;

namespace VK
{
	public class Error
	{
		public int errorCode;
		public string errorMessage;

		public Error(int errorCode, string errorMessage)
		{
			this.errorCode = errorCode;
			this.errorMessage = errorMessage;
		}

		public override string ToString()
		{
			return errorCode + " " + errorMessage;
		}
	}

	public class Friend
	{
		public int id;
		public string firstName;
		public string lastName;
		public bool online;
		public string photoUrl;

		public Friend(Hashtable data)
		{
			id = Convert.ToInt32(data["id"]);
			firstName = data["first_name"] as string;
			lastName = data["last_name"] as string;
			online = Convert.ToBoolean(data["online"]);
			photoUrl = data["photo_100"] as string;
		}
	}

	public static class VKontakte
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return false; }
		}

		// No user is signed in, so there is no user id.
		public static int UserId
		{
			get { return 0; }
		}

		public static void Init(Action onInit)
		{
			IsInitialized = true;
			if (onInit != null)
				onInit();
		}

		public static void Login(string scope, Action<bool> callback)
		{
			Debug.Log("VK: sign-in (" + scope + ") refused");
			if (callback != null)
				callback(false);
		}

		public static void Logout()
		{
		}
	}

	public static class VKApi
	{
		public static bool testMode { get; set; }

		static Error Refused(string method)
		{
			Debug.Log("VK: " + method + " refused, not signed in");
			return new Error(5, "User authorization failed: not signed in.");
		}

		public static void GetUserInfo(int userId, Action<Friend, Error> callback)
		{
			callback(null, Refused("users.get"));
		}

		public static void GetFriends(int offset, int count, Action<Friend[], Error> callback)
		{
			callback(null, Refused("friends.get"));
		}

		public static void GetAppFriends(int offset, int count, Action<Friend[], Error> callback)
		{
			callback(null, Refused("friends.getAppUsers"));
		}

		public static void JoinToGroup(int groupId, Action<Error> callback)
		{
			callback(Refused("groups.join"));
		}

		public static void SendMessageToFriend(int[] userIds, string message)
		{
			Refused("messages.send");
		}
	}
}
