// Example: encrypts one file with BundleEncryption and reads it back both ways.
using System;
using System.IO;
using System.Linq;
using static BundleEncryption.BundleEncryption;

// Any argument count other than two prints the usage line and exits with status 1.
if (args.Length != 2)
{
	Console.WriteLine("usage: dotnet run --project example -- <input file> <output file>");
	return 1;
}
string input = Path.GetFullPath(args[0]);
string output = Path.GetFullPath(args[1]);
// The input is read before EncryptFile runs, so the later comparisons use the original bytes even
// when both paths name the same file.
byte[] plain = File.ReadAllBytes(input);
EncryptFile(input, output);
Console.WriteLine($"{output} is encrypted: {IsEncryptedFile(output)}");
Console.WriteLine($"DecryptOrReadFile(path) equals the input: {DecryptOrReadFile(output).SequenceEqual(plain)}");
Console.WriteLine($"DecryptOrReadFile(bytes, path) equals the input: {DecryptOrReadFile(File.ReadAllBytes(output), output).SequenceEqual(plain)}");
return 0;
