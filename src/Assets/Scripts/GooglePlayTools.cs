/*
 * Opens the app's Play Store details page through a market: scheme URL built from a fixed package
 * id.
 */
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;

public class GooglePlayTools {
	private static string googlePlayUrl = "market://details?id=";
	private static string packageId = "com.example.batterycharger";

	public static void RateOnGooglePlay() {
		Application.OpenURL(googlePlayUrl + packageId);
	}
}
