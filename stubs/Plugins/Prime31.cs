// Stand-in for the Prime31 Twitter and Facebook plug-ins: signing in and posting succeed at once and
// are reported through the plug-ins' events (Twitter: loginSucceededEvent, then requestDidFinishEvent
// after a post; Facebook: preLoginSucceededEvent, then postImage's completion handler with no error).
// Nothing is sent anywhere; the failure events are never raised. A new start of the app
// (EngineLoop.Reset) clears the events' handlers, as a new process would. Also the namespaces
// P31RestKit and Gem, which the game only names in using directives.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class P31Error
	{
	}

	public static class TwitterManager
	{
		public static event Action<string> loginSucceededEvent;
		public static event Action<string> loginFailedEvent;
		public static event Action<object> requestDidFinishEvent;
		public static event Action<string> requestDidFailEvent;

		// A new start of the app (EngineLoop.Reset) has no handlers, as a new process has none.
		static TwitterManager()
		{
			EngineLoop.Restarting += delegate
			{
				loginSucceededEvent = null;
				loginFailedEvent = null;
				requestDidFinishEvent = null;
				requestDidFailEvent = null;
			};
		}

		internal static void LoginSucceeded(string username)
		{
			if (loginSucceededEvent != null)
				loginSucceededEvent(username);
		}

		internal static void RequestDidFinish(object result)
		{
			if (requestDidFinishEvent != null)
				requestDidFinishEvent(result);
		}
	}

	public static class TwitterAndroid
	{
		public static void showLoginDialog(bool useExternalBrowserForAuthentication)
		{
			TwitterManager.LoginSucceeded("player");
		}

		public static void postStatusUpdate(string status)
		{
			TwitterManager.RequestDidFinish(new Dictionary<string, object>());
		}

		public static void postStatusUpdate(string status, byte[] image)
		{
			TwitterManager.RequestDidFinish(new Dictionary<string, object>());
		}
	}

	public static class FacebookManager
	{
		public static event Action preLoginSucceededEvent;
		public static event Action<P31Error> loginFailedEvent;

		static FacebookManager()
		{
			EngineLoop.Restarting += delegate
			{
				preLoginSucceededEvent = null;
				loginFailedEvent = null;
			};
		}

		internal static void PreLoginSucceeded()
		{
			if (preLoginSucceededEvent != null)
				preLoginSucceededEvent();
		}
	}

	public static class FacebookAndroid
	{
		public static void loginWithPublishPermissions(string[] permissions)
		{
			FacebookManager.PreLoginSucceeded();
		}
	}

	public class Facebook
	{
		private static Facebook facebook = new Facebook();

		public static Facebook instance
		{
			get { return facebook; }
		}

		/// <summary>
		/// Calls completionHandler with no error (null) and an empty result.
		/// </summary>
		public void postImage(byte[] image, string message, Action<string, object> completionHandler)
		{
			if (completionHandler != null)
				completionHandler(null, new Dictionary<string, object>());
		}
	}

	public static class Utils
	{
		public static void logObject(object obj)
		{
			Debug.Log(obj);
		}
	}
}

namespace P31RestKit
{
	internal class P31RestKitNamespacePlaceholder
	{
	}
}

namespace Gem
{
	internal class GemNamespacePlaceholder
	{
	}
}
