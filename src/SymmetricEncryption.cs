/*
 * Encrypts and decrypts strings and byte arrays with Rijndael, using a key and IV derived from a
 * password. GenerateKey hashes the password's ASCII bytes with SHA-384 and splits the 48-byte hash
 * into a 32-byte key and a 16-byte IV, which are stored on the instance. The overloads that take a
 * password replace that stored state, so later calls without a password reuse it. Strings travel
 * as UTF-8 plaintext and Base64 ciphertext. Until a password has been supplied, every call with
 * non-empty input throws InvalidOperationException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Ralbevio.LannoRex.Sketch
{
	public class SymmetricEncryption
	{
		/// <summary>
		/// Null until GenerateKey runs; the Encrypt and Decrypt overloads test this field to detect
		/// that no password has been set.
		/// </summary>
		private byte[] mKey;
		private byte[] mVector;

		public SymmetricEncryption()
		{
		}

		public SymmetricEncryption(string password)
		{
			this.GenerateKey(password);
		}

		/// <summary>
		/// SHA-384 yields 48 bytes, so bytes 0..31 become the key and bytes 32..47 the IV, and no
		/// byte is shared between them.
		/// </summary>
		private void GenerateKey(string password)
		{
			using (SHA384Managed sha384 = new SHA384Managed())
			{
				byte[] hash = sha384.ComputeHash(new ASCIIEncoding().GetBytes(password));
				this.mKey = new byte[32];
				this.mVector = new byte[16];
				Array.Copy(hash, 0, this.mKey, 0, 32);
				Array.Copy(hash, 32, this.mVector, 0, 16);
			}
		}

		public string Encrypt(string plaintext, string password)
		{
			this.GenerateKey(password);
			return this.Encrypt(plaintext);
		}

		public string Encrypt(string plaintext)
		{
			// Null or empty input returns "" before the key check, so this succeeds even when no
			// password has been set.
			if (string.IsNullOrEmpty(plaintext))
				return "";

			if (this.mKey == null)
			{
				throw new InvalidOperationException("Password must be provided or set.");
			}

			byte[] bytes = Encoding.UTF8.GetBytes(plaintext);
			using (RijndaelManaged rijndael = new RijndaelManaged())
			{
				ICryptoTransform transform = rijndael.CreateEncryptor(this.mKey, this.mVector);
				using (MemoryStream stream = new MemoryStream())
				{
					using (CryptoStream encryptStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
					{
						encryptStream.Write(bytes, 0, bytes.Length);
						// FlushFinalBlock writes the final padded block; without it the last
						// partial block would be missing from the output.
						encryptStream.FlushFinalBlock();
					}
					return Convert.ToBase64String(stream.ToArray());
				}
			}
		}

		public byte[] Encrypt(byte[] plainData)
		{
			// Only null returns early. An empty array is still encrypted, producing one block of
			// padding.
			if (plainData == null)
				return null;

			if (this.mKey == null)
			{
				throw new InvalidOperationException("Password must be provided or set.");
			}

			byte[] bytes = plainData;
			using (RijndaelManaged rijndael = new RijndaelManaged())
			{
				ICryptoTransform transform = rijndael.CreateEncryptor(this.mKey, this.mVector);
				using (MemoryStream stream = new MemoryStream())
				{
					using (CryptoStream encryptStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
					{
						encryptStream.Write(bytes, 0, bytes.Length);
						encryptStream.FlushFinalBlock();
					}
					return stream.ToArray();
				}
			}
		}

		public string Decrypt(string encryptedText, string password)
		{
			this.GenerateKey(password);
			return this.Decrypt(encryptedText);
		}

		public string Decrypt(string encryptedText)
		{
			if (string.IsNullOrEmpty(encryptedText))
				return "";

			if (this.mKey == null)
			{
				throw new InvalidOperationException("Password must be provided or set.");
			}

			// Throws FormatException if the text is not valid Base64.
			byte[] bytes = Convert.FromBase64String(encryptedText);
			using (RijndaelManaged rijndael = new RijndaelManaged())
			{
				ICryptoTransform transform = rijndael.CreateDecryptor(this.mKey, this.mVector);
				using (MemoryStream stream = new MemoryStream(bytes))
				{
					using (CryptoStream decryptStream = new CryptoStream(stream, transform, CryptoStreamMode.Read))
					{
						// The plaintext is never longer than the ciphertext, because padding only
						// adds bytes, so a buffer of the ciphertext's length is enough. For
						// example, 5 plaintext bytes encrypt to 16 bytes, and the read returns 5.
						byte[] data = new byte[bytes.Length];
						int length = decryptStream.Read(data, 0, data.Length);
						return Encoding.UTF8.GetString(data, 0, length);
					}
				}
			}
		}

		public byte[] Decrypt(byte[] encryptedData)
		{
			if (encryptedData == null)
				return null;

			if (this.mKey == null)
			{
				throw new InvalidOperationException("Password must be provided or set.");
			}

			byte[] bytes = encryptedData;
			using (RijndaelManaged rijndael = new RijndaelManaged())
			{
				ICryptoTransform transform = rijndael.CreateDecryptor(this.mKey, this.mVector);
				using (MemoryStream stream = new MemoryStream(bytes))
				{
					using (CryptoStream decryptStream = new CryptoStream(stream, transform, CryptoStreamMode.Read))
					{
						byte[] data = new byte[bytes.Length];
						int length = decryptStream.Read(data, 0, data.Length);
						// Trims the buffer to the count actually read, so the result carries no
						// trailing zero bytes.
						Array.Resize(ref data, length);
						return data;
					}
				}
			}
		}
	}
}
