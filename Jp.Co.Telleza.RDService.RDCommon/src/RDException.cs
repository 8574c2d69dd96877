/*
 * Exception type the library raises for its own rule violations, such as an unsupported channel
 * count in AudioFormat.
 */
namespace Jp.Co.Telleza.RDService.RDCommon
{
    public class RDException : Exception
    {
        public RDException() : base() { }
        public RDException(string message) : base(message) { }
        public RDException(string message, Exception innerException) : base(message, innerException) { }
    }
}
