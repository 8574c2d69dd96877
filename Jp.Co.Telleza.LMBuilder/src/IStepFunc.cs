/*
 * One step of a build: StepBuilder runs the queued steps in order by calling Exec.
 */
namespace Jp.Co.Telleza.LMBuilder {
    public interface IStepFunc {
        void Exec();
    }
}
