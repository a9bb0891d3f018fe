using System.Security.Cryptography;
using System.Text;

namespace M2M_Broker_Config;

/// <summary>
/// Encrypts text with AES under the given key; each write stores a fresh IV in front of the data.
/// </summary>
public class CryptoHelper {
	private readonly byte[] key;

	public CryptoHelper(byte[] key) {
		this.key = key;
	}

	/// <summary>
	/// Writes the encrypted text and closes the stream.
	/// </summary>
	public void Encrypt(Stream stream, String text) {
		using var aes = Aes.Create();
		aes.Key = key;
		stream.Write(aes.IV);
		using var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write);
		crypto.Write(Encoding.UTF8.GetBytes(text));
	}

	public String Decrypt(Stream stream) {
		using var aes = Aes.Create();
		aes.Key = key;
		var iv = new byte[aes.BlockSize / 8];
		stream.ReadExactly(iv);
		aes.IV = iv;
		using var crypto = new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Read);
		using var reader = new StreamReader(crypto, Encoding.UTF8);
		return reader.ReadToEnd();
	}
}
