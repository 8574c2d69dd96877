/*
 * Validates the grammar transducer G.fst in a language directory before the decoding graph is
 * built. Execute first reads words.txt to collect the ids of <s> and </s> as forbidden and to find
 * the id of #0. It then reads the word-level disambiguation ids, falling back to #0. Only after
 * that does CheckGFst print G.fst as text through fstprint and check every arc against those sets.
 * Arcs with disambiguation or epsilon input are compiled into a temporary FST, and fstinfo checks
 * it for cycles. The load methods fill the id sets that CheckGFst reads, so they must run first,
 * and any false result stops the chain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder.Be;

public class CheckGProperties
{
    /// <summary>
    /// Tool paths are relative by default; the internal setters let callers point them elsewhere
    /// before Execute runs.
    /// </summary>
    internal string FstcompileExecPath { get; set; } = "bin/fstcompile";
    internal string FstprintExecPath { get; set; } = "bin/fstprint";
    internal string FstinfoExecPath { get; set; } = "bin/fstinfo";

    /// <summary>
    /// Ids of &lt;s&gt; and &lt;/s&gt;; an arc carrying either one on its input or output side
    /// fails validation.
    /// </summary>
    readonly HashSet<int> forbiddenIdSet = new();
    /// <summary>
    /// Input ids allowed on arcs whose output is epsilon (0); these arcs are also kept for the
    /// cycle test.
    /// </summary>
    readonly HashSet<int> disambigIdSet = new();
    readonly string langDir;

    public CheckGProperties(string langDir)
    {
        this.langDir = langDir;
    }

    public bool Execute()
    {
        // zeroId stays -1 when words.txt has no #0 entry, and that -1 is the value the fallback in
        // LoadDisambigIds would add.
        if (!LoadWordIds(Path.Join(langDir, "words.txt"), out int zeroId))
        {
            return false;
        }
        if (!LoadDisambigIds(Path.Join(langDir, "phones", "wdisambig_words.int"), zeroId))
        {
            return false;
        }

        return CheckGFst();
    }

    private bool LoadWordIds(string path, out int outZeroId)
    {
        outZeroId = -1;

        try
        {
            foreach (var l in File.ReadLines(path))
            {
                var f = l.Split(' ');
                // Each line must be exactly "symbol id" separated by one space; a blank line, a
                // tab separator or an extra field fails the whole load instead of being skipped.
                if (f.Length != 2)
                {
                    return false;
                }
                var s = f[0];
                if (!int.TryParse(f[1], out var id))
                {
                    return false;
                }
                if (s.Equals("<s>") || s.Equals("</s>"))
                {
                    forbiddenIdSet.Add(id);
                }
                if (s.Equals("#0"))
                {
                    outZeroId = id;
                }
            }
            return true;
        }
        catch (Exception)
        {
            BuildLMLogger.Error($"opening {path}");
            return false;
        }
    }

    // If the file does not exist,
    // use only #0 as the disambiguation symbol.
    internal bool LoadDisambigIds(string path, int symZeroId)
    {
        try
        {
            if (File.Exists(path))
            {
                foreach (var l in File.ReadLines(path))
                {
                    // Each line must hold a single integer, so even a blank line makes the load
                    // fail.
                    if (!int.TryParse(l, out var v))
                    {
                        return false;
                    }
                    disambigIdSet.Add(v);
                }
            }
            else
            {
                disambigIdSet.Add(symZeroId);
            }

            return true;
        }
        catch (Exception)
        {
            BuildLMLogger.Error($"opening {path}");
            return false;
        }
    }

    private bool CheckGFst()
    {
        var gFstPath = Path.Join(langDir, "G.fst");
        if (!RunFstPrint(gFstPath, out var fstPrint))
        {
            return false;
        }

        List<string> line2save = new();
        bool foundZeroIlabel = false;
        foreach (var l in fstPrint)
        {
            // fstprint writes each arc as source, destination, ilabel, olabel and optionally
            // weight, separated by tabs; final-state lines have fewer fields and are skipped by
            // the length test.
            var f = l.Split('\t');
            if (4 <= f.Length)
            {
                // line involves ilabel and olabel
                if (!int.TryParse(f[2], out var ilabel) ||
                    !int.TryParse(f[3], out var olabel))
                {
                    BuildLMLogger.Error($"CheckGProperties validating error: line {l} in G.fst contains invalid ID");
                    return false;
                }
                // Forbidden symbols are checked first, so an arc with <s> or </s> fails even when
                // its other label is a disambiguation symbol.
                if (forbiddenIdSet.Contains(ilabel) ||
                    forbiddenIdSet.Contains(olabel))
                {
                    BuildLMLogger.Error($"CheckGProperties validating error: line {l} in G.fst contains forbidden symbol <s> or </s>");
                    return false;
                }
                // A disambiguation input must map to epsilon output. For example, an arc whose
                // input is the #0 id and whose output is 0 is saved, while the same arc with
                // output 5 fails.
                if (disambigIdSet.Contains(ilabel))
                {
                    line2save.Add(l);
                    if (olabel != 0)
                    {
                        BuildLMLogger.Error($"CheckGProperties validating error: line {l} in G.fst has disambig on input but no epsilon on output");
                        return false;
                    }
                    continue;
                }
                // This branch comes after the disambiguation test, so it sees only plain epsilon
                // inputs; these are saved as well and only raise a warning later.
                if (ilabel == 0)
                {
                    line2save.Add(l);
                    foundZeroIlabel = true;
                    continue;
                }
                // Every other arc must carry the same label on both sides.
                if (ilabel != olabel)
                {
                    BuildLMLogger.Error($"CheckGProperties validating error: line {l} in G.fst has inputs and outputs different but input is not disambig symbol");
                    return false;
                }
                continue;
            }
        }

        // Only the saved disambiguation and epsilon arcs are compiled, so a cyclic result from
        // fstinfo means a cycle made only of such arcs. If none were saved, the cycle test is
        // skipped.
        if (0 < line2save.Count)
        {
            // GetRandomFileName only returns a name in the current directory; the finally block
            // deletes the file whether or not compiling and checking succeed.
            var tmpFstFile = Path.GetRandomFileName();
            try
            {
                if (!RunFstCompile(line2save, tmpFstFile) ||
                    !RunFstInfo(tmpFstFile))
                {
                    return false;
                }
                if (foundZeroIlabel)
                {
                    BuildLMLogger.Warn($"CheckGProperties: warning: validating {gFstPath}: G.fst has epsilon-input arcs.  We don't expect these in most setups.");
                }
            }
            finally
            {
                File.Delete(tmpFstFile);
            }
        }

        BuildLMLogger.Info($"--> CheckGProperties successfully validated {gFstPath}");
        return true;
    }

    internal bool RunFstPrint(string path, out List<string> outFstPrint)
    {
        List<string> fstPrint = new List<string>();
        // The out list is assigned before any early return, so callers always get a list, which is
        // empty when the print fails.
        outFstPrint = fstPrint;
        if (!File.Exists(path))
        {
            BuildLMLogger.Error($"CheckGProperties: error: {path}  does not exist");
            return false;
        }

        var runner = new ExtRunner();
        try
        {
            // Wait blocks until fstprint exits, so fstPrint holds every non-empty output line when
            // this returns.
            runner.Run(
                    FstprintExecPath,
                    new string[] { FileUtil.EnclosePathStr(path) },
                    (sender, e) =>
                    {
                        if (!string.IsNullOrEmpty(e.Data))
                        {
                            fstPrint.Add(e.Data);
                        }
                    }, null
                ).Wait();
            return true;
        }
        catch (Exception)
        {
            BuildLMLogger.Error($"running command \"fstprint {path}\"");
            return false;
        }
    }

    internal bool RunFstCompile(List<string> fstCompileIn, string binaryFstPath)
    {
        var runner = new ExtRunner();
        try
        {
            // "-" makes fstcompile read text arcs from standard input; the saved lines are passed
            // as the runner's last argument to supply that input.
            runner.Run(
                    FstcompileExecPath,
                    new string[] { "-", binaryFstPath },
                    null, fstCompileIn.ToArray()
                ).Wait();
            return true;
        }
        catch (Exception)
        {
            BuildLMLogger.Error($"running command \"fstcompile\"");
            return false;
        }
    }

    internal bool RunFstInfo(string binaryFstPath)
    {
        bool result = true;

        var runner = new ExtRunner();
        try
        {
            runner.Run(
                    FstinfoExecPath,
                    new string[] { binaryFstPath },
                    (sender, e) =>
                    {
                        if (!string.IsNullOrEmpty(e.Data))
                        {
                            // fstinfo reports a "cyclic" property set to y or n; a y anywhere in
                            // the output only sets the flag, and the error is logged after Wait
                            // returns.
                            if (Regex.IsMatch(e.Data, "cyclic\\s+y"))
                            {
                                result = false;
                            }
                        }
                    }, null
                ).Wait();

            if (!result)
            {
                BuildLMLogger.Error("CheckGProperties validating error: G.fst has cycles containing only disambig symbols and epsilons.  Would cause determinization failure");
            }
            return result;
        }
        catch (Exception)
        {
            BuildLMLogger.Error($"running command \"fstinfo\"");
            return false;
        }
    }
} // class CheckGProperties
