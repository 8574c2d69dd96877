namespace Jp.Co.Telleza.RDService.RDEngine.Buffer
{
    /// <summary>
    /// ASR Buffer Interface
    /// </summary>
    public interface IAsrBuffer
    {
        /// <summary>
        /// Buffer id
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Sampling rate of pcm file
        /// </summary>
        int SamplingRate{ get; }

        /// <summary>
        /// Channel num
        /// </summary>
        int ChNum { get; }

        /// <summary>
        /// Accepted audio bits per sample
        /// </summary>
        int BitsPerSample { get; }

        /// <summary>
        /// input audio bytes
        /// </summary>
        ulong ReadBytes { get; set; }

        /// <summary>
        /// If true, change audio format allowed
        /// </summary>
        bool IsConfigurable { get; }

        /// <summary>
        /// Write result
        /// </summary>
        /// <param name="result"></param>
        void WriteResult(string result);

        /// <summary>
        /// write command result
        /// </summary>
        /// <param name="result"></param>
        void WriteCommandResult(string result);

        /// <summary>
        /// Read a request
        /// </summary>
        /// <returns>Request</returns>
        AsrRequest Read();

        /// <summary>
        /// Close ASR buffer
        /// </summary>
        void Close();
    }
}
