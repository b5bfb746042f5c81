/*
 * Obtains a signature for a hash string from an external executable. Hash writes the input and a
 * token from the supplied callback as JSON to a fixed-name file in the temp directory. It then
 * runs the executable with that file's quoted path as its only argument and returns the output
 * text after "signature:".
 */
using PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;

namespace PriteTor.BI3D.Revit.Core.Hasher;
internal class ExternalExeHasher : IHasher
{
    private const string HASHER_INPUT_FILE_NAME = "v1hin.temp";

    private readonly string hasherExecutablePath;
    private readonly Func<string> getToken;
    private readonly Func<string> getTempDirectoryPath;

    public ExternalExeHasher(string hasherExecutablePath, Func<string> getToken, Func<string> getTempDirectoryPath)
    {
        this.hasherExecutablePath = hasherExecutablePath;
        this.getToken = getToken;
        this.getTempDirectoryPath = getTempDirectoryPath;
    }
    public string Hash(string input)
    {
        var hashInputFilePath = Path.Combine(getTempDirectoryPath.Invoke(), HASHER_INPUT_FILE_NAME);

        var externalExeHasherInput = new ExternalExeHasherInput
        {
            HexSha512Hash = input,
            Token = getToken.Invoke(),
        };

        var hasherInputJson = JsonConvert.SerializeObject(externalExeHasherInput);

        // The fixed file name is overwritten on every call, so calls running at the same time
        // share one file.
        File.WriteAllText(hashInputFilePath, hasherInputJson);

        var output = "";
        using (Process process = new Process())
        {
            process.StartInfo.FileName = hasherExecutablePath;
            process.StartInfo.Arguments = $"\"{hashInputFilePath.Replace("\\\\", "/")}\"";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();
            // Standard output is read to the end before WaitForExit, so a full output pipe cannot
            // stall the child process.
            output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
        }
        var split = output.Split(new string[] { "signature:" }, StringSplitOptions.None);
        // The marker must occur exactly once. Otherwise the whole output becomes the exception
        // message. The returned text keeps any trailing newline.
        if (split.Length != 2)
            throw new Exception(output);

        output = split[1];
        return output;
    }
}

class ExternalExeHasherInput
{
    public string Token { get; set; }
    public string HexSha512Hash { get; set; }
}
