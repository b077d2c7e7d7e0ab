/*
 * Runs an external program with no window, waits for it, and turns its exit code and captured text
 * into an ExternalProcessResult. InstallExternalApplication copies an executable embedded as a
 * manifest resource into the temp folder and then hands it to RunExternalProcess. A result counts
 * as successful only when the exit code is 0 and neither stream mentions "exception". Exit code
 * 3010 and any "exception" text both produce a failed result with Exception set.
 * InstallExternalApplication logs errors and returns them as results, while RunExternalProcess has
 * no catch of its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using GalraNo.Api.Common.Logger;

namespace GalraNo.Api.Nexus.Common.Helpers
{
    /// <summary>
    /// RunExternalProcess fills Output only on its final path. Its failed results leave Output null
    /// and put the text in Exception instead.
    /// </summary>
    public class ExternalProcessResult
    {
        public bool Successful { get; set; }
        public Exception Exception { get; set; }
        public string Output { get; set; }
    }

    public class ExternalProcessHelper : IExternalProcessHelper
    {
        private readonly ILogger _logger;

        public ExternalProcessHelper(ILogger logger)
        {
            _logger = logger;
        }

        public ExternalProcessResult InstallExternalApplication(string executableName, string arguments)
        {
            try
            {
                // The namespace prefix turns "setup.exe" into
                // "GalraNo.Api.Nexus.Common.Redistributables.setup.exe". That full name is used
                // both as the resource name and as the temp file name.
                executableName = "GalraNo.Api.Nexus.Common.Redistributables." + executableName;

                var currentAssembly = typeof(ExternalProcessHelper).Assembly;
                using var stream =
                    currentAssembly
                        .GetManifestResourceStream(executableName);

                if (stream == null)
                    throw new Exception("Cannot Obtain Stream For External Executable.");

                // The buffer is sized from stream.Length, and the int cast limits the resource to
                // under 2 GB.
                var executable = new byte[(int)stream.Length];
                stream.Read(executable, 0, executable.Length);

                var filePath = Path.Combine(Path.GetTempPath(), executableName);
                // Overwrites any earlier copy with the same name in the temp folder.
                File.WriteAllBytes(filePath, executable);

                return RunExternalProcess(filePath, arguments, ProcessWindowStyle.Hidden);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);

                return new ExternalProcessResult
                {
                    Exception = exception,
                    Successful = false,
                };
            }
        }

        public ExternalProcessResult RunExternalProcess(string fileName, string arguments, ProcessWindowStyle processWindowStyle = ProcessWindowStyle.Hidden)
        {
            int exitCode;
            string output;
            string error;

            using (var process = new Process())
            {
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.FileName = fileName;

                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();

                // Both pipes are read asynchronously before the wait, so a child that fills one
                // pipe cannot stall while the other is waited on.
                var outputTask = process.StandardOutput.ReadToEndAsync();
                var errorTask = process.StandardError.ReadToEndAsync();

                // Waits at most 300000 ms (5 minutes); a process still running then is killed and
                // fails with its non-zero exit code.
                if (!process.WaitForExit(300000))
                {
                    process.Kill();
                    // After Kill, waits with no limit so that ExitCode can be read.
                    process.WaitForExit();
                }

                exitCode = process.ExitCode;
                output = outputTask.Result;
                error = errorTask.Result;
            }

            _logger.Info($"Result code from installation of external executable was: {exitCode}");

            // Exit code 3010 is checked before the text scan. Its result has Successful false and
            // no Output.
            if (exitCode == 3010)
            {
                _logger.Error("Please restart your computer to complete the installation");
                return new ExternalProcessResult
                {
                    Exception = new Exception("Please restart your computer to complete the installation")
                };
            }

            // This is a case-insensitive substring test, so any "exception" text in either stream
            // fails the run whatever the exit code.
            if (error.ToLower().Contains("exception") || output.ToLower().Contains("exception"))
            {
                _logger.Error("Error : " + error);
                _logger.Error("Output: " + output);
                return new ExternalProcessResult
                {
                    Exception = new Exception("Error: " + error + ". Output: " + output)
                };
            }


            // A non-zero exit without "exception" text still returns the captured Output, with
            // Successful false.
            return new ExternalProcessResult
            {
                Successful = exitCode == 0,
                Output = output
            };
        }
    }
}
