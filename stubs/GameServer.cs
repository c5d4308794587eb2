// Stand-in for the game's server (not part of this project): an HttpListener on loopback that serves
// /update/config.bin (server-config.json beside this library, in the config protocol that
// Core.decryptConfig reads) and blank images for the offer files under /update/, and takes the logs
// (POST /crlog, in the protocol Tools.sseaEncrypt writes) and the saves that failed to load (POST /crbadsav).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SimpleJSON;

public class GameServer
{
	// The config protocol's character tables, as Core holds them.
	const string SRC = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~ \r\n\t";
	const string DST = "QDOS'b=y@NRG}\\[gV6C4Jh)|EH.LYWu8P2<9ZT3UXp(o1c-07&Bs*rzd,ax_/Mfvit\"#?lk>!`%${;]:5e^mnq+K~I FAjw\r\n\t";
	const string LogKey = "LOG_ENCRYPTION_KEY";
	static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

	readonly HttpListener listener = new HttpListener();
	readonly List<JSONNode> logs = new List<JSONNode>();
	readonly List<byte[]> badSaves = new List<byte[]>();

	public int Port { get; private set; }
	// Test switch: the config cannot be given (an error status).
	public bool ConfigFails;
	static readonly string DataFile = Path.Combine(AppContext.BaseDirectory, "server-config.json");

	// Listens on 127.0.0.1 at the port given, or at a free one.
	public GameServer(int port = 0)
	{
		if (port == 0) {
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		Port = port;
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Task.Run(Serve);
	}

	// The decoded logs (each with "action", "key", "params", "seq") and the bad saves, as received.
	public JSONNode[] Logs { get { lock (logs) return logs.ToArray(); } }
	public byte[][] BadSaves { get { lock (badSaves) return badSaves.ToArray(); } }

	async Task Serve()
	{
		while (listener.IsListening) {
			HttpListenerContext context;
			try {
				context = await listener.GetContextAsync();
			} catch (Exception) {
				return;
			}
			try {
				Answer(context);
			} catch (Exception e) {
				Reply(context, 500, Encoding.UTF8.GetBytes(e.Message));
			}
		}
	}

	void Answer(HttpListenerContext context)
	{
		string path = context.Request.Url.AbsolutePath;
		MemoryStream body = new MemoryStream();
		context.Request.InputStream.CopyTo(body);
		byte[] ok = Encoding.ASCII.GetBytes("OK");
		if (path == "/update/config.bin" && !ConfigFails) {
			Reply(context, 200, Encoding.ASCII.GetBytes(EncodeConfig(File.ReadAllText(DataFile))));
		} else if (path == "/update/config.bin") {
			Reply(context, 503, new byte[0]);
		} else if (path.StartsWith("/update/") && path.EndsWith(".png")) {
			Reply(context, 200, Png);
		} else if (path == "/crlog" && context.Request.HttpMethod == "POST") {
			byte[] data = body.ToArray();
			Xor(data);
			JSONNode log = JSON.Parse(Encoding.UTF8.GetString(data));
			if (log["action"].Value != "log")
				throw new InvalidDataException("not a log");
			lock (logs)
				logs.Add(log);
			Reply(context, 200, ok);
		} else if (path == "/crbadsav" && context.Request.HttpMethod == "POST") {
			lock (badSaves)
				badSaves.Add(body.ToArray());
			Reply(context, 200, ok);
		} else {
			Reply(context, 404, new byte[0]);
		}
	}

	static void Reply(HttpListenerContext context, int status, byte[] data)
	{
		context.Response.StatusCode = status;
		context.Response.ContentLength64 = data.Length;
		context.Response.OutputStream.Write(data, 0, data.Length);
		context.Response.Close();
	}

	// The inverse of Core.decryptConfig: the character at i goes (i+7)%11-1 steps along SRC->DST.
	static string EncodeConfig(string text)
	{
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < text.Length; i++) {
			char c = text[i];
			for (int j = 1; j < (i + 7) % 11; j++)
				c = DST[SRC.IndexOf(c)];
			sb.Append(c);
		}
		return sb.ToString();
	}

	// The log protocol: bytes XORed with a key stream built from the key and the Fibonacci numbers.
	static void Xor(byte[] data)
	{
		byte[] kb = Encoding.ASCII.GetBytes(LogKey);
		long[] fibo = new long[68];
		fibo[0] = fibo[1] = 1;
		for (int i = 2; i < 68; i++)
			fibo[i] = fibo[i - 1] + fibo[i - 2];
		int km = 0;
		foreach (byte b in kb)
			km += b;
		int ksl = Math.Max(km & 63, 32);
		for (int i = 0; i < data.Length; i++)
			data[i] ^= (byte)((kb[fibo[i % ksl + 2] % kb.Length] + (int)fibo[i % ksl + 4]) & 0xff);
	}
}
