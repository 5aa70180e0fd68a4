/*
 * Keeps per-user settings and identity in PlayerPrefs, encrypting each value with a key derived
 * from the device identifier. Each named getter, setter and deleter passes a fixed key to the
 * virtual Get, Set or Delete. Get and Set pass through Decrypt and Encrypt, so a value written on
 * one device reads back only where SystemInfo.deviceUniqueIdentifier hashes the same.
 */
using System;
using BRANOLIO.Util.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using UnityEngine;

public class LocalStorage
{
	protected static readonly string PlayerPrefs_UserId = "userId";

	protected static readonly string PlayerPrefs_SharedKey = "sharedKey";

	protected static readonly string PlayerPrefs_Username = "username";

	protected static readonly string PlayerPrefs_AvatarUrl = "avatarUrl";

	protected static readonly string PlayerPrefs_Position = "position";

	protected static readonly string PlayerPrefs_MuteMusic = "muteMusic";

	protected static readonly string PlayerPrefs_MuteSoundEffects = "muteSoundEffects";

	protected static readonly string PlayerPrefs_AddsAccepted = "AddsAccepted";

	protected static readonly string DebugPrefs_LastURL = "LastUrl";

	protected static readonly string PlayerPrefs_FirstGuestGame = "FirstGuestGame";

