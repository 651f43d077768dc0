// Stands in for the Windows Runtime calls this program makes, which exist only on Windows.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.Foundation {
    /// <summary>
    /// Lacks the Windows Runtime's Canceled member, so Error is 2 here rather than 3.
    /// </summary>
    public enum AsyncStatus { Started, Completed, Error }

    public delegate void AsyncOperationCompletedHandler<T>(IAsyncOperation<T> asyncInfo, AsyncStatus asyncStatus);

    public interface IAsyncOperation<T> {
        AsyncOperationCompletedHandler<T> Completed { get; set; }
        AsyncStatus Status { get; }
        Exception ErrorCode { get; }
        T GetResults();
    }

    // Runs its work on the thread pool, then calls the handler once, whenever it is set.
    internal class AsyncOperation<T> : IAsyncOperation<T> {
        readonly object gate = new object();
        AsyncOperationCompletedHandler<T> completed;
        AsyncStatus status = AsyncStatus.Started;
        Exception error;
        T result;

        internal AsyncOperation(Func<T> work) {
            ThreadPool.QueueUserWorkItem(delegate (object state) {
                T value = default(T);
                Exception thrown = null;
                try {
                    value = work();
                } catch (Exception exception) {
                    thrown = exception;
                }
                AsyncStatus finished = thrown == null ? AsyncStatus.Completed : AsyncStatus.Error;
                AsyncOperationCompletedHandler<T> handler;
                lock (gate) {
                    result = value;
                    error = thrown;
                    status = finished;
                    handler = completed;
                }
                // A handler set after the lock above is called by the setter instead.
                if (handler != null) {
                    handler(this, finished);
                }
            });
        }

        public AsyncOperationCompletedHandler<T> Completed {
            get { lock (gate) { return completed; } }
            set {
                AsyncStatus now;
                lock (gate) {
                    completed = value;
                    now = status;
                }
                if (now != AsyncStatus.Started && value != null) {
                    value(this, now);
                }
            }
        }

        public AsyncStatus Status { get { lock (gate) { return status; } } }

        public Exception ErrorCode { get { lock (gate) { return error; } } }

        /// <summary>
        /// Returns the default value when the work failed or has not finished, where the Windows
        /// Runtime throws instead.
        /// </summary>
        public T GetResults() {
            lock (gate) { return result; }
        }
    }
}

namespace Windows.Storage {
    public class StorageFile {
        public string Path { get; private set; }

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path) {
            return new AsyncOperation<StorageFile>(delegate () {
                if (!File.Exists(path)) {
                    throw new FileNotFoundException("No such file.", path);
                }
                StorageFile file = new StorageFile();
                file.Path = path;
                return file;
            });
        }
    }
}

namespace Windows.System {
    public class LauncherOptions {
        public string TargetApplicationPackageFamilyName { get; set; }
    }

    public static class Launcher {
        // Starts the program named by the package family, found on PATH, with the file as its argument.
        public static IAsyncOperation<bool> LaunchFileAsync(StorageFile file, LauncherOptions options) {
            return new AsyncOperation<bool>(delegate () {
                ProcessStartInfo start = new ProcessStartInfo(options.TargetApplicationPackageFamilyName);
                start.ArgumentList.Add(file.Path);
                using (Process app = Process.Start(start)) {
                    // Waits for the program to exit and reports its exit code, while the Windows
                    // Runtime reports only whether the launch succeeded.
                    app.WaitForExit();
                    return app.ExitCode == 0;
                }
            });
        }
    }
}
