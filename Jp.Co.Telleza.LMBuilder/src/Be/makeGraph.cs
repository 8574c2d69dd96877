/*
 * Builds the decoding graph HCLG.fst from the lexicon with disambiguation symbols
 * (L_disambig.fst), the grammar G.fst, and the tree and final.mdl of an acoustic model directory.
 * The constructor only queues four steps on the StepBuilder base; nothing runs until those steps
 * execute. The steps compose L with G, expand to context-dependent phones (CLG), build the HMM
 * transducer without self-loops (Ha), then compose Ha with CLG and add the self-loops. The steps
 * are chained through files in dstDir: LG.fst, CLG.fst, ilabel, Ha.fst and disambig_tid.int are
 * each written by one step and read by a later one, so queue order matters. Every step runs Kaldi
 * or OpenFst command-line tools through ExtRunner and waits for each one to exit before starting
 * the next.
 */
using System;
using System.IO;
using System.Linq;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder.Be;

public class MakeGraph : StepBuilder
{
    /// <summary>
    /// Set as soon as the object is built, but the file exists only after the queued steps have
    /// run.
    /// </summary>
    public string DstGraphPath { get; }

    public MakeGraph(string srcAcousticModelDir,
                     string srcFstDir,
                     string dstDir)
    {
        FileUtil.CreateDirIfNotExists(dstDir);

        var outLGFst = Path.Join(dstDir, "LG.fst");
        Funcs.Add(new ComposeLGFst(
                Path.Join(srcFstDir, "L_disambig.fst"),
                Path.Join(srcFstDir, "G.fst"),
                outLGFst));

        var outClgFst = Path.Join(dstDir, "CLG.fst");
        // Context table written by fstcomposecontext for CLG's input labels, later read by
        // make-h-transducer.
        var outIlabelInt = Path.Join(dstDir, "ilabel");
        Funcs.Add(new ComposeCLGFst(
                outLGFst,
                Path.Join(srcFstDir, "phones", "disambig.int"),
                Path.Join(srcAcousticModelDir, "tree"),
                outClgFst,
                outIlabelInt));

        var outHaFst = Path.Join(dstDir, "Ha.fst");
        // Transition-id disambiguation symbols written by make-h-transducer and removed from the
        // graph by fstrmsymbols in the final step.
        var outDisambigInt = Path.Join(dstDir, "disambig_tid.int");
        Funcs.Add(new ComposeHaFst(
                Path.Join(srcAcousticModelDir, "final.mdl"),
                Path.Join(srcAcousticModelDir, "tree"),
                outIlabelInt,
                outHaFst,
                outDisambigInt));

        DstGraphPath = Path.Join(dstDir, "HCLG.fst");
        Funcs.Add(new ComposeHCLGFst(
                outHaFst,
                outClgFst,
                outDisambigInt,
                Path.Join(srcAcousticModelDir, "final.mdl"),
                DstGraphPath));
    }

    /// <summary>
    /// Composes L_disambig with G, then determinizes, minimizes, pushes weights and sorts arcs by
    /// input label; each tool writes a temporary file that the next one reads.
    /// </summary>
    private class ComposeLGFst : IStepFunc
    {

        public ComposeLGFst(
            string inLDisambigFstPath, string inGFstPath,
            string outFstPath, ExtRunner? extRunner = null)
        {
            InLDisambigFstPath = inLDisambigFstPath;
            InGFstPath = inGFstPath;
            OutFstPath = outFstPath;
            // Runner is static, so passing an extRunner replaces it for every ComposeLGFst
            // instance, not only this one.
            if (null != extRunner)
            {
                Runner = extRunner;
            }
        }

