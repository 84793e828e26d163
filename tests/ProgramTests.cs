/*
 * Runs the built audit.dll as a child process through dotnet, writes the given text to its
 * standard input, and returns its exit code with its error and normal output joined. Each test
 * drives one path that should end the process with exit code 1 and checks the message it prints.
 * The declined-prompt test builds a fresh database and config through TestBed first, then checks
 * that no snapshot rows were written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Dorrevio.Tests
{
    /// <summary>
    /// Paths that end the process, through the built program.
    /// </summary>
    public class ProgramTests
    {
        static (int, string) Run(string input, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardError = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "audit.dll"));
            args.ToList().ForEach(start.ArgumentList.Add);
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                // Closing standard input sends end of input, so a prompt that reads past the given
                // text gets nothing instead of waiting forever.
                process.StandardInput.Close();
                // Standard output is drained in the background while standard error is read here,
                // so a child that fills either pipe cannot block while the other is being read.
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // Error text comes first, but the tests only use Contains, so the order does not
                // matter to them.
                return (process.ExitCode, errors + output.Result);
            }
        }

        [Fact]
        public void ConflictingModesEndWithError()
        {
            var (code, output) = Run("", "--dryrun", "--force");
            Assert.Equal(1, code);
            Assert.Contains("Conflicting options", output);
        }

        [Fact]
        public void MissingConfigEndsWithError()
        {
            var (code, output) = Run("", "--conf", "no-such.yaml");
            Assert.Equal(1, code);
            Assert.Contains("No such file exists no-such.yaml", output);
        }

        [Fact]
        public void DeclinedPromptEndsWithError()
        {
            var (code, output) = Run("n\n", "--conf", TestBed.NewConfig());
            Assert.Equal(1, code);
            Assert.Contains("Found 5 agent(s) for recording container snapshots. Queue agents ? [y/N]", output);
            Assert.Contains("User didn't confirm; aborting", output);
            // Snapshots reads the database that NewConfig loaded into the settings, which is the
            // same one the child process was pointed at.
            Assert.Empty(TestBed.Snapshots());
        }
    }
}
