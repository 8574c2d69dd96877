/*
 * Runs a list of steps in insertion order. When a callback is registered, it reports progress
 * through that static callback, which every builder shares.
 */
using System.Collections.Generic;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder {
    public class StepBuilder {
        public List<IStepFunc> Funcs { get; } = new List<IStepFunc>();

        /// <summary>
        /// Without a callback this always returns true, and an exception from a step stops the run
        /// and propagates.
        /// </summary>
        public virtual bool Execute() {
            if (NotifyProgress != null) {
                return ExecWithProgress();
            }

            foreach (var c in Funcs) {
                c.Exec();
            }

            return true;
        }

        private static System.Func<int, int, string, bool> NotifyProgress;

        private bool ExecWithProgress() {
            var i = 0;

            // Example with three steps: the callback sees (0,3,""), then (1,3,first) through
            // (3,3,third) after each step, then (3,3,"") again. A false after any step stops the
            // rest and skips that step's end log. With several subscribers, only the last one's
            // return value counts.
            NotifyProgress(i++, Funcs.Count, "");

            foreach (var c in Funcs) {
                BuildLMLogger.Info($"{c} start.");
                
                c.Exec();

                if (!NotifyProgress(i++, Funcs.Count, c.ToString())) {
                    return false;
                }
                
                BuildLMLogger.Info($"{c} end.");
            }

            NotifyProgress(Funcs.Count, Funcs.Count, "");

            return true;
        }

        public static void AddNotify(System.Func<int, int, string, bool> func) => NotifyProgress += func;

        public static void DeleteNotify(System.Func<int, int, string, bool> func) => NotifyProgress -= func;
    }
}
