/*
 * Severity handed to every registered BuildLMLogger handler.
 */
namespace Jp.Co.Telleza.LMBuilder.Util {
    public enum LogLevel {
        DEBUG,
        INFO,
        WARNING,
        ERROR
    }
}
