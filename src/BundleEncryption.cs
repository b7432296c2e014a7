/*
 * Files are scrambled reversibly by writing a fixed four-byte marker and then the content with a
 * leading span XORed against a repeating key. Reading strips the marker and undoes the XOR only
 * when the marker is present; otherwise it returns the bytes unchanged. The span length depends on
 * the file extension, so encryption and decryption must see the same extension (buffers pass a
 * path for this) or the output will not match. File and buffer reads share one core routine.
 */
using System;
using System.IO;
namespace BundleEncryption
{
	public class BundleEncryption
	{
		/// <summary>
		/// Count of leading content bytes XORed for every extension except .csv; the marker does
		/// not record it, so changing it breaks reading of files written earlier.
		/// </summary>
		public static int MaxEncryptLengthUnity3D = 1000;
		public static byte[] EncryptedHeader = new byte[4] { 208, 207, 17, 224 };

		public static readonly int EncrytedHeaderLength = EncryptedHeader.Length;

		public static string DefaultKey => "ENCRYPTION_KEY_PLACEHOLDER";

		public static bool IsEncryptedHeader(byte[] fileBytes)
		{
			// Only the first four bytes are compared, so a longer array such as a whole file
			// passes if it starts with the marker; shorter arrays give false.
			if (fileBytes.Length >= EncrytedHeaderLength && fileBytes[0] == EncryptedHeader[0] && fileBytes[1] == EncryptedHeader[1] && fileBytes[2] == EncryptedHeader[2] && fileBytes[3] == EncryptedHeader[3])
			{
				return true;
			}
			return false;
		}

		public static void EncryptFile(string inputFilePath, string outFilePath)
		{
			encryptFile(inputFilePath, outFilePath, getMaxEncryptLength(inputFilePath));
		}

		public static byte[] DecryptOrReadFile(string inputFilePath)
		{
			return decryptOrReadFile(inputFilePath, getMaxEncryptLength(inputFilePath));
		}

		public static byte[] DecryptOrReadFile(byte[] inputBuffer, string filePathForReportError)
		{
			return decryptOrReadBuffer(inputBuffer, getMaxEncryptLength(filePathForReportError), filePathForReportError);
		}

		private static void encryptFile(string inputFilePath, string outFilePath, int maxEncrytedLength)
		{
			try
			{
                createParentDirectory(outFilePath);
                byte[] bytes = File.ReadAllBytes(inputFilePath);
                // A limit of 0 means the whole file; otherwise the shorter of limit and length,
                // e.g. limit 1000 on a 300-byte file XORs 300 bytes, on a 5000-byte file the first
                // 1000.
                int encryptLength = ((maxEncrytedLength == 0) ? bytes.Length : Math.Min(maxEncrytedLength, bytes.Length));
                string defaultKey = DefaultKey;
                for (int i = 0; i < encryptLength; i++)
                {
                    // Byte i uses key character i modulo key length and the cast keeps the low
                    // eight bits; XOR undoes itself, so decryption repeats this same loop.
                    bytes[i] = (byte)(bytes[i] ^ defaultKey[i % defaultKey.Length]);
                }
                using (FileStream fileStream = new FileStream(outFilePath, FileMode.Create, FileAccess.Write))
                {
                    using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                    {
                        // The marker is written before the content, so key positions count from
                        // the content start; the reader strips the marker before undoing the XOR.
                        binaryWriter.Write(EncryptedHeader);
                        binaryWriter.Write(bytes);
                        binaryWriter.Close();
                    }
                    fileStream.Close();
                }
            }
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// The reader must start at position 0; inputs shorter than the marker are returned as
		/// plain bytes.
		/// </summary>
		private static byte[] decryptOrReadFileCore(long fileLength, int maxLength, BinaryReader br)
		{
			bool isEncrypted = false;
			if (fileLength >= EncryptedHeader.Length)
			{
				byte[] header = br.ReadBytes(EncryptedHeader.Length);
				if (IsEncryptedHeader(header))
				{
					fileLength -= EncryptedHeader.Length;
					isEncrypted = true;
				}
				else
				{
					// Rewinding puts a plain file's first four bytes back into the result, which
					// needs a seekable stream; both callers supply one.
					br.BaseStream.Seek(0L, SeekOrigin.Begin);
				}
			}
			// ReadBytes takes an int count, so larger lengths cannot be read in one call.
			if (fileLength > int.MaxValue)
			{
				throw new Exception("File size error: ");
			}
			byte[] bytes = br.ReadBytes((int)fileLength);
			if (isEncrypted)
			{
				int decryptLength = ((maxLength == 0) ? bytes.Length : Math.Min(maxLength, bytes.Length));
				for (int i = 0; i < decryptLength; i++)
				{
					bytes[i] = (byte)(bytes[i] ^ DefaultKey[i % DefaultKey.Length]);
				}
			}
			return bytes;
		}

		private static byte[] decryptOrReadBuffer(byte[] buffer, int maxLength, string pathForReportError)
		{
			try
            {
                using (MemoryStream input = new MemoryStream(buffer))
                {
                    using (BinaryReader br = new BinaryReader(input))
                    {
                        return decryptOrReadFileCore(buffer.Length, maxLength, br);
                    }
                }
            }
			catch (Exception ex)
			{
				throw new Exception(pathForReportError + ex.ToString());
			}
		}

		private static byte[] decryptOrReadFile(string path, int maxLength)
		{
			try
			{
				using (FileStream input = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					using (BinaryReader br = new BinaryReader(input))
					{
						return decryptOrReadFileCore(input.Length, maxLength, br);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(path + ex.ToString());
			}
		}

		public static void createParentDirectory(string fullName)
		{
			string directoryName = Path.GetDirectoryName(fullName);
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
		}

		private static int getMaxEncryptLength(string inputFilePath)
		{
			// Lowercasing makes the match case-insensitive; a path without an extension falls to
			// the default limit.
			switch (Path.GetExtension(inputFilePath).ToLower())
			{
				case ".csv":
					return 0;
				case ".unity3d":
					return MaxEncryptLengthUnity3D;
				default:
					return MaxEncryptLengthUnity3D;
			}
		}

		public static bool IsEncryptedFile(string path)
		{
			try
			{
				using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					using (BinaryReader br = new BinaryReader(fs))
					{
						// Only the marker is read; the rest of the file is not checked.
						bool result = false;
						if (fs.Length >= EncryptedHeader.Length)
						{
							byte[] fileBytes = br.ReadBytes(EncryptedHeader.Length);
							if (IsEncryptedHeader(fileBytes))
							{
								result = true;
							}
						}
                        br.Close();
                        fs.Close();
						return result;
                    }
                }
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}
