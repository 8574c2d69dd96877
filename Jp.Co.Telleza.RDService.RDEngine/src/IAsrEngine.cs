using System;
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using Jp.Co.Telleza.RDService.RDEngine.Buffer;

namespace Jp.Co.Telleza.RDService.RDEngine
{
    /// <summary>
    /// ASR Engine interface
    /// </summary>
    public interface IAsrEngine
    {
        /// <summary>
        /// Engine name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Engine status
        /// </summary>
        EngineStatus EngineStatus { get; }

        /// <summary>
        /// Engine input audio format
        /// </summary>
        AudioFormat Format { get; }

        /// <summary>
        /// Open connection to ASR engine
        /// </summary>
        /// <param name="user">User Information</param>
        /// <param name="config">Engine config</param>
        void Open(UserInfo user, EngineConfig config);
        
        /// <summary>
        /// Recognize buffer's rest data
        /// </summary>
        /// <param name="buffer">ASR Buffer</param>
        void Recognize(IAsrBuffer buffer);

        /// <summary>
        /// Close connection to ASR engine
        /// </summary>
        void Close();
    }
}
