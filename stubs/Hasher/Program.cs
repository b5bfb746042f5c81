// Stand-in for the product's signing program, Hasher/PriteTor.BI3D.Hasher.V1.exe beside the
// add-in, which is not among these sources. It reads the input file that ExternalExeHasher writes,
// {"Token": ..., "HexSha512Hash": ...}, and prints "signature:" and the HMAC-SHA512 of
// HexSha512Hash keyed with the token, in hexadecimal.
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

internal static class Program
{
    private static void Main(string[] args)
    {
        var input = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(File.ReadAllText(args[0]));
        using var hmac = new HMACSHA512(Encoding.UTF8.GetBytes(input["Token"] ?? ""));
        byte[] signature = hmac.ComputeHash(Encoding.UTF8.GetBytes(input["HexSha512Hash"]));
        Console.Write("signature:" + BitConverter.ToString(signature).Replace("-", ""));
    }
}