        public void Exec()
        {
            Progress.Toward(62);
            var composeTmpFstPath = OutFstPath + "_compose_tmp";
            // L is composed on the left, so LG maps phones plus disambiguation symbols on input to
            // words on output.
            Runner.Run(
                Path.Join("fsttablecompose.exe"),
                new string[] {
                    FileUtil.EnclosePathStr(InLDisambigFstPath),
                    FileUtil.EnclosePathStr(InGFstPath),
                    FileUtil.EnclosePathStr(composeTmpFstPath),
                })
                .Wait();

            var determinizeTmpFstPath = OutFstPath + "_determinze_tmp";
            // --use-log=true makes determinization work in the log semiring.
            Runner.Run(
                Path.Join("fstdeterminizestar.exe"),
                new string[] {
                    "--use-log=true",
                    FileUtil.EnclosePathStr(composeTmpFstPath),
                    FileUtil.EnclosePathStr(determinizeTmpFstPath),
                })
                .Wait();

            var minimizeEncodedTmpFstPath = OutFstPath + "_minimize_tmp";
            // Minimizes while treating label pairs and weights as single encoded labels, so the
            // transducer's labelling is kept.
            Runner.Run(
                Path.Join("fstminimizeencoded.exe"),
                new string[] {
                    FileUtil.EnclosePathStr(determinizeTmpFstPath),
                    FileUtil.EnclosePathStr(minimizeEncodedTmpFstPath)
                })
                .Wait();

            // Push the weights towards the initial state.
            var pushedTmpFstPath = OutFstPath + "_pushed_tmp";
            Runner.Run(
                Path.Join("fstpushspecial.exe"),
                new string[] {
                    FileUtil.EnclosePathStr(minimizeEncodedTmpFstPath),
                    FileUtil.EnclosePathStr(pushedTmpFstPath)
                })
                .Wait();

            // Make sure isymbols are sorted so we can compose efficiently.
            Runner.Run(
                Path.Join("fstarcsort.exe"),
                new string[] {
                    "--sort_type=ilabel",
                    FileUtil.EnclosePathStr(pushedTmpFstPath),
                    FileUtil.EnclosePathStr(OutFstPath)
                })
                .Wait();

            // The intermediate files are removed only after the arc-sorted LG.fst has been
            // written.
            File.Delete(composeTmpFstPath);
            File.Delete(determinizeTmpFstPath);
            File.Delete(minimizeEncodedTmpFstPath);
            File.Delete(pushedTmpFstPath);
        }

        string InLDisambigFstPath { get; }
        string InGFstPath { get; }
        string OutFstPath { get; }
        static ExtRunner Runner { get; set; } = new ExtRunner();

    } // class ComposeLGFst

    /// <summary>
    /// Expands LG to context-dependent phone labels, using the context width and central position
    /// read from the tree.
    /// </summary>
    private class ComposeCLGFst : IStepFunc
    {
        public ComposeCLGFst(string inFstPath, string inDisambigPath, string inTreePath, string outFstPath, string outLabelPath, ExtRunner? extRunner = null)
        {
            InFstPath = inFstPath;
            InDisambigPath = inDisambigPath;
            InTreePath = inTreePath;
            OutFstPath = outFstPath;
            OutLabelPath = outLabelPath;
            if (null != extRunner)
            {
                Runner = extRunner;
            }
        }

        public void Exec()
        {
            Progress.Toward(64);
            (var contextLength, var centralPosition) = GetTreeInfo(InTreePath);
            var composedFstPath = OutFstPath + "_composed";
            // The positional OutLabelPath receives the context table for later steps; the context
            // disambiguation ids are written to OutLabelPath with "_tmp" appended.
            Runner.Run(
                Path.Join("fstcomposecontext.exe"),
                new string[] {
                    "--context-size=" + contextLength.ToString(),
                    "--central-position=" + centralPosition.ToString(),
                    "--read-disambig-syms=" + FileUtil.EnclosePathStr(InDisambigPath),
                    "--write-disambig-syms=" + FileUtil.EnclosePathStr(OutLabelPath + "_tmp"),
                    FileUtil.EnclosePathStr(OutLabelPath),
                    FileUtil.EnclosePathStr(InFstPath),
                    FileUtil.EnclosePathStr(composedFstPath)
                })
                .Wait();

            // Sorting by input label prepares CLG to be composed on the right of Ha.
            Runner.Run(
                Path.Join("fstarcsort.exe"),
                new string[] {
                    "--sort_type=ilabel",
                    FileUtil.EnclosePathStr(composedFstPath),
                    FileUtil.EnclosePathStr(OutFstPath)
                })
                .Wait();
            File.Delete(composedFstPath);
        }

