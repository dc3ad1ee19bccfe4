// Stand-in for the game's server (http://games.example/server/batteryCharger.php) and the studio's site
// (http://www.studio.example/index.php, where Facebook's share dialog returns after a share), which can't be had
// here. It listens on the port given on its command line; the game reaches it as its HTTP proxy
// (http_proxy=http://127.0.0.1:PORT), so the addresses in the scripts stay as they are.
// POST /server/batteryCharger.php, field token as ServerController makes it: function fbs answers "true" when the
// player has shared, else "false"; a bad token gets 400. GET /index.php?user_id=ID records that ID has shared.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

public class Program {
	private static HashSet<string> sharedUserIds = new HashSet<string>();

	public static void Main(string[] args) {
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://+:" + args[0] + "/");
		listener.Start();
		Console.WriteLine("listening on port " + args[0]);
		while(true) {
			HttpListenerContext context = listener.GetContext();
			string answer = Answer(context.Request);
			Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url + " -> " + (answer ?? "400"));
			context.Response.StatusCode = answer == null ? 400 : 200;
			byte[] body = Encoding.UTF8.GetBytes(answer ?? "bad request");
			context.Response.OutputStream.Write(body);
			context.Response.Close();
		}
	}

	private static string Answer(HttpListenerRequest request) {
		string userId = request.QueryString["user_id"];
		if(request.Url.AbsolutePath == "/index.php" && !string.IsNullOrEmpty(userId)) {
			sharedUserIds.Add(userId);
			return "shared";
		}
		if(request.Url.AbsolutePath != "/server/batteryCharger.php") {
			return null;
		}
		try {
			string token = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd())["token"];
			byte[] tokenBytes = Convert.FromBase64String(token.Replace('.', '=').Replace('-', '+').Replace('_', '/'));
			string[] parts = Encoding.UTF8.GetString(tokenBytes).Split(';');
			string md5 = Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(parts[0] + ";" + parts[1])));
			if(parts.Length == 3 && parts[2] == md5 && parts[0] == "fbs") {
				return sharedUserIds.Contains(parts[1]) ? "true" : "false";
			}
		} catch(Exception) {
		}
		return null;
	}
}
