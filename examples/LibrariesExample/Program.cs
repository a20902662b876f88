// Example for CalbeTor (003) and LorbeVelSharedLib (002): encrypts a file for a fresh key pair and decrypts it again,
// prints its SHA-256, and checks a page size (in mm) against the A4 layout.
// Usage: mono LibrariesExample.exe <file> [width-mm height-mm]
using System;
using System.IO;
using System.Linq;
using CalbeTor;
using LorbeVelSharedLib;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1) { Console.WriteLine("usage: LibrariesExample <file> [width-mm height-mm]"); return 2; }
        byte[] data = File.ReadAllBytes(args[0]);

        RsaTools.KeyPair pair = RsaTools.CreateKeyPair(2048);
        CryptographyTools.Encrypted encrypted = CryptographyTools.EncryptAes(data, pair.Public);
        byte[] decrypted = CryptographyTools.DecryptAes(encrypted, pair.Private);
        bool same = decrypted != null && decrypted.SequenceEqual(data);
        Console.WriteLine($"encrypted {data.Length} bytes to {encrypted.Data.Length} (+{encrypted.Key.Length} key bytes); decrypted back: {(same ? "identical" : "DIFFERENT")}");
        Console.WriteLine("SHA-256: " + string.Concat(ShaTools.GetHash(data, ShaTools.Algorithm.Sha256).Select(b => b.ToString("x2"))));

        float width = args.Length > 2 ? float.Parse(args[1]) : 210f, height = args.Length > 2 ? float.Parse(args[2]) : 297f;
        var page = new Layout { Orientation = width > height ? Orientation.Landscape : Orientation.Portrait, Size = new Area { Width = width, Height = height } };
        Console.WriteLine($"page {width} x {height} mm ({page.Size.PointsWidth:0.##} x {page.Size.PointsHeight:0.##} pt) is A4 portrait: {Layouts.A4Portrait.Matches(page)}");
        return same ? 0 : 1;
    }
}
