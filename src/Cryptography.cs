using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Text encryption for the app's own files: AES-256-CBC with a random IV and an HMAC-SHA256 seal,
/// both keys derived from the SetKey string, written as Base64 of IV + cipher text + seal.
/// Decrypting anything else (plain text, another key, a damaged file) throws.
/// </summary>
public class Cryptography
{
	private byte[] aesKey;
	private byte[] macKey;

	public void SetKey(string key)
	{
		using (SHA256 sha = SHA256.Create())
		{
			aesKey = sha.ComputeHash(Encoding.UTF8.GetBytes("aes:" + key));
			macKey = sha.ComputeHash(Encoding.UTF8.GetBytes("mac:" + key));
		}
	}

	public string EncryptStringData(string data)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = aesKey;
			aes.GenerateIV();
			byte[] plain = Encoding.UTF8.GetBytes(data);
			byte[] cipher;
			using (ICryptoTransform encryptor = aes.CreateEncryptor())
				cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
			byte[] message = new byte[aes.IV.Length + cipher.Length + 32];
			Buffer.BlockCopy(aes.IV, 0, message, 0, aes.IV.Length);
			Buffer.BlockCopy(cipher, 0, message, aes.IV.Length, cipher.Length);
			byte[] seal = Seal(message, message.Length - 32);
			Buffer.BlockCopy(seal, 0, message, message.Length - 32, 32);
			return Convert.ToBase64String(message);
		}
	}

	public string DecryptStringData(string data)
	{
		byte[] message = Convert.FromBase64String(data.Trim());
		if (message.Length < 16 + 16 + 32)
			throw new CryptographicException("Data is too short to be encrypted text");
		int length = message.Length - 32;
		byte[] seal = Seal(message, length);
		int diff = 0;
		for (int i = 0; i < 32; i++)
			diff |= seal[i] ^ message[length + i];
		if (diff != 0)
			throw new CryptographicException("Data was not encrypted with this key");
		using (Aes aes = Aes.Create())
		{
			aes.Key = aesKey;
			byte[] iv = new byte[16];
			Buffer.BlockCopy(message, 0, iv, 0, 16);
			aes.IV = iv;
			using (ICryptoTransform decryptor = aes.CreateDecryptor())
				return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(message, 16, length - 16));
		}
	}

	private byte[] Seal(byte[] message, int count)
	{
		if (aesKey == null)
			throw new InvalidOperationException("Cryptography: SetKey was not called");
		using (HMACSHA256 hmac = new HMACSHA256(macKey))
			return hmac.ComputeHash(message, 0, count);
	}
}
