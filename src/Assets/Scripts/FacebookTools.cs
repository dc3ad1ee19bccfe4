/*
 * Opens the Facebook feed dialog in the browser to share a fixed store link, picture, name,
 * caption and description, with a redirect back to a page keyed by the caller's user id.
 */
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;

public class FacebookTools {
	private static string appId = "YOUR_FACEBOOK_APP_ID";
	private static string facebookUrl = "http://www.facebook.com/dialog/feed";
	private static string shareLink = "http://play.google.com/store/apps/details?id=com.example.batterycharger";
	private static string sharePicture = "http://games.example/images/logoEmergencyBatteryCharger.png";
	private static string shareName = "Emergency Battery Charger";
	private static string shareCaption = "Example Software Studio";
	private static string shareDescription = "Absolute MUST-HAVE android app.";
	private static string shareRedirectUri = "http://www.studio.example/index.php?user_id=";

	public static void ShareOnFacebook(string user_id) {
		// Every value but the app id is URL-escaped; user_id is appended to the redirect URI
		// before escaping, so any '&' or '=' in it stays inside the redirect_uri parameter.
		Application.OpenURL(facebookUrl + "?app_id=" + appId
		+ "&link=" + WWW.EscapeURL(shareLink)
		+ "&picture=" + WWW.EscapeURL(sharePicture)
		+ "&name=" + WWW.EscapeURL(shareName)
		+ "&caption=" + WWW.EscapeURL(shareCaption)
		+ "&description=" + WWW.EscapeURL(shareDescription)
		+ "&redirect_uri=" + WWW.EscapeURL(shareRedirectUri + user_id)
		);
	}
}
