/*
 * Validates one command-line path, resolves it to a StorageFile, and asks the launcher to open it
 * in the named Outlook package, mapping each outcome to an exit code. Every WinRT async step goes
 * through Await, which blocks with a per-step limit and turns failure into exceptions that Main
 * sorts by type.
 */
using System;
using System.IO;
using System.Threading;
using Windows.Foundation;
using Windows.Storage;
using Windows.System;

// Opens a draft .eml via Launcher.LaunchFileAsync, with
// LauncherOptions.TargetApplicationPackageFamilyName set to the new Outlook package.
//
// Exit codes: 0 = opened, 2 = bad/missing argument, 3 = launch failed or not opened,
// 4 = timed out.
static class OutlookDraftOpen {
    const string NewOutlookPackageFamily = "Microsoft.OutlookForWindows_8wekyb3d8bbwe";
    const int StepTimeoutMs = 30000;

    static string Describe(Exception error) {
        return error.GetType().Name + " 0x" + error.HResult.ToString("X8") + ": " + error.Message;
    }

    /// <summary>
    /// Blocks until Completed fires; setting the handler after the call has started still works
    /// because WinRT runs it at once on a finished operation. A step that never finishes waits
    /// StepTimeoutMs, 30000 ms, then throws TimeoutException naming the step.
    /// </summary>
    static T Await<T>(IAsyncOperation<T> operation, string step) {
        ManualResetEvent done = new ManualResetEvent(false);
        operation.Completed = delegate(IAsyncOperation<T> info, AsyncStatus status) { done.Set(); };
        if (!done.WaitOne(StepTimeoutMs)) {
            throw new TimeoutException(step);
        }
        // Error and Canceled land here, rethrowing the operation's own error when it has one.
        if (operation.Status != AsyncStatus.Completed) {
            throw operation.ErrorCode ?? new InvalidOperationException(step + " ended as " + operation.Status);
        }
        return operation.GetResults();
    }

    [STAThread]
    static int Main(string[] args) {
        if (args.Length != 1) {
            Console.Error.WriteLine("Usage: OutlookDraftOpen <draft.eml>");
            return 2;
        }
        string path;
        try {
            // GetFileFromPathAsync needs an absolute path, so a relative argument is resolved
            // against the current directory.
            path = Path.GetFullPath(args[0]);
        } catch (Exception error) {
            Console.Error.WriteLine("Bad path: " + error.Message);
            return 2;
        }
        // Checking here reports a missing file as exit 2 rather than a launch failure.
        if (!File.Exists(path)) {
            Console.Error.WriteLine("No such file: " + path);
            return 2;
        }
        try {
            StorageFile file = Await(StorageFile.GetFileFromPathAsync(path), "Reading the draft");
            LauncherOptions options = new LauncherOptions();
            options.TargetApplicationPackageFamilyName = NewOutlookPackageFamily;
            if (!Await(Launcher.LaunchFileAsync(file, options), "Launching the draft")) {
                Console.Error.WriteLine("New Outlook did not open the draft.");
                return 3;
            }
            Console.Out.WriteLine("Launched.");
            return 0;
        } catch (TimeoutException error) {
            Console.Error.WriteLine("Timed out: " + error.Message);
            return 4;
        } catch (Exception error) {
            Console.Error.WriteLine("Launch failed: " + Describe(error));
            return 3;
        }
    }
}
