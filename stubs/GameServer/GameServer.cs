// Stand-in for the game's server: HTTP on 127.0.0.1, the encrypted envelope of BackendRPC, state in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;

namespace GameServerStandIn
{
	/// <summary>
	/// Answers every call of the game's backend client. Each request is the form field "data":
	/// {"meta":{"iv", "userid" | "first_secretkey"}, "body": base64(Rijndael-256-CBC-zero-padded JSON)};
	/// each answer is {"meta":{"status","errormsg","iv"}, "body"} with the body encrypted under the
	/// request's key and a fresh IV.
	/// </summary>
	public sealed partial class GameServer
	{
		static readonly JsonSerializerSettings WriteSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
		static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

		readonly object _lock = new object();
		readonly List<User> _users = new List<User>();
		readonly AsymmetricKeyParameter _privateKey;
		readonly Random _random = new Random();
		readonly DateTime _start = DateTime.UtcNow;
		HttpListener _listener;
		Thread _thread;
		int _nextQuizId = 1;

		public GameServer(string dataDir)
		{
			string pem = Path.Combine(dataDir, "private.pem");
			if (File.Exists(pem))
			{
				using (var reader = new StreamReader(pem))
				{
					object key = new PemReader(reader).ReadObject();
					_privateKey = key is AsymmetricCipherKeyPair ? ((AsymmetricCipherKeyPair)key).Private : (AsymmetricKeyParameter)key;
				}
			}
			LoadData(dataDir);
		}

		/// <summary>A copy of the list of accounts, for tests to read what the players did.</summary>
		public List<User> Users
		{
			get { lock (_lock) return _users.ToList(); }
		}

		/// <summary>Listens on http://127.0.0.1:port/ (0 = a free port) and returns the port.</summary>
		public int Start(int port)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			_listener = new HttpListener();
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_listener.Start();
			_thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
			_thread.Start();
			return port;
		}

		public void Stop()
		{
			if (_listener == null)
				return;
			_listener.Close();
			_thread.Join(2000);
			_listener = null;
		}

		void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = _listener.GetContext(); }
				catch { return; }
				try { Handle(context); }
				catch (Exception e) { Console.Error.WriteLine("GameServer: " + e); }
			}
		}

		void Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.TrimEnd('/');
			Func<User, JObject, object> handler;
			if (!_handlers.TryGetValue(path, out handler))
			{
				context.Response.StatusCode = 404;
				context.Response.Close();
				return;
			}
			string form;
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				form = reader.ReadToEnd();
			string key = null;
			string answer = null;
			int status = 0;
			string message = "";
			try
			{
				JObject envelope = JsonConvert.DeserializeObject<JObject>(FormField(form, "data"), ReadSettings);
				var meta = (JObject)envelope["meta"];
				string userId = (string)meta["userid"];
				User user = null;
				lock (_lock)
				{
					if (userId != null)
					{
						user = _users.FirstOrDefault(u => u.Id.ToString() == userId);
						if (user == null)
							throw new ApiError(JsonStatus.UserInformationNotFound, "UserNotFound");
						key = user.SharedKey;
					}
					else
						key = FirstKey((string)meta["first_secretkey"]);
					JObject body;
					try
					{
						byte[] plain = Cipher(false, Convert.FromBase64String((string)envelope["body"]), key, (string)meta["iv"]);
						body = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(plain).TrimEnd('\0'), ReadSettings);
					}
					catch (Exception)
					{
						throw new ApiError(JsonStatus.UserInformationNotFound, "InvalidKey");
					}
					answer = JsonConvert.SerializeObject(handler(user, body ?? new JObject()), WriteSettings);
				}
			}
			catch (ApiError e)
			{
				status = (int)e.Status;
				message = e.Message;
			}
			catch (Exception e)
			{
				status = (int)JsonStatus.UnknownError;
				message = e.Message;
			}
			Console.Error.WriteLine("GameServer: " + path + " -> " + status + " " + message);

			var reply = new JObject();
			string iv = "";
			string text = "";
			if (status == 0)
			{
				iv = Guid.NewGuid().ToString("N");
				text = Convert.ToBase64String(Cipher(true, Encoding.UTF8.GetBytes(answer), key, iv));
			}
			reply["meta"] = new JObject { { "status", status }, { "errormsg", message }, { "iv", iv } };
			reply["body"] = text;
			byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		static string FormField(string form, string name)
		{
			foreach (string pair in form.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == name)
					return WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			throw new ApiError(JsonStatus.UnknownError, "NoData");
		}

		/// <summary>The client's one-off key, encrypted with RSA-OAEP under the server's key.</summary>
		string FirstKey(string value)
		{
			byte[] bytes = Convert.FromBase64String(value);
			var rsa = new OaepEncoding(new RsaEngine());
			rsa.Init(false, _privateKey);
			return Encoding.UTF8.GetString(rsa.ProcessBlock(bytes, 0, bytes.Length));
		}

		static byte[] Cipher(bool encrypt, byte[] data, string key, string iv)
		{
			var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new RijndaelEngine(256)), new ZeroBytePadding());
			cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(Encoding.UTF8.GetBytes(key)), Encoding.UTF8.GetBytes(iv)));
			return cipher.DoFinal(data);
		}
	}
}
