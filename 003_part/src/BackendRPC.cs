/*
 * Sends JSON requests to a backend as encrypted form posts inside Unity coroutines and delivers
 * the parsed reply through callbacks. Each attempt serializes the payload and encrypts it with
 * Rijndael (256-bit block, CBC, zero-byte padding) under a 32-character key and a fresh IV. When
 * no usable user id and key pair is given, a key is created for the call and sent encrypted with
 * the server's RSA public key, which the constructor parses from PEM. The reply's metadata status
 * is checked, and the body is decrypted with the same key when the server returns an IV, or parsed
 * as plain JSON otherwise. Network failures are retried recursively, and the public overloads
 * supply DefaultRetries and cast the result to a dictionary or a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BRANOLIO.Extensions.UnityEngine;
using BRANOLIO.Util.Security;
using MiniJSON;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Quizly.Extensions.UnityEngine;
using UnityEngine;
using Debug = UnityEngine.Debug;


/// <summary>
/// Its only state is the server key and DefaultRetries; keys, IVs and results of each call live in
/// the coroutine's locals.
/// </summary>
public class BackendRPC : IBackendRPC {
	/// <summary>
	/// Stays null when built without a PEM key; then only calls that carry a user id and a
	/// 32-character key can be sent.
	/// </summary>
	protected RSACryptoServiceProvider _serverPublicKey;

	// Retry de manera recursiva "retries" veces si la llamada falla.
	protected virtual IEnumerator Invoke(string url, string userId, string encryptionKey,
	                                     Dictionary<string, object> json, Action<object> onComplete, Action<JsonError> onError,
	                                     int remainingRetries) {
		// onComplete receives the raw deserialized object, and it can be null when the body parses
		// to nothing or its inner parse fails after an error is already set.
		var wwwForm = new WWWForm();

		// A null payload is sent as an empty JSON object.
		if(json == null)
			json = new Dictionary<string, object>();

		// KEYSIZE counts characters; their UTF-8 bytes form the key, so 32 one-byte characters
		// give a 256-bit key, and KEYSIZE * 8 = 256 also sets the block size to 32 bytes.
		const int KEYSIZE = 32;
		// A retry repeats the call as it was given, not with the key made below for this attempt.
		string givenKey = encryptionKey;

		//-------------------------------------- 
		// Dinamically creating IV Key (IV Key must have the same length that a regular key for making possible CBCBlocks)
		var blockcipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new RijndaelEngine(KEYSIZE * 8)), new ZeroBytePadding());
		var encoding = Encoding.UTF8;
		// A new IV for each attempt, cut to the block size of 32 characters; it fills the 32-byte
		// block only if every character encodes to one byte.
		var iv = EncryptionHelper.SHA256String(EncryptionHelper.GenerateKey(32)).Substring(0, blockcipher.GetBlockSize());
		// --------------------------------------

		Dictionary<string, object> superjson  = new Dictionary<string, object>();
		// meta is sent with every request and always carries the IV needed to decrypt the body.
		var meta = new Dictionary<string, object>();
		superjson["meta"] = meta;
		meta["iv"] = iv;

		// In this branch only the user id is sent, never the key; the else branch also runs for a
		// valid key with an empty user id, and that key is then kept and sent under RSA.
		if(!string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(encryptionKey) && encryptionKey.Length == KEYSIZE) {
			meta["userid"] = userId;
		} else {
			//--------------------------------------
			// Dinamically creating Master key
			if(string.IsNullOrEmpty(encryptionKey) || encryptionKey.Length != KEYSIZE)
				encryptionKey = EncryptionHelper.SHA256String(EncryptionHelper.GenerateKey(32)).Substring(0, KEYSIZE);
			// --------------------------------------

			//--------------------------------------
			// Encrypting the key for sending the first message
			if (_serverPublicKey != null)
				meta["first_secretkey"] = Convert.ToBase64String(_serverPublicKey.Encrypt(encoding.GetBytes(encryptionKey), true));
			else {
				// Without the server's public key the key could only travel readable, so nothing is sent.
				if (onError != null)
					onError(new JsonError(JsonStatus.UnknownError, url + "\nNo server public key"));
				// yield break skips the request and the final dispatch, so onComplete is not
				// called for this attempt.
				yield break;
			}
			//--------------------------------------
		}
		//-------------------------------------- 

		superjson["body"] = Convert.ToBase64String(EncryptionHelper.SymmetricEncryption(blockcipher, encoding.GetBytes(Json.Serialize(json)), encoding.GetBytes(encryptionKey), encoding.GetBytes(iv), true));

		Debug.Log("Call at: " + url + "\n\n" + Json.Serialize(superjson) + "\n\n\n" + Json.Serialize(json) + "\n\n" + iv);

		wwwForm.AddField("data", Json.Serialize(superjson));
		wwwForm.AddField("app_id", "0");

		var headers = wwwForm.headers;
		// Asks for a compressed reply, which is then read through UncompressString.
		headers["Accept-Encoding"] = "gzip,deflate";
		var www = new WWW(url, wwwForm.data, headers);
		// Suspends the coroutine until the request completes or fails.
		yield return www;

		JsonError error = null;

		object response = null;

		if (string.IsNullOrEmpty(www.error)) {
			var responseText = www.UncompressString();

			Debug.Log(url + "\n\n" + responseText);

			try {
				
				// For a reply that is not a JSON object, `as` yields null and the next indexer
				// throws; a missing metadata key throws KeyNotFoundException; both end in the
				// outer catch as UnknownError.
				var responsejson = Json.Deserialize(responseText) as Dictionary<string, object>;

				Debug.Log("Text: ");
				Debug.Log(responseText);

				//-------------------------------------- 
				// Getting metadata and checking if status is OK
				var metadata = JsonMetadata.FromJson((Dictionary<string, object>) responsejson[JsonMetadata.MetadataJsonProperty]);
				if (metadata == null) {
					error = new JsonError(JsonStatus.MetadataNotFound, JsonStatus.MetadataNotFound.ToString());
					Debug.Log ("metadata == null)");
				}else{
					//Si el ststus es diferente a ok
					if (metadata.Status != JsonStatus.Ok) {
						Debug.Log ("metadata.Status != JsonStatus.Ok");
						error = new JsonError(metadata.Status, metadata.Error);
					}
				}

                //-------------------------------------- 
				// Ok, we can get the body and check for error
				if (error==null) {

					Debug.Log ("error == null");
					//-------------------------------------- 
					// Decoding the body

					var encodedBody = (string) responsejson["body"];

					Debug.Log("Body: " + encodedBody);

					//--------------------------------------
					//If we are using encription (aka this response is encrypted)
					if (!string.IsNullOrEmpty(metadata.IV)) {
						Debug.Log("!string.IsNullOrEmpty(metadata.IV)");

						// Uses this attempt's key, either the caller's or the one generated above,
						// together with the IV from the reply's metadata rather than the one sent.
						byte[] btext = EncryptionHelper.SymmetricEncryption(blockcipher, Convert.FromBase64String(encodedBody), encoding.GetBytes(encryptionKey), encoding.GetBytes(metadata.IV),
							false);

						var text = encoding.GetString(btext, 0, btext.Length);
						Debug.Log("Debug");
						Debug.Log(text);

						// Cuts the text to its outer braces, dropping padding bytes; for
						// "{\"a\":1}" followed by two zero bytes, start is 0 and length is min(9,
						// 6 + 1) = 7.
						var jsonStartIndex = Mathf.Max(0, text.IndexOf('{'));
						var jsonEndIndex = Mathf.Min(text.Length - jsonStartIndex, text.LastIndexOf('}') - jsonStartIndex + 1);
						text = text.Substring(jsonStartIndex, jsonEndIndex);
						try {
							response = Json.Deserialize(text);
						} catch (Exception e) {
							// response stays null here, so only onError runs.
							error = new JsonError(JsonStatus.UnknownError, www.url + "\n" + text + "\n" + e.Message + "\n" + e.StackTrace);
						}

						if (response == null) {
							Debug.Log("response==null");
						}

					} else {

						Debug.Log("Otherwise, we aren't using any encryption");

						//Otherwise, we aren't using any encryption
						response = Json.Deserialize(encodedBody);

						if (response == null) {
							Debug.Log("response==null");
						}else {
							Debug.Log("response!=null");
						}
					}

					//--------------------------------------
				}

			} catch (Exception e) {
				//--------------------------------------
				// If sth goes utterly wrong
				error = new JsonError(JsonStatus.UnknownError, www.url + "\n" + responseText + "\n" + e.Message + "\n" + e.StackTrace);
			}
		} else {

			//Si salio mal y hay retries, reintentamos...
			if (remainingRetries > 0) {

				Debug.Log ("else if (remainingRetries > 0){");
				// The nested call writes into this attempt's locals, so the caller's callbacks
				// still run once, from the dispatch below; with DefaultRetries 2 at most three
				// requests go out.
				yield return CoroutineExtensions.BeginCoroutine(
					Invoke(url, userId, givenKey, json,
						(object retryResponse) => {response = retryResponse;}, 
						(JsonError e) => {error = e;}, 
						remainingRetries - 1)
				);
			} else {
			
				Debug.Log ("Otro else");
				//-------------------------------------- 
				var errorCode = www.error;

				// For "404 Not Found" the text before the first space is 404, used as the status
				// only if JsonStatus defines that value.
				var errorIndex = errorCode.IndexOf(' ');

				int intValue;
				if (errorIndex > 0 && int.TryParse(errorCode.Substring(0, errorIndex), out intValue) && Enum.IsDefined(typeof(JsonStatus), intValue)) {
					error = new JsonError((JsonStatus) intValue, www.url + "\n" + errorCode);
				} else if (errorCode.StartsWith("Could not resolve host:") || errorCode.StartsWith("The request timed out.")
				           || errorCode.StartsWith("The Internet connection appears to be offline.") || errorCode.EndsWith("(Connection timed out)") 
				           || errorCode.Contains("FileNotFound")) {
					// Listed connection and timeout messages map to PageNotFound.
					error = new JsonError(JsonStatus.PageNotFound, errorCode);
				} else {
					error = new JsonError(JsonStatus.UnknownError, www.url + "\n" + www.error);
				}
				//-------------------------------------- 
			}
		}

		// Single dispatch point for success, server errors, parse errors and retry results; a null
		// callback is skipped.
		if (error == null) {

			if (onComplete != null){
				Debug.Log("onComplete");
				onComplete(response);
			}
		} else {

			 if (onError != null){
				onError(error);
			}
		}
	}

	/// <summary>
	/// Builds an instance without a server key.
	/// </summary>
	public BackendRPC() : this(null) {
	}

	public BackendRPC(string serverPublicKey) {
		if (!string.IsNullOrEmpty(serverPublicKey)) {
			// Reads an RSA public key from PEM text; a PEM that holds another kind of object makes
			// the cast throw.
			PemReader pr = new Org.BouncyCastle.OpenSsl.PemReader(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(serverPublicKey))));
			RsaKeyParameters RSAparams = (RsaKeyParameters) pr.ReadObject();
			RSAParameters parameters = new RSAParameters();
			// Modulus and exponent are copied as unsigned big-endian bytes, the form RSAParameters
			// expects.
			parameters.Modulus = RSAparams.Modulus.ToByteArrayUnsigned();
			parameters.Exponent = RSAparams.Exponent.ToByteArrayUnsigned();
			RSACryptoServiceProvider rsa = (RSACryptoServiceProvider) RSACryptoServiceProvider.Create();
			// Keeps the imported key out of the persistent key container store.
			rsa.PersistKeyInCsp = false;
			rsa.ImportParameters(parameters);
			rsa.PersistKeyInCsp = false;
			_serverPublicKey = rsa;
		}

	}

	/// <summary>
	/// Defaults to 0, meaning a failed request is not repeated.
	/// </summary>
	public int DefaultRetries;
	// Hay uno con diferencias, que son el Retries
	public virtual IEnumerator Invoke(string url, string userId, string encryptionKey, Dictionary<string, object> json, Action<Dictionary<string, object>> onComplete, Action<JsonError> onError) {
		// Resolves to the dictionary overload below with DefaultRetries.
		yield return CoroutineExtensions.BeginCoroutine(Invoke(url, userId, encryptionKey, json, onComplete, onError, DefaultRetries));
	}

	// Hay uno con diferencias, que son el Retries
	public virtual IEnumerator Invoke(string url, string userId, string encryptionKey, Dictionary<string, object> json, Action<Dictionary<string, object>> onComplete, Action<JsonError> onError, int retries) {
		// Casts with `as`, so a list or other reply reaches onComplete as null.
		yield return CoroutineExtensions.BeginCoroutine(Invoke(url, userId, encryptionKey, json, (object response) => {
			if (onComplete != null)
				onComplete(response as Dictionary<string, object>);
		}, onError, retries));
	}

	// Hay uno con diferencias, que son el Retries
	public virtual IEnumerator Invoke(string url, string userId, string encryptionKey, Dictionary<string, object> json, Action<List<object>> onComplete, Action<JsonError> onError) {
		// Resolves to the list overload below with DefaultRetries.
		yield return CoroutineExtensions.BeginCoroutine(Invoke(url, userId, encryptionKey, json, onComplete, onError, DefaultRetries));
	}

	// Hay uno con diferencias, que son el Retries
	public virtual IEnumerator Invoke(string url, string userId, string encryptionKey, Dictionary<string, object> json, Action<List<object>> onComplete, Action<JsonError> onError, int retries) {
		// Casts with `as`, so an object reply reaches onComplete as null.
		yield return CoroutineExtensions.BeginCoroutine(Invoke(url, userId, encryptionKey, json, (object response) => {
			if (onComplete != null)
				onComplete(response as List<object>);
		}, onError, retries));
	}
}
