// Stand-in for the agent's pipe communication library and its remote desktop session utility. The pipe
// server is a .NET named pipe (on Linux the Unix socket CoreFxPipe_<name> in the temp folder); each
// message is UTF-8 behind its byte length as a 4-byte little-endian integer, both ways. The session
// utility answers a session for the host settings' logged-in user, none when unset.
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Text;
using Torritix.SupportAssist.Client.Host;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;

namespace Torritix.SupportAssist.Client.PipeCommunication
{
    /// <summary>
    /// A received message.
    /// </summary>
    public class MessageEventArgs(string message) : EventArgs
    {
        /// <summary>Message text.</summary>
        public string Message { get; } = message;
    }

    /// <summary>
    /// A named pipe server that exchanges text messages.
    /// </summary>
    public interface ICommunicationPipeServer
    {
        /// <summary>Raised for each message received.</summary>
        event EventHandler<MessageEventArgs> OnMessageReceived;

        /// <summary>Starts listening.</summary>
        void Start();

        /// <summary>Stops listening and closes the pipe.</summary>
        void Stop();

        /// <summary>Sends a message to the connected peer.</summary>
        Task SendMessageAsync(string message);
    }

    /// <summary>
    /// A named pipe server that serves one peer at a time; a peer that fails the check is dropped.
    /// </summary>
    public class CommunicationPipeServer(ICertificateUtilityExtn certificateUtilityExtn, string pipeName, List<string> requiredCertList) : ICommunicationPipeServer
    {
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(CommunicationPipeServer));
        private readonly SemaphoreSlim _writeLock = new(1, 1);
        private CancellationTokenSource _cancellation;
        private NamedPipeServerStream _pipe;

        /// <inheritdoc/>
        public event EventHandler<MessageEventArgs> OnMessageReceived;

        /// <inheritdoc/>
        public void Start()
        {
            _cancellation = new CancellationTokenSource();
            var token = _cancellation.Token;
            Task.Run(() => ServeAsync(token));
        }

        /// <inheritdoc/>
        public void Stop()
        {
            _cancellation?.Cancel();
            _pipe?.Dispose();
        }

        /// <inheritdoc/>
        public async Task SendMessageAsync(string message)
        {
            byte[] payload = Encoding.UTF8.GetBytes(message);
            byte[] frame = new byte[4 + payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, payload.Length);
            payload.CopyTo(frame, 4);
            await _writeLock.WaitAsync();
            try
            {
                await _pipe.WriteAsync(frame);
                await _pipe.FlushAsync();
            }
            finally
            {
                _writeLock.Release();
            }
        }

        private async Task ServeAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    _pipe = pipe;
                    await pipe.WaitForConnectionAsync(token);
                    if (!certificateUtilityExtn.ValidatePipePeer(pipe, requiredCertList))
                    {
                        _logger.Warning("Pipe peer refused.");
                        continue;
                    }

                    string message;
                    while ((message = await ReadMessageAsync(pipe, token)) != null)
                    {
                        OnMessageReceived?.Invoke(this, new MessageEventArgs(message));
                    }
                }
                catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException)
                {
                    return;
                }
                catch (IOException ex)
                {
                    _logger.Warning($"Pipe error: {ex.Message}");
                }
            }
        }

        private static async Task<string> ReadMessageAsync(Stream pipe, CancellationToken token)
        {
            byte[] header = new byte[4];
            if (!await ReadExactlyAsync(pipe, header, token))
            {
                return null;
            }

            byte[] payload = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
            return await ReadExactlyAsync(pipe, payload, token) ? Encoding.UTF8.GetString(payload) : null;
        }

        private static async Task<bool> ReadExactlyAsync(Stream pipe, byte[] buffer, CancellationToken token)
        {
            int read = await pipe.ReadAtLeastAsync(buffer, buffer.Length, throwOnEndOfStream: false, token);
            return read == buffer.Length;
        }
    }
}

namespace Torritix.SupportAssist.Client.SystemInformation.RDP
{
    /// <summary>
    /// A user session.
    /// </summary>
    public interface IRdpSessionInfo
    {
        /// <summary>Whether it is a remote desktop session.</summary>
        bool IsRdp { get; }

        /// <summary>User of the session.</summary>
        string UserName { get; }
    }

    /// <summary>
    /// Finds the active user session.
    /// </summary>
    public interface IRdpSessionUtility
    {
        /// <summary>Gets the active session, or null when none.</summary>
        IRdpSessionInfo GetSessionInfo(bool activeOnly);
    }

    /// <summary>
    /// Answers a session for the host settings' logged-in user.
    /// </summary>
    public class RdpSessionUtility : IRdpSessionUtility
    {
        /// <inheritdoc/>
        public IRdpSessionInfo GetSessionInfo(bool activeOnly)
        {
            string user = HostSettings.Current.LoggedInUser;
            return string.IsNullOrEmpty(user) ? null : new SessionInfo(user);
        }

        private sealed record SessionInfo(string UserName) : IRdpSessionInfo
        {
            public bool IsRdp => true;
        }
    }
}
