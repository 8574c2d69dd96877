/*
 * Runs the built language-model tool as a separate dotnet process and checks its exit code, its
 * progress output and the model files it leaves behind. Run writes each named input file into the
 * "in" folder of a fresh temporary directory. It replaces the IN and OUT placeholder arguments
 * with that directory's "in" and "out" paths, then returns the exit code, all standard output and
 * the out path. AssertModel then checks that the descriptor JSON, the graph, the language model
 * and the acoustic model exist, and that words.txt holds a given entry.
 */
using System.Diagnostics;
using System.Reflection;
using Xunit;

namespace LMBuilder.Tests;

/// <summary>The tool's jobs, started as the README says (dotnet BuildLM.dll ModelID InputDir OutputDir).</summary>
public class BuildLMJobTests
{
    /// <summary>
    /// The tool's directory comes from the assembly metadata entry keyed BuildLMDir. First throws
    /// if that entry is missing, which fails the static initialization, so every test here and in
    /// RuleTests that reads the field fails with it.
    /// </summary>
    internal static readonly string BuildLMDir = typeof(BuildLMJobTests).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "BuildLMDir").Value;

    private static (int, string, string) Run(Dictionary<string, string> inputs, params string[] args)
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Join(dir, "in"));
        foreach (var (name, text) in inputs)
        {
            File.WriteAllText(Path.Join(dir, "in", name), text);
        }
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        psi.ArgumentList.Add(Path.Join(BuildLMDir, "BuildLM.dll"));
        foreach (var a in args)
        {
            // Only arguments exactly equal to "IN" or "OUT" are replaced. Any other argument goes
            // through unchanged, so a test that leaves out "OUT" gives the tool only two paths.
            psi.ArgumentList.Add(a == "IN" ? Path.Join(dir, "in") : a == "OUT" ? Path.Join(dir, "out") : a);
        }
        using var p = Process.Start(psi);
        // Standard output is read to the end before WaitForExit, so the child cannot block on a
        // full output pipe while this process waits for it to exit.
        var stdout = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // The out path is returned even when the tool never created it, so AssertModel reports
        // missing files instead of Run failing.
        return (p.ExitCode, stdout, Path.Join(dir, "out"));
    }

    private static void AssertModel(string outDir, string model, string word)
    {
        Assert.True(File.Exists(Path.Join(outDir, model + ".json")));
        Assert.True(File.Exists(Path.Join(outDir, model, "wfst", "HCLG.fst")));
        Assert.True(File.Exists(Path.Join(outDir, model, "lm", "lm.arpa.gz")));
        Assert.True(File.Exists(Path.Join(outDir, model, "am", "final.mdl")));
        Assert.Contains(word, File.ReadAllText(Path.Join(outDir, model, "wfst", "words.txt")));
    }

    [Fact]
    public void DictionaryJobBuildsModelWithUserWords()
    {
        // The first dictionary line has a surface and a reading. The second adds two more fields,
        // and the third of these, 人名, appears in the part-of-speech part of the words.txt entry
        // that AssertModel looks for.
        var (code, stdout, outDir) = Run(new() { ["dictionary.txt"] = "テレザ てれざ\n山田太郎 やまだたろう 人名 2\n" }, "m1", "IN", "OUT");

        Assert.Equal(0, code);
        Assert.Contains("Progress:10\n", stdout);
        Assert.Contains("Progress:100\n", stdout);
        AssertModel(outDir, "m1", "山田太郎+やまだたろう+名詞-固有名詞-人名-一般_山田太郎");
    }

    [Fact]
    public void UtteranceJobBuildsModelFromText()
    {
        var (code, stdout, outDir) = Run(new()
        {
            ["utterance.txt"] = "# comment\nテレザの会議は3時から始まります。\n",
            ["dictionary.txt"] = "テレザ てれざ\n"
        }, "m2", "IN", "OUT");

        Assert.Equal(0, code);
        Assert.Contains("All user words are registered successfully.", stdout);
        Assert.Contains("Progress:100\n", stdout);
        AssertModel(outDir, "m2", "三+サン+名詞-数_三");
    }

    [Fact]
    public void BadArgumentsAndFailingStepGiveErrorCodes()
    {
        // With the output directory argument missing, the tool must exit with 255, which is
        // distinct from the 254 expected for a failing build step.
        Assert.Equal(255, Run(new(), "m3", "IN").Item1);
        // Every dictionary line is invalid, so AddNewWords throws and the build fails.
        Assert.Equal(254, Run(new() { ["dictionary.txt"] = "ひとつだけ\n" }, "m3", "IN", "OUT").Item1);
    }
}