        /// <summary>
        /// Reads tree-info output lines such as "context-width 3", taking the second
        /// space-separated field, so that line gives 3. A value stays 0 if its line never appears,
        /// and int.Parse throws on a malformed number.
        /// </summary>
        private static (int, int) GetTreeInfo(string iTreePath)
        {
            int contextLength = 0;
            int centralPosition = 0;
            Runner.Run(
                    Path.Join("tree-info.exe"),
                    new string[] { FileUtil.EnclosePathStr(iTreePath) },
                    (sender, arg) =>
                {
                    if (!string.IsNullOrEmpty(arg.Data))
                    {
                        if (arg.Data.Contains("context-width"))
                        {
                            contextLength = int.Parse(arg.Data.Split(' ')[1]);
                        }
                        if (arg.Data.Contains("central-position"))
                        {
                            centralPosition = int.Parse(arg.Data.Split(' ')[1]);
                        }
                    }
                }).Wait();
            return (contextLength, centralPosition);
        }

        private string InFstPath { get; }
        private string InDisambigPath { get; }
        private string InTreePath { get; }
        private string OutFstPath { get; }
        private string OutLabelPath { get; }
        private static ExtRunner Runner { get; set; } = new ExtRunner();

    } // class ComposeCLGFst

    /// <summary>
    /// Runs make-h-transducer, which maps transition ids to CLG input labels; its output Ha leaves
    /// out self-loops, which the final step adds.
    /// </summary>
    private class ComposeHaFst : IStepFunc
    {
        /// <summary>
        /// Transition-probability scale passed to make-h-transducer.
        /// </summary>
        private const int TSCALE = 1;

        public ComposeHaFst(string inChainModelPath, string inTreePath, string inILabelPath, string outHaFstPath, string outTidPath, ExtRunner? extRunner = null)
        {
            InChainModelPath = inChainModelPath;
            InTreePath = inTreePath;
            InILabelPath = inILabelPath;
            OutHaFstPath = outHaFstPath;
            OutTidPath = outTidPath;
            if (null != extRunner)
            {
                Runner = extRunner;
            }
        }

        public void Exec()
        {
            Progress.Toward(66);
            Runner.Run(
                Path.Join("make-h-transducer.exe"),
                new string[] {
                    "--disambig-syms-out=" + FileUtil.EnclosePathStr(OutTidPath),
                    $"--transition-scale={TSCALE}",
                    FileUtil.EnclosePathStr(InILabelPath),
                    FileUtil.EnclosePathStr(InTreePath),
                    FileUtil.EnclosePathStr(InChainModelPath),
                    FileUtil.EnclosePathStr(OutHaFstPath)
                })
                .Wait();
        }

        private static ExtRunner Runner { get; set; } = new ExtRunner();
        private string InChainModelPath { get; }
        private string InTreePath { get; }
        private string InILabelPath { get; }
        private string OutHaFstPath { get; }
        private string OutTidPath { get; }

    } // class ComposeHaFst

    /// <summary>
    /// Composes Ha with CLG and determinizes, then removes disambiguation symbols and local
    /// epsilons, minimizes, adds self-loops and converts the result to a const FST.
    /// </summary>
    private class ComposeHCLGFst : IStepFunc
    {
        /// <summary>
        /// Self-loop scale passed to add-self-loops.
        /// </summary>
        private const int LOOPSCALE = 1;

        public ComposeHCLGFst(string inHaFstPath, string inCLGFstPath, string inTidIntPath, string inAmModelPath, string outFstPath, ExtRunner? extRunner = null)
        {
            InHaFstPath = inHaFstPath;
            InCLGFstPath = inCLGFstPath;
            InTidIntPath = inTidIntPath;
            InAmModelPath = inAmModelPath;
            OutFstPath = outFstPath;
            if (null != extRunner)
            {
                Runner = extRunner;
            }
        }