	/// <summary>
	/// Returns false when the key is absent, so the named Delete methods report whether anything
	/// was removed.
	/// </summary>
	public virtual bool Delete(string key)
	{
		if (this.Has(key))
		{
			PlayerPrefs.DeleteKey(key);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clears identity, avatar, position and audio settings. The AddsAccepted and FirstGuestGame
	/// entries are always kept, and LastUrl is kept when dontDeleteURL is true.
	/// </summary>
	public void DeleteAll(bool dontDeleteURL = false)
	{
		this.DeleteAvatarUrl();
		this.DeletePosition();
		this.DeleteSharedKey();
		this.DeleteUserId();
		this.DeleteUsername();
		this.DeleteMusicSettings();
		this.DeleteSoundEffectsSettings();
		if (!dontDeleteURL)
		{
			this.DeleteURLSettings();
		}
	}

	public bool DeleteAvatarUrl()
	{
		return this.Delete(LocalStorage.PlayerPrefs_AvatarUrl);
	}

	public bool DeleteMusicSettings()
	{
		return this.Delete(LocalStorage.PlayerPrefs_MuteMusic);
	}

	public bool DeletePosition()
	{
		return this.Delete(LocalStorage.PlayerPrefs_Position);
	}

	public bool DeleteSharedKey()
	{
		return this.Delete(LocalStorage.PlayerPrefs_SharedKey);
	}

	public bool DeleteSoundEffectsSettings()
	{
		return this.Delete(LocalStorage.PlayerPrefs_MuteSoundEffects);
	}

	public bool DeleteAddsSettings()
	{
		return this.Delete(LocalStorage.PlayerPrefs_AddsAccepted);
	}
	public bool DeleteFirstGame()
	{
		return this.Delete(LocalStorage.PlayerPrefs_FirstGuestGame);
	}

	public bool DeleteURLSettings()
	{
		Debug.LogError("DeleteURLSettings");
		return this.Delete(LocalStorage.DebugPrefs_LastURL);
	}

	public bool DeleteUserId()
	{
		Debug.LogError("DeleteUserId");
		return this.Delete(LocalStorage.PlayerPrefs_UserId);
	}

	public bool DeleteUsername()
	{
		return this.Delete(LocalStorage.PlayerPrefs_Username);
	}

	/// <summary>
	/// Returns null both for a missing key and for a stored value that fails to decrypt, because
	/// Decrypt swallows its exceptions.
	/// </summary>
	public virtual string Get(string key)
	{
		if (this.Has(key))
		{
			return this.Decrypt(PlayerPrefs.GetString(key));
		}
		return null;
	}

	public string GetAvatarUrl()
	{
		return this.Get(LocalStorage.PlayerPrefs_AvatarUrl);
	}

	public bool GetMusicSettings()
	{
		string value = this.Get(LocalStorage.PlayerPrefs_MuteMusic);
		bool result;
		// Values are written with bool.ToString as "True" or "False", which TryParse reads back
		// without regard to case. A missing or unreadable value gives false.
		if (value != null && bool.TryParse(value, out result))
		{
			return result;
		}
		return false;
	}

	public int? GetPosition()
	{
		string value = this.Get(LocalStorage.PlayerPrefs_Position);
		int position;
		// Gives null instead of 0 when there is no stored position or it does not parse, so
		// callers can tell "unset" apart from position 0.
		if (value != null && int.TryParse(value, out position))
		{
			return position;
		}
		return null;
	}

	public string GetSharedKey()
	{
		return this.Get(LocalStorage.PlayerPrefs_SharedKey);
	}

	public bool GetSoundEffectsSettings()
	{
		string value = this.Get(LocalStorage.PlayerPrefs_MuteSoundEffects);
		bool result;
		if (value != null && bool.TryParse(value, out result))
		{
			return result;
		}
		return false;
	}

	public bool GetAddsSettings()
	{
		string value = this.Get(LocalStorage.PlayerPrefs_AddsAccepted);
		bool result;
		if (value != null && bool.TryParse(value, out result))
		{
			return result;
		}
		return false;
	}
    public bool GetFirstGame()
    {
        string value = this.Get(LocalStorage.PlayerPrefs_FirstGuestGame);
        bool result;
        if (value != null && bool.TryParse(value, out result))
        {
            return result;
        }
        return false;
    }
    public string GetURLSettings()
	{
		return this.Get(LocalStorage.DebugPrefs_LastURL);
	}

	public string GetUserId()
	{
		return this.Get(LocalStorage.PlayerPrefs_UserId);
	}

	public string GetUsername()
	{
		return this.Get(LocalStorage.PlayerPrefs_Username);
	}

	public virtual bool Has(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	/// <summary>
	/// These Has methods call PlayerPrefs.HasKey directly rather than the virtual Has, so an
	/// override of Has does not change them.
	/// </summary>
	public bool HasAvatarUrl()
	{
		return PlayerPrefs.HasKey(LocalStorage.PlayerPrefs_AvatarUrl);
	}

	public bool HasMusicSettings()
	{
		return PlayerPrefs.HasKey(LocalStorage.PlayerPrefs_MuteMusic);
	}

	public bool HasPosition()
	{
		return PlayerPrefs.HasKey(LocalStorage.PlayerPrefs_Position);
	}

	public bool HasSharedKey()
	{
		return PlayerPrefs.HasKey(LocalStorage.PlayerPrefs_SharedKey);
	}

	public bool HasSoundEffectsSettings()
	{
		return PlayerPrefs.HasKey(LocalStorage.PlayerPrefs_MuteSoundEffects);
	}

	public bool HasAddsSettings()
	{
		return PlayerPrefs.HasKey(LocalStorage.PlayerPrefs_AddsAccepted);
	}

	public bool HasUserId()
	{
		return PlayerPrefs.HasKey(LocalStorage.PlayerPrefs_UserId);
	}

	public bool HasUsername()
	{
		return PlayerPrefs.HasKey(LocalStorage.PlayerPrefs_Username);
	}

	/// <summary>
	/// Strings are stored Base64-encoded after encryption. A null value is stored as an encrypted
	/// empty string.
	/// </summary>
	public virtual void Set(string key, string value)
	{
		PlayerPrefs.SetString(key, this.Encrypt(value));
	}

	public void SetAvatarUrl(string avatarUrl)
	{
		this.Set(LocalStorage.PlayerPrefs_AvatarUrl, avatarUrl);
	}

	public void SetMusicSettings(bool muteMusic)
	{
		this.Set(LocalStorage.PlayerPrefs_MuteMusic, muteMusic.ToString());
	}

	public void SetPosition(int position)
	{
		this.Set(LocalStorage.PlayerPrefs_Position, position.ToString());
	}

	public void SetSharedKey(string sharedKey)
	{
		this.Set(LocalStorage.PlayerPrefs_SharedKey, sharedKey);
	}

	public void SetSoundEffectsSettings(bool muteSoundEffects)
	{
		this.Set(LocalStorage.PlayerPrefs_MuteSoundEffects, muteSoundEffects.ToString());
	}

	public void SetAddsSettings(bool AddsSetings)
	{
		this.Set(LocalStorage.PlayerPrefs_AddsAccepted, AddsSetings.ToString());
	}
	public void SetFirstGuest(bool firstGame)
	{
		this.Set(LocalStorage.PlayerPrefs_FirstGuestGame, firstGame.ToString());
	}
	public void SetLastURL(string LastURL)
	{
		this.Set(LocalStorage.DebugPrefs_LastURL, LastURL);
	}

	public void SetUserId(string userId)
	{
        Debug.LogError("SetUserID cuserIdon ID: " + userId);
        this.Set(LocalStorage.PlayerPrefs_UserId, userId);
	}

	public void SetUsername(string username)
	{
		this.Set(LocalStorage.PlayerPrefs_Username, username);
	}

	protected virtual string Decrypt(string encryptedText)
	{
		try
		{
			// Rijndael with a 256-bit block in CBC mode. Key and IV come from the same device hash
			// as in Encrypt, so the two methods must stay in step.
			int blockSize = 256;
			System.Text.Encoding encoding = System.Text.Encoding.UTF8;
			IBufferedCipher cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new RijndaelEngine(blockSize)), new ZeroBytePadding());
			string deviceId = SystemInfo.deviceUniqueIdentifier;
            string sha256 = EncryptionHelper.SHA256String(deviceId);
			string sha1 = EncryptionHelper.SHA1String(deviceId);
			// The key is the UTF-8 bytes of the first 32 characters (256 / 8) of the SHA-256
			// string.
			byte[] key = encoding.GetBytes(sha256.Substring(0, blockSize / 8));
			// For a 256-bit block, GetBlockSize returns 32. The SHA-1 string is doubled so that 32
			// characters are available for the IV.
			byte[] iv = encoding.GetBytes((sha1 + sha1).Substring(0, cipher.GetBlockSize()));
			byte[] decrypted = EncryptionHelper.SymmetricEncryption(cipher, Convert.FromBase64String(encryptedText), key, iv, false);
			return encoding.GetString(decrypted, 0, decrypted.Length);
		}
        catch
		{
			// Any failure yields null, whether bad Base64, a wrong key or a hash string too short
			// to slice.
			return null;
		}
	}

	protected virtual string Encrypt(string plainText)
	{
		int blockSize = 256;
		System.Text.Encoding encoding = System.Text.Encoding.UTF8;
		IBufferedCipher cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new RijndaelEngine(blockSize)), new ZeroBytePadding());
		string deviceId = SystemInfo.deviceUniqueIdentifier;
        string sha256 = EncryptionHelper.SHA256String(deviceId);
        string sha1 = EncryptionHelper.SHA1String(deviceId);
		byte[] key = encoding.GetBytes(sha256.Substring(0, blockSize / 8));
		byte[] iv = encoding.GetBytes((sha1 + sha1).Substring(0, cipher.GetBlockSize()));
		if (plainText == null)
		{
			plainText = string.Empty;
		}
		// SymmetricEncryption's last argument picks the direction: true here, false in Decrypt.
		byte[] encrypted = EncryptionHelper.SymmetricEncryption(cipher, encoding.GetBytes((plainText == null) ? string.Empty : plainText), key, iv, true);
		return Convert.ToBase64String(encrypted);
	}
}
