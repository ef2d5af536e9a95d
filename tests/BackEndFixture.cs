/*
 * Starts two server programs under mono for the whole BackEnd test collection and collects their
 * console output in string builders that tests can read. The constructor finds the solution root,
 * points both queue routes at a fresh temporary folder through environment variables that the
 * child processes inherit, starts the back end and the HTTP server, waits for each to print its
 * ready line, and then keeps a copy of the back end's log taken after an idle pause. Dispose kills
 * whichever process is still running and deletes the queue folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace WSAltRoute.Tests
{
	/// <summary>
	/// Starts the back end and the HTTP stand-in as the README does, with queue folders of their
	/// own, and stops them after the last test of the collection.
	/// </summary>
	public class BackEndFixture : IDisposable
	{
		public readonly string m_strRoot;
		public readonly string m_strConfiguration;
		public readonly string m_strBackEndDir;
		public readonly string m_strIdleLog;
		private readonly string m_strQueueDir;
		private readonly StringBuilder m_sbBackEndLog = new StringBuilder();
		private readonly Process m_procBackEnd;
		private readonly Process m_procHTTP;

		public BackEndFixture()
		{
			// The trailing slash is trimmed so GetDirectoryName returns the parent:
			// ".../bin/Debug/net48/" becomes ".../bin/Debug/net48", whose parent is named "Debug",
			// and that name is what OutputDir uses for every project.
			string strBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
			m_strConfiguration = Path.GetFileName(Path.GetDirectoryName(strBase));
			m_strRoot = strBase;
			// Walks up one folder at a time until it reaches the folder holding WSAltRoute.slnx;
			// at the top of the disk GetDirectoryName returns null and Path.Combine then throws
			// ArgumentNullException.
			while (!File.Exists(Path.Combine(m_strRoot, "WSAltRoute.slnx")))
				m_strRoot = Path.GetDirectoryName(m_strRoot);

			// Mono's test host loses its appSettings once System.Web takes over the configuration,
			// so the WSE settings are read before any client is made.
			if (WSAltRouteProxy.ProxyCommonWSE.KEY_XFER == null)
				throw new InvalidOperationException("The WSE settings are missing from the test host's config.");

			// The "N" format gives 32 hex digits with no dashes, so each fixture gets a folder of
			// its own, which Dispose removes.
			m_strQueueDir = Path.Combine(Path.GetTempPath(), "WSAltRouteTests-" + Guid.NewGuid().ToString("N"));
			// These are set on this process before either Start call, because each child's
			// environment is copied from the current one when its ProcessStartInfo is built.
			Environment.SetEnvironmentVariable("WSALTROUTE_MQ_DIR", Path.Combine(m_strQueueDir, "mq"));
			Environment.SetEnvironmentVariable("WSALTROUTE_MSMQ_DIR", Path.Combine(m_strQueueDir, "msmq"));

			m_strBackEndDir = OutputDir("WSAltRouteBEFake");
			m_procBackEnd = Start(Path.Combine(m_strBackEndDir, "WSAltRouteBEFake.exe"), m_sbBackEndLog);
			StringBuilder sbHTTPLog = new StringBuilder();
			m_procHTTP = Start(Path.Combine(OutputDir("stubs/HTTPWebServices"), "HTTPWebServices.exe"), sbHTTPLog);
			// WaitFor returns after about 20 seconds even if the text never appears, so the
			// HasExited check below is what reports a server that failed to start.
			WaitFor(m_sbBackEndLog, "Monitoring IP Socket");
			WaitFor(sbHTTPLog, "listening");
			if (m_procBackEnd.HasExited || m_procHTTP.HasExited)
				throw new InvalidOperationException("A server stopped at start (is its port taken?): " + m_sbBackEndLog + sbHTTPLog);

			// With nothing sent, the polls of both queues time out quietly.
			Thread.Sleep(1500);
			// The output handlers append from other threads, so reads take the same lock that they
			// do.
			lock (m_sbBackEndLog) m_strIdleLog = m_sbBackEndLog.ToString();
		}

		public string OutputDir(string vstrProject)
		{
			// For example, "WSAltRouteBEFake" under the Debug configuration gives
			// root/WSAltRouteBEFake/bin/Debug/net48.
			return Path.Combine(m_strRoot, vstrProject, "bin", m_strConfiguration, "net48");
		}

		public string BackEndLog
		{
			get { lock (m_sbBackEndLog) return m_sbBackEndLog.ToString(); }
		}

		public static Process Start(string vstrExe, StringBuilder vsbLog)
		{
			// The path is quoted so that a folder name with spaces reaches mono as a single
			// argument.
			ProcessStartInfo psiStart = new ProcessStartInfo("mono", "\"" + vstrExe + "\"");
			psiStart.WorkingDirectory = Path.GetDirectoryName(vstrExe);
			psiStart.UseShellExecute = false;
			psiStart.RedirectStandardOutput = true;
			psiStart.RedirectStandardError = true;
			// Input is redirected so a caller can close it; ConsoleTests does this to give the
			// console an end of input.
			psiStart.RedirectStandardInput = true;
			psiStart.EnvironmentVariables["MONO_IOMAP"] = "all";
			Process procStarted = new Process();
			procStarted.StartInfo = psiStart;
			// Both streams append to the same builder under its lock, so lines interleave in
			// arrival order and the order between stdout and stderr is not kept.
			procStarted.OutputDataReceived += delegate(object vobjSender, DataReceivedEventArgs vdreLine) { lock (vsbLog) vsbLog.AppendLine(vdreLine.Data); };
			procStarted.ErrorDataReceived += delegate(object vobjSender, DataReceivedEventArgs vdreLine) { lock (vsbLog) vsbLog.AppendLine(vdreLine.Data); };
			procStarted.Start();
			procStarted.BeginOutputReadLine();
			procStarted.BeginErrorReadLine();
			return procStarted;
		}

		private static void WaitFor(StringBuilder vsbLog, string vstrText)
		{
			// Polls at most 200 times at 100 ms intervals, about 20 seconds, then pauses a further
			// 300 ms whether or not the text was found.
			for (int intTry = 0; intTry < 200; intTry++)
			{
				lock (vsbLog)
					if (vsbLog.ToString().Contains(vstrText))	break;
				Thread.Sleep(100);
			}
			Thread.Sleep(300);
		}

		public void Dispose()
		{
			// Only processes still running are killed, because Kill on one that has already exited
			// throws.
			foreach (Process procStarted in new Process[] { m_procBackEnd, m_procHTTP })
				if (!procStarted.HasExited)	procStarted.Kill();
			// Deletion errors are swallowed so that a file still held open does not fail the
			// teardown.
			try { Directory.Delete(m_strQueueDir, true); } catch (IOException) { }
		}
	}

	/// <summary>
	/// The name matches the Collection attribute on the test classes, so xUnit builds one
	/// BackEndFixture for all of them and runs those classes one after another.
	/// </summary>
	[CollectionDefinition("BackEnd")]
	public class BackEndCollection : ICollectionFixture<BackEndFixture>
	{
	}
}
