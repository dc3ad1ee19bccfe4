/*
 * Asks the game server whether a user has shared the game. Each request posts a token built from
 * the function name and user id plus an MD5 of both, and a response body of "true" means yes.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class ServerController {
	/// <summary>
	/// Any transport error, or any body other than "true", returns false.
	/// </summary>
	public static bool IsFacebookShared(string userId) {
		WWWForm form = createRequestForm("fbs", userId);
		WWW w = GetWWW(form);

		if (w.error != null && w.error != String.Empty) {
			return false;
		} else {
			if(w.text == "true") {
				return true;
			} else {
				return false;
			}
		}
	}

	/// <summary>
	/// The token is "function;id;HEX-MD5" in Base64, with '=', '+' and '/' replaced by '.', '-' and
	/// '_'.
	/// </summary>
	private static WWWForm createRequestForm(string function, string playerId) {
		WWWForm form = new WWWForm();
		string tokenStr = function + ";" + playerId;

		MD5 md5 = MD5.Create();
		byte[] data = Encoding.ASCII.GetBytes(tokenStr);
		byte[] md5data = md5.ComputeHash(data);
		
		StringBuilder sb = new System.Text.StringBuilder();
		for (int i = 0; i < md5data.Length; i++) {
			sb.Append(md5data[i].ToString("X2"));
		}

		tokenStr = tokenStr + ";" + sb.ToString();

		byte[] tokenBytes = Encoding.UTF8.GetBytes(tokenStr);

		tokenStr = Convert.ToBase64String(tokenBytes);
		tokenStr = tokenStr.Replace('=', '.')
										.Replace('+', '-')
										.Replace('/', '_');
		form.AddField("token", tokenStr);

		return form;
	}
	
	private static WWW GetWWW(WWWForm form) {
		return GetWWW(form, true);
	}
	
	/// <summary>
	/// In synchronous mode this blocks the calling thread, checking once a second until the
	/// download finishes.
	/// </summary>
	private static WWW GetWWW(WWWForm form, bool synchronously) {
		WWW w = new WWW("http://games.example/server/batteryCharger.php", form);
		if (synchronously) {
			while (!w.isDone) {
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1.0f));
			}
		}
		return w;
	}

	public static IEnumerator WaitForSeconds(float sec) {
		yield return new WaitForSeconds(sec);
	}
}
