namespace Jp.Co.Telleza.RDService
{
    /// <summary>
    /// Thread pool minimums bound from the ThreadSettings section; the constants also serve as
    /// defaults for absent keys.
    /// </summary>
    class ThreadSettings
    {
        public const int MIN_WORKER_THREAD_NUM = 1024;
        public const int MIN_ASYNC_IO_THREAD_NUM = 128;

        public int MinWorkerThreads { get; set; } = MIN_WORKER_THREAD_NUM;
        public int MinCompletionPortThreads { get; set; } = MIN_ASYNC_IO_THREAD_NUM;
    }
}
