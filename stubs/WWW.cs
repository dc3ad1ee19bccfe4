// Stand-in for Unity's WWW and WWWForm: a real HTTP POST of the form's fields, done in the background.
// .NET's HttpClient takes its proxy from http_proxy: that is how the game reaches stubs/server here.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWWForm {
		internal Dictionary<string, string> fields = new Dictionary<string, string>();

		public void AddField(string fieldName, string value) {
			// A repeated field name keeps only its last value here, unlike Unity's WWWForm, which
			// sends every added field.
			fields[fieldName] = value;
		}
	}

	public class WWW {
		private static HttpClient client = new HttpClient();
		private Task request;
		public string error { get; private set; }
		public string text { get; private set; } = "";

		public WWW(string url, WWWForm form) {
			request = Post(url, form);
		}

		public bool isDone {
			get { return request.IsCompleted; }
		}

		public static string EscapeURL(string s) {
			return WebUtility.UrlEncode(s);
		}

		private async Task Post(string url, WWWForm form) {
			try {
				HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
				text = await response.Content.ReadAsStringAsync();
				if(!response.IsSuccessStatusCode) {
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch(Exception e) {
				error = e.Message;
			}
		}
	}
}
