/*
 * Adapts one web socket connection to IAsrBuffer for streaming recognition. Read blocks for a
 * single receive, and ParseRequest turns that receive into an AsrRequest. Binary frames are logged
 * raw, converted by AudioFormatFilter and counted in ReadBytes, while text frames become complete,
 * stop, status, format change or engine extension requests. SetAudioFormat replaces the filter,
 * both formats and BufferLogger together, and IsConfigurable gates format changes: the first audio
 * frame clears it and a complete command sets it again. Results go back as UTF-8 text frames, and
 * Close only records the byte total.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Text;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio;
using Jp.Co.Telleza.RDService.RDEngine.Logger;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using Jp.Co.Telleza.RDService.RDEngine.Filter;

namespace Jp.Co.Telleza.RDService.RDEngine.Buffer
{
    public class WebSocketAsrBuffer : IAsrBuffer
    {
        /// <summary>
        /// Stream ASR Control command
        /// </summary>
        private readonly string STREAM_STOP_COMMAND = "stop";
        /// <summary>
        /// Commands are compared to the decoded text exactly, except format, which is matched as a
        /// prefix because its argument follows a colon.
        /// </summary>
        private readonly string STREAM_COMPLETE_COMMAND = "complete";
        private readonly string STREAM_STATUS_COMMAND = "status";
        private readonly string STREAM_FORMAT_COMMAND = "format";

        /// <summary>
        ///　Context
        /// </summary>
        private HttpContext Context { get; }

        /// <summary>
        /// Web Socket Connection
        /// </summary>
        private WebSocket Socket { get; }

        /// <summary>
        /// Audio Format Filter
        /// </summary>
        private IAudioPlugin AudioFormatFilter { get; set; }

        /// <summary>
        /// Buffer Logger
        /// </summary>
        private AsrBufferLogger BufferLogger { get; set; }

        /// <summary>
        /// Session log in
        /// </summary>
        private InAudioTimeLogger InAudioLogger { get; set; }

        /// <summary>
        /// Session log out
        /// </summary>
        private VoiceSectionTimeLogger VoiceSecLogger { get; set; }

        /// <summary>
        /// Log Config file path
        /// </summary>
        private string LogConfigFile
        {
            get
            {
                return System.IO.Path.Join(FilePath.DataContainerRoot(User.ContainerName), "config.json");
            }
        }

        /// <summary>
        /// connection id
        /// </summary>
        public string Id
        {
            get
            {
                return Context.Connection.Id;
            }
        }

        /// <summary>
        /// User Info
        /// </summary>
        public UserInfo User { get; }

        /// <summary>
        /// Sampling rate of pcm file
        /// </summary>
        public int SamplingRate
        {
            get
            {
                // These report RecognizerFormat, the format after conversion rather than what the
                // client sends, so a format command can change ChNum.
                return RecognizerFormat.SampleRate;
            }
        }

        /// <summary>
        /// Channel num of pcm file
        /// </summary>
        public int ChNum
        {
            get
            {
                return RecognizerFormat.ChNum;
            }
        }

        /// <summary>
        /// accepted audio bits per sample
        /// </summary>
        public int BitsPerSample
        {
            get
            {
                return RecognizerFormat.BitsPerSample;
            }
        }

        /// <summary>
        /// input audio bytes
        /// </summary>
        public ulong ReadBytes { get; set; }

        /// <summary>
        /// If true, change audio format allowed
        /// </summary>
        public bool IsConfigurable { get; private set; } = true;

        /// <summary>
        /// Format status of receiving audio
        /// </summary>
        private AudioFormat ReceiveFormat { get; set; } = AudioFormat.DefaultPcmFormat;

        /// <summary>
        /// Format status of input audio to engine
        /// </summary>
        private AudioFormat RecognizerFormat { get; set; } = AudioFormat.DefaultPcmFormat;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context"></param>
        /// <param name="socket"></param>
        /// <param name="format"></param>
        /// <param name="user"></param>
        public WebSocketAsrBuffer(HttpContext context, WebSocket socket, AudioFormat format, UserInfo user)
        {
            Context = context;
            Socket = socket;
            User = user;
            // Context and User are assigned first because SetAudioFormat builds BufferLogger from
            // Id and LogConfigFile, and both read them. ReceiveFormat is still DefaultPcmFormat at
            // this point, so the client is assumed to send default PCM, and the filter converts it
            // to the given format.
            SetAudioFormat(ReceiveFormat, format);
            
            // Sessionログ設定
            VoiceSecLogger = new VoiceSectionTimeLogger(this.User);
            InAudioLogger = new InAudioTimeLogger(this.User);
        }

        /// <summary>
        /// Write result
        /// </summary>
        /// <param name="result"></param>
        public void WriteResult(string result)
        {
            // A null result is dropped without logging or sending.
            if (result == null)
            {
                return;
            }
            // Both loggers record the result before the send. Write swallows its errors, so the
            // result is logged even when the socket is closed or the send fails.
            VoiceSecLogger.Write(result);

            BufferLogger.WriteResult(result);
            Write(result);
        }

        /// <summary>
        /// write command result
        /// </summary>
        /// <param name="result"></param>
        public void WriteCommandResult(string result)
        {
            if (result == null)
            {
                return;
            }

            Write(result);
        }

        /// <summary>
        /// Read a request
        /// </summary>
        /// <returns>Request</returns>
        public AsrRequest Read()
        {
            try
            {
                // One receive fills at most 4096 bytes, so a longer message arrives over
                // successive Read calls, and each piece is parsed as a separate request.
                byte[] recvBuff = new byte[4096];
                ArraySegment<byte> recvSeg = new ArraySegment<byte>(recvBuff);
                System.Threading.Tasks.Task<WebSocketReceiveResult> recvTask = System.Threading.Tasks.Task.Run(
                    () => { return this.Socket.ReceiveAsync(recvSeg, CancellationToken.None); });
                // Wait blocks the calling thread; a receive failure comes out as an exception
                // caught below.
                recvTask.Wait();  // 極力非同期処理は使いたくない...
                return ParseRequest(recvTask.Result, recvSeg.Take(recvTask.Result.Count).ToArray());
            }
            catch (Exception ex)
            {
                RDLogger.Error(ex, "Stream Asr Buffer Read Failed.");
                // Any failure, including a dropped connection, becomes a TERMINATE request instead
                // of being thrown to the caller.
                return new AsrRequest(RequestType.TERMINATE, RecognizerFormat, null);
            }
        }


        /// <summary>
        /// Close buffer
        /// </summary>
        public void Close()
        {
            // Only records the converted byte count; the socket and the filter are not closed
            // here.
            InAudioLogger.Write(ReadBytes);
        }

        /// <summary>
        /// Request parser
        /// </summary>
        /// <param name="receiveResult"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private AsrRequest ParseRequest(WebSocketReceiveResult receiveResult, byte[] data)
        {
            if (receiveResult.MessageType == WebSocketMessageType.Binary)
            {
                // Logs the bytes as received, in ReceiveFormat, before conversion.
                BufferLogger.WriteAudio(data);

                var asrRequest = new AsrRequest(RequestType.RECOGNIZE, RecognizerFormat, AudioFormatFilter.Apply(data));
                // ReadBytes counts the bytes the filter returns, not the bytes received. For
                // example, if the filter returns 320 bytes for a 160 byte frame, 320 is added.
                ReadBytes += (ulong)asrRequest.Data.Length;

                // Once audio has arrived, format changes are refused until a complete command.
                IsConfigurable = false;
                return asrRequest;
            }

            // Close frames and any other message type fall past both branches and end as
            // TERMINATE.
            if (receiveResult.MessageType == WebSocketMessageType.Text)
            {
                string message = Encoding.UTF8.GetString(data);
                if (STREAM_COMPLETE_COMMAND.Equals(message))
                {
                    // For final ASR result
                    var asrRequest = new AsrRequest(RequestType.COMPLETE, RecognizerFormat, AudioFormatFilter.Apply(null));
                    // Apply receives null here instead of audio, and whatever Data it returns is
                    // counted and carried by the COMPLETE request. The filter is then reset, and
                    // format changes are allowed again for the next stream.
                    ReadBytes += (ulong)asrRequest.Data.Length;
                    AudioFormatFilter.Reset();  // Filterのリセット
                    IsConfigurable = true;
                    return asrRequest;
                }
                else if (STREAM_STOP_COMMAND.Equals(message))
                {
                    // Stop closes the filter but does not reset it or change IsConfigurable.
                    AudioFormatFilter.Close();
                    return new AsrRequest(RequestType.TERMINATE, RecognizerFormat, null);
                }
                else if (STREAM_STATUS_COMMAND.Equals(message))
                {
                    return new AsrRequest(RequestType.STATUS, RecognizerFormat, null);
                }
                else if (message.StartsWith(STREAM_FORMAT_COMMAND))
                {
                    // This is checked after the exact commands, so any text starting with "format"
                    // is handled here, including text without a colon.
                    return ChangeAudioFormat(message);
                }

                // Unknown text is forwarded as the original UTF-8 bytes, not the decoded string.
                return new AsrRequest(RequestType.ENGINE_EXT_COMMAND, RecognizerFormat, data);
            }

            // 想定外のメッセージ
            return new AsrRequest(RequestType.TERMINATE, RecognizerFormat, null);
        }

        private void Write(string message)
        {
            try
            {
                // Once a close status is recorded, messages are dropped without any attempt to
                // send.
                if (Socket.CloseStatus != null)
                {
                    return;
                }
                byte[] sendBuff = Encoding.UTF8.GetBytes(message);
                ArraySegment<byte> sendSeg = new ArraySegment<byte>(sendBuff);
                System.Threading.Tasks.Task sendTask = System.Threading.Tasks.Task.Run(
                    () => { return this.Socket.SendAsync(sendSeg, WebSocketMessageType.Text, true, CancellationToken.None); });
                sendTask.Wait();  // 極力非同期処理は使いたくない...
            }
            catch (Exception ex)
            {
                // Send errors are only logged, so callers of WriteResult and WriteCommandResult
                // never see them.
                RDLogger.Error(ex, "Stream Asr Buffer Write Failed.");
            }
        }

        private AsrRequest ChangeAudioFormat(string formatStr)
        {
            // Refused whenever audio has arrived since the last complete; the client gets
            // UNCHANGED, and NONE leaves the current formats in place.
            if (IsConfigurable == false)
            {
                RDLogger.Error("Format change request not allowed. [format={0}]", formatStr);
                this.WriteCommandResult(WebSocketCommandStatus.FORMAT_UNCHANGE);
                return new AsrRequest(RequestType.NONE, RecognizerFormat, null);
            }

            try
            {
                // Change format
                var receiveFormat = AudioFormat.GetAudioFormat(formatStr.Substring((formatStr.IndexOf(':') + 1)));
                // Only the channel count follows the client; encoding, sample rate and bits come
                // from the current RecognizerFormat. For example, a 16000 Hz, 16 bit mono
                // recognizer format and a 2 channel request give 16000 Hz, 16 bit, 2 channels.
                var recognizerFormat = new AudioFormat(this.RecognizerFormat.Encoding, this.RecognizerFormat.SampleRate, this.RecognizerFormat.BitsPerSample, receiveFormat.ChNum);
                // Parsing, filter creation and Open all run before any field changes. If one of
                // them throws, the previous filter and formats stay in use and the client gets
                // ERROR.
                SetAudioFormat(receiveFormat, recognizerFormat);

                RDLogger.Debug(string.Format("Change audio format. [format={0}]", formatStr));
                this.WriteCommandResult(WebSocketCommandStatus.FORMAT_OK);
                return new AsrRequest(RequestType.FORMATCHANGED, RecognizerFormat, null);
            }
            catch (Exception ex)
            {
                RDLogger.Error(ex, "Format change failed. [format={0}]", formatStr);
                this.WriteCommandResult(WebSocketCommandStatus.FORMAT_NG);
                return new AsrRequest(RequestType.NONE, RecognizerFormat, null);
            }
        }

        /// <summary>
        /// Set Audio Format
        /// </summary>
        /// <param name="receiveFormat"></param>
        /// <param name="recognizeFormat"></param>
        private void SetAudioFormat(AudioFormat receiveFormat, AudioFormat recognizeFormat)
        {
            // The factory picks the filter from the receive format alone; the recognizer format is
            // only passed to Open.
            var plugin = AudioFilterFactory.Create(receiveFormat);
            plugin.Open(receiveFormat, recognizeFormat);
            this.AudioFormatFilter = plugin;

            this.ReceiveFormat = receiveFormat;
            this.RecognizerFormat = recognizeFormat;
            // A new BufferLogger is built on every format change, using the new ReceiveFormat.
            this.BufferLogger = new AsrBufferLogger(this.LogConfigFile, this.Id, this.ReceiveFormat, this.User);
        }
    }
}
