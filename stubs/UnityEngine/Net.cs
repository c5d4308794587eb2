// Part of the stand-in for the Unity engine: web requests and the Android Java bridge.
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	// Real HTTP, started at construction. WWW_HOST_MAP ("host:port=host2:port2,...") redirects a host;
	// an unmapped host that is not loopback fails at once without touching the network.
	public class WWW
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task task;
		string failure;
		byte[] body;
		Texture image;

		public string url { get; private set; }

		public WWW(string url) : this(url, null, false) { }

		public WWW(string url, byte[] postData) : this(url, postData, true) { }

		WWW(string url, byte[] postData, bool post)
		{
			this.url = url;
			Uri target = Target(url);
			if (target == null) {
				failure = "host not reachable";
				return;
			}
			HttpRequestMessage request = new HttpRequestMessage(post ? HttpMethod.Post : HttpMethod.Get, target);
			if (post) {
				request.Content = new ByteArrayContent(postData ?? new byte[0]);
				request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
			}
			task = Fetch(request);
		}

		static Uri Target(string url)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
				return null;
			string map = Environment.GetEnvironmentVariable("WWW_HOST_MAP") ?? "";
			foreach (string pair in map.Split(',')) {
				string[] sides = pair.Split('=');
				if (sides.Length != 2 || !string.Equals(sides[0].Trim(), uri.Host + ":" + uri.Port, StringComparison.OrdinalIgnoreCase))
					continue;
				string to = sides[1].Trim();
				int colon = to.LastIndexOf(':');
				return new UriBuilder(uri) { Host = to.Substring(0, colon), Port = int.Parse(to.Substring(colon + 1)) }.Uri;
			}
			return uri.IsLoopback ? uri : null;
		}

		async Task Fetch(HttpRequestMessage request)
		{
			try {
				using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false)) {
					body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch (Exception e) {
				failure = e.Message;
			}
		}

		public bool isDone { get { return task == null || task.IsCompleted; } }
		public string error { get { return isDone ? failure : null; } }
		public byte[] bytes { get { return isDone ? body : null; } }
		public string text { get { return isDone && body != null ? Encoding.UTF8.GetString(body) : ""; } }

		/// <summary>
		/// Any successful body gives an empty Texture here, without decoding the bytes as an image
		/// as Unity does.
		/// </summary>
		public Texture texture {
			get {
				if (isDone && body != null && failure == null && image == null)
					image = new Texture();
				return image;
			}
		}
	}

	// Calls go to the object the host registered for the class name (Engine.RegisterJavaClass).
	public class AndroidJavaClass
	{
		readonly string className;

		public AndroidJavaClass(string className) { this.className = className; }

		public void CallStatic(string methodName, params object[] args) { Call(methodName, args); }

		public T CallStatic<T>(string methodName, params object[] args)
		{
			object result;
			if (!Engine.Convert(Call(methodName, args), typeof(T), out result) || result == null)
				return default(T);
			return (T)result;
		}

		object Call(string methodName, object[] args)
		{
			object impl;
			if (!Engine.javaClasses.TryGetValue(className, out impl))
				throw new Exception("java class not found: " + className);
			args = args ?? new object[0];
			Type type = impl as Type ?? impl.GetType();
			foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)) {
				ParameterInfo[] ps = m.GetParameters();
				if (m.Name != methodName || ps.Length != args.Length)
					continue;
				object[] converted = new object[args.Length];
				bool fits = true;
				for (int i = 0; i < args.Length && fits; i++)
					fits = Engine.Convert(args[i], ps[i].ParameterType, out converted[i]);
				if (!fits)
					continue;
				try {
					return m.Invoke(m.IsStatic ? null : impl, converted);
				} catch (TargetInvocationException e) {
					ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
				}
			}
			throw new Exception("java method not found: " + className + "." + methodName);
		}
	}
}
