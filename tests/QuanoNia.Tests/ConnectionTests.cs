using System.Diagnostics;
using QuanoNia.Client;
using Xunit;

namespace QuanoNia.Tests
{
    /// <summary>
    /// Starts the agent program's stand-in (stubs/QuanoNiaForms.exe, found on PATH) through
    /// Application. ItemClient and PackageInfoClient start it too when they connect, so the tests
    /// that use them share this collection and never run beside this one.
    /// </summary>
    [Collection("Agent service")]
    public class ConnectionTests
    {
        static void End(Process[] agents)
        {
            foreach (var agent in agents)
            {
                agent.Kill();
                agent.WaitForExit();
            }
        }

        [Fact]
        public void ConnectToServiceStartsTheAgentProgram()
        {
            var application = new Application();
            End(Process.GetProcessesByName("QuanoNiaForms"));
            Assert.False(application.IsServiceRunning);

            application.ConnectToService();

            var started = Process.GetProcessesByName("QuanoNiaForms");
            Assert.True(application.IsServiceRunning);
            End(started);
        }
    }
}
