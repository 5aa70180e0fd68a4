/*
 * Checks helper-library rules directly, without a GameSession: SHA digests and BouncyCastle
 * symmetric encryption as the backend uses them, BackendRPC refusing to send without the server's
 * public key, LocalStorage keeping PlayerPrefs values encrypted, and UncompressString reading both
 * gzip and plain bytes. The LocalStorage test swaps PlayerLoop.PrefsFile and resets the loop,
 * hence the shared PlayerLoop collection.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using BRANOLIO.Util.Security;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Quizly.Extensions.UnityEngine;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules of the maker's helper libraries that the backend calls and the stored settings rest on.
/// </summary>
[Collection("PlayerLoop")]
public class HelperLibraryTests
{
	[Fact]
	public void BackendBodyRoundTripsThroughEncryptionHelper()
	{
		Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", EncryptionHelper.SHA256String("abc"));
		Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", EncryptionHelper.SHA1String("abc"));
		Assert.Equal(32, EncryptionHelper.GenerateKey(32).Length);
		Assert.NotEqual(EncryptionHelper.GenerateKey(32), EncryptionHelper.GenerateKey(32));

		// Cipher, key and IV made as BackendRPC makes them.
		var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new RijndaelEngine(256)), new ZeroBytePadding());
		// Each value is the first characters of a hex digest, so the key is 32 bytes, and the IV
		// is as long as a block, which is 32 bytes for a 256-bit Rijndael block.
		byte[] key = Encoding.UTF8.GetBytes(EncryptionHelper.SHA256String(EncryptionHelper.GenerateKey(32)).Substring(0, 32));
		byte[] iv = Encoding.UTF8.GetBytes(EncryptionHelper.SHA256String(EncryptionHelper.GenerateKey(32)).Substring(0, cipher.GetBlockSize()));
		string json = "{\"email\":\"fan@example.com\",\"lang\":\"es_ES\"}";

		byte[] encrypted = EncryptionHelper.SymmetricEncryption(cipher, Encoding.UTF8.GetBytes(json), key, iv, true);
		byte[] decrypted = EncryptionHelper.SymmetricEncryption(cipher, encrypted, key, iv, false);

		// The JSON is 42 UTF-8 bytes; zero-byte padding fills it to two 32-byte blocks, which
		// gives 64. Because the text ends in a non-zero byte, removing the padding restores it
		// exactly.
		Assert.Equal(64, encrypted.Length);
		Assert.Equal(json, Encoding.UTF8.GetString(decrypted));
	}

	[Fact]
	public void WithoutTheServersPublicKeyNoRequestIsSent()
	{
		JsonError error = null;
		BRANOLIO.Extensions.UnityEngine.CoroutineExtensions.BeginCoroutine(new BackendRPC().Invoke("http://127.0.0.1:9/register", null, null, null, (Dictionary<string, object> body) => { }, e => error = e));
		// The error is read right after BeginCoroutine, so the refusal has to happen before any
		// request goes to the unused port.
		Assert.Contains("No server public key", error.Error);
	}

	[Fact]
	public void LocalStorageValueIsStoredEncryptedAndReadBackAfterARestart()
	{
		string previousFile = PlayerLoop.PrefsFile;
		PlayerLoop.PrefsFile = Path.GetTempFileName();
		try
		{
			new LocalStorage().SetUserId("user-42");
			// The reset stands for a restart. The raw PlayerPrefs value must differ from the plain
			// id, and a new LocalStorage must still decrypt it.
			PlayerLoop.Reset();

			Assert.NotEqual("user-42", PlayerPrefs.GetString("userId"));
			Assert.Equal("user-42", new LocalStorage().GetUserId());
		}
		finally
		{
			File.Delete(PlayerLoop.PrefsFile);
			PlayerLoop.PrefsFile = previousFile;
		}
	}

	[Fact]
	public void UncompressStringReadsGzipAndPlainBytes()
	{
		const string text = "{\"meta\":{\"status\":0},\"body\":\"ñ\"}";
		var zipped = new MemoryStream();
		// Disposing the GZipStream writes the gzip trailer before ToArray is called; the ñ checks
		// multi-byte UTF-8 decoding in both paths.
		using (var gzip = new GZipStream(zipped, CompressionMode.Compress))
		{
			byte[] plain = Encoding.UTF8.GetBytes(text);
			gzip.Write(plain, 0, plain.Length);
		}

		Assert.Equal(text, WWWExtensions.UncompressString(zipped.ToArray()));
		Assert.Equal(text, WWWExtensions.UncompressString(Encoding.UTF8.GetBytes(text)));
	}
}
