/*
 * These xUnit tests give each test a fresh temporary folder and write a fixed 1500-byte plaintext
 * through the Encrypt helper. They then check the encrypted layout, the round trip through both
 * DecryptOrReadFile overloads, header detection, the extension-dependent length limit and the
 * error for a missing file.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static BundleEncryption.BundleEncryption;

public class BundleEncryptionTests : IDisposable
{
	/// <summary>
	/// xUnit creates a new instance for each test, so each test gets its own folder, and Dispose
	/// deletes it recursively.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
	/// <summary>
	/// The bytes cycle from 0 to 250. The length must exceed MaxEncryptLengthUnity3D, or the CSV
	/// limit test would compare two empty sequences and fail.
	/// </summary>
	static readonly byte[] plain = Enumerable.Range(0, 1500).Select(i => (byte)(i % 251)).ToArray();

	public BundleEncryptionTests()
	{
		Directory.CreateDirectory(dir);
	}

	public void Dispose()
	{
		Directory.Delete(dir, true);
	}

	// Writes the plain bytes to a file of the name's extension and encrypts it into a folder that does not exist yet.
	string Encrypt(string name)
	{
		string input = Path.Combine(dir, "plain" + Path.GetExtension(name));
		File.WriteAllBytes(input, plain);
		string output = Path.Combine(dir, "out", name);
		EncryptFile(input, output);
		return output;
	}

	[Fact]
	public void EncryptFileWritesHeaderThenInputXoredWithKey()
	{
		byte[] encrypted = File.ReadAllBytes(Encrypt("table.csv"));
		Assert.Equal(EncryptedHeader, encrypted.Take(4));
		// After the 4-byte header, byte i equals plain[i] XOR DefaultKey[i mod key length], so
		// file offset 4 pairs with DefaultKey[0]; for a CSV this holds over the whole input.
		Assert.Equal(plain, encrypted.Skip(4).Select((b, i) => (byte)(b ^ DefaultKey[i % DefaultKey.Length])));
	}

	[Fact]
	public void DecryptOrReadFileReturnsTheInput()
	{
		Assert.Equal(plain, DecryptOrReadFile(Encrypt("table.csv")));
	}

	[Fact]
	public void DecryptOrReadFileFromBytesReturnsTheInput()
	{
		string output = Encrypt("bundle.unity3d");
		Assert.Equal(plain, DecryptOrReadFile(File.ReadAllBytes(output), output));
	}

	[Fact]
	public void IsEncryptedTellsEncryptedFromPlain()
	{
		string output = Encrypt("table.csv");
		Assert.True(IsEncryptedFile(output));
		Assert.False(IsEncryptedFile(Path.Combine(dir, "plain.csv")));
		Assert.True(IsEncryptedHeader(File.ReadAllBytes(output)));
		Assert.False(IsEncryptedHeader(plain));
		// The first three header bytes alone must not count as encrypted.
		Assert.False(IsEncryptedHeader(EncryptedHeader.Take(3).ToArray()));
	}

	[Fact]
	public void CsvIsChangedPastTheLimitWhileOtherExtensionsKeepThoseBytes()
	{
		byte[] rest = plain.Skip(MaxEncryptLengthUnity3D).ToArray();
		Assert.NotEqual(rest, File.ReadAllBytes(Encrypt("table.csv")).Skip(4 + MaxEncryptLengthUnity3D));
		Assert.Equal(rest, File.ReadAllBytes(Encrypt("bundle.unity3d")).Skip(4 + MaxEncryptLengthUnity3D));
		Assert.Equal(rest, File.ReadAllBytes(Encrypt("bundle.bin")).Skip(4 + MaxEncryptLengthUnity3D));
	}

	[Fact]
	public void PlainInputComesBackUnchanged()
	{
		string input = Path.Combine(dir, "plain.unity3d");
		File.WriteAllBytes(input, plain);
		Assert.Equal(plain, DecryptOrReadFile(input));
		Assert.Equal(plain, DecryptOrReadFile(plain, input));
	}

	[Fact]
	public void MissingFileErrorBeginsWithThePath()
	{
		string path = Path.Combine(dir, "missing.csv");
		// Assert.Throws passes only for the exact type Exception, not for a subclass.
		Assert.StartsWith(path, Assert.Throws<Exception>(() => DecryptOrReadFile(path)).Message);
	}
}
