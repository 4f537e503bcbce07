/*
 * Runs the built player as its own dotnet process, feeds it a script on standard input and checks
 * the lines it prints.
 */
using System;
using System.Diagnostics;
using Xunit;

namespace CitySim.Tests
{
    /// <summary>The built player, run as a user runs it.</summary>
    public class PlayerTests
    {
        private static string Play(string args, string input)
        {
            var start = new ProcessStartInfo("dotnet", "Player.dll " + args)
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using var player = Process.Start(start);
            player.StandardInput.Write(input);
            // Closing input ends the script, so the empty script in the second test still lets the
            // player finish.
            player.StandardInput.Close();
            // All output is read before WaitForExit so that a full output pipe cannot stall the
            // player.
            string output = player.StandardOutput.ReadToEnd();
            player.WaitForExit();
            return output;
        }

        [Fact]
        public void PlayerBuildsTheSeedAndTakesAClick()
        {
            string output = Play("-seed 7", "mouse 400 300\npress Mouse0\npress Foo\nquit\n");

            // Seed 7's first island is not usable, so the ready line reports attempt 2.
            Assert.Matches(@"Island 7 ready \(\d+ ms, attempt 2\)", output);
            Assert.Matches(@"Plot \d+: free\. Founding and the city view come in a later step\.", output);
            Assert.Contains("No key Foo", output);
        }

        [Fact]
        public void ASeedThatDoesNotParseLeavesTheDefault()
        {
            Assert.Contains("Island 20261011 ready", Play("-seed abc", ""));
        }
    }
}