        public void Exec()
        {
            Progress.Toward(68);
            var composeTmpFstPath = OutFstPath + "_compose_tmp";
            Runner.Run(
                Path.Join("fsttablecompose.exe"),
                new string[] {
                    FileUtil.EnclosePathStr(InHaFstPath),
                    FileUtil.EnclosePathStr(InCLGFstPath),
                    FileUtil.EnclosePathStr(composeTmpFstPath)
                })
                .Wait();

            var determinizeTmpFstPath = OutFstPath + "_determinze_tmp";
            Runner.Run(
                Path.Join("fstdeterminizestar.exe"),
                new string[] {
                    "--use-log=true",
                    FileUtil.EnclosePathStr(composeTmpFstPath),
                    FileUtil.EnclosePathStr(determinizeTmpFstPath)
                })
                .Wait();

            var rmSymTmpFstPath = OutFstPath + "_rmsymbols_tmp";
            // Disambiguation symbols are needed only for determinization, so those listed in
            // disambig_tid.int are replaced by epsilon only after that step.
            Runner.Run(
                Path.Join("fstrmsymbols.exe"),
                new string[] {
                    FileUtil.EnclosePathStr(InTidIntPath),
                    FileUtil.EnclosePathStr(determinizeTmpFstPath),
                    FileUtil.EnclosePathStr(rmSymTmpFstPath)
                })
                .Wait();

            var epsilonTmpFstPath = OutFstPath + "_epsilocal_tmp";
            // Removes the local epsilons left by the symbol removal before minimizing.
            Runner.Run(
                Path.Join("fstrmepslocal.exe"),
                new string[] {
                    FileUtil.EnclosePathStr(rmSymTmpFstPath),
                    FileUtil.EnclosePathStr(epsilonTmpFstPath)
                })
                .Wait();

            var minimizedTmpFstPath = OutFstPath + "_hclga_tmp";
            Runner.Run(
                Path.Join("fstminimizeencoded.exe"),
                new string[] {
                    FileUtil.EnclosePathStr(epsilonTmpFstPath),
                    FileUtil.EnclosePathStr(minimizedTmpFstPath)
                })
                .Wait();
            Progress.Toward(72);
            var selfLoopTmpFstPath = OutFstPath + "_selfloop_tmp";
            // Adds the self-loop transitions that Ha left out; --reorder=true is passed along with
            // the model.
            Runner.Run(
                Path.Join("add-self-loops.exe"),
                new string[] {
                    $"--self-loop-scale={LOOPSCALE}",
                    "--reorder=true",
                    FileUtil.EnclosePathStr(InAmModelPath),
                    FileUtil.EnclosePathStr(minimizedTmpFstPath),
                    FileUtil.EnclosePathStr(selfLoopTmpFstPath)
                })
                .Wait();

            BuildLMLogger.Info("fstconvert.exe --fst_type=const " + FileUtil.EnclosePathStr(selfLoopTmpFstPath) + " " + FileUtil.EnclosePathStr(OutFstPath));
            // The const type gives a read-only FST that can be loaded quickly for decoding.
            Runner.Run(
                Path.Join("fstconvert.exe"),
                new string[] {
                    "--fst_type=const",
                    FileUtil.EnclosePathStr(selfLoopTmpFstPath),
                    FileUtil.EnclosePathStr(OutFstPath)
                })
                .Wait();
            File.Delete(composeTmpFstPath);
            File.Delete(determinizeTmpFstPath);
            File.Delete(rmSymTmpFstPath);
            File.Delete(epsilonTmpFstPath);
            File.Delete(minimizedTmpFstPath);
            File.Delete(selfLoopTmpFstPath);
        }

        static ExtRunner Runner { get; set; } = new ExtRunner();
        string InHaFstPath { get; }
        string InCLGFstPath { get; }
        string InTidIntPath { get; }
        string InAmModelPath { get; }
        string OutFstPath { get; }

    } // class ComposeHCLGFst
} // class MakeGraph
