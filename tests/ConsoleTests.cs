/*
 * Runs the WSAltRouteTest console program from start to finish against the shared back end and
 * checks its output by counting log lines. Each run copies the console's build folder to a new
 * temporary folder, rewrites the chosen appSettings in the copied config, starts the program
 * through BackEndFixture.Start and waits up to three minutes for it to exit. The tests cover a
 * full run, secrets the back end does not share, disabled routes, and every route disabled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace WSAltRoute.Tests
{
	[Collection("BackEnd")]
	public class ConsoleTests
	{
		private readonly BackEndFixture m_befBackEnd;

		public ConsoleTests(BackEndFixture vbefBackEnd)
		{
			m_befBackEnd = vbefBackEnd;
		}

		/// <summary>
		/// Runs the console from a copy of its folder, with the given appSettings changed.
		/// </summary>
		private string RunConsole(params string[] varrstrSettings)
		{
			string strSource = m_befBackEnd.OutputDir("WSAltRouteTest");
			string strCopy = Path.Combine(Path.GetTempPath(), "WSAltRouteTestRun-" + Guid.NewGuid().ToString("N"));
			foreach (string strFile in Directory.GetFiles(strSource, "*", SearchOption.AllDirectories))
			{
				// The source prefix and its separator are cut off, so each file keeps its relative
				// path: source/x/y.dll becomes copy/x/y.dll.
				string strTarget = Path.Combine(strCopy, strFile.Substring(strSource.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(strTarget));
				File.Copy(strFile, strTarget);
			}

			string strConfig = Path.Combine(strCopy, "WSAltRouteTest.exe.config");
			XmlDocument docConfig = new XmlDocument();
			docConfig.Load(strConfig);
			// Settings come as key and value pairs; an odd count throws on the missing value, and
			// a key absent from the config gives null and throws on SetAttribute.
			for (int intSetting = 0; intSetting < varrstrSettings.Length; intSetting += 2)
				((XmlElement) docConfig.SelectSingleNode("//appSettings/add[@key='" + varrstrSettings[intSetting] + "']")).SetAttribute("value", varrstrSettings[intSetting + 1]);
			docConfig.Save(strConfig);

			StringBuilder sbLog = new StringBuilder();
			Process procConsole = BackEndFixture.Start(Path.Combine(strCopy, "WSAltRouteTest.exe"), sbLog);
			// Closing input gives the console an end of input, so any read from it returns at once
			// instead of waiting.
			procConsole.StandardInput.Close();
			// 180,000 ms is three minutes; a run that takes longer is killed and the assert fails
			// with the log so far.
			bool blnFinished = procConsole.WaitForExit(180000);
			if (!blnFinished)	procConsole.Kill();
			Assert.True(blnFinished, "The console did not finish: " + sbLog);
			// Waiting again without a timeout lets the redirected output finish arriving before
			// the log is read.
			procConsole.WaitForExit();
			Directory.Delete(strCopy, true);
			return sbLog.ToString();
		}

		private static int Count(string vstrLog, string vstrText)
		{
			// The text is escaped so that dots and brackets match literally, as in "[43 bytes]".
			return Regex.Matches(vstrLog, Regex.Escape(vstrText)).Count;
		}

		[Fact]
		public void RunsEveryCallOverEveryRoute()
		{
			string strLog = RunConsole();

			Assert.DoesNotContain("Exception", strLog);
			foreach (string strRoute in new string[] { "MSMQ", "MQ", "IP" })
			{
				// The trailing newline matches only the plain reply, not one followed by " {WSE}"
				// or "[Arr]".
				Assert.Contains("Hello World of Rowan" + strRoute + "\n", strLog);
				Assert.Contains("5 colours were returned - first code is RED0" + strRoute + ".", strLog);
				Assert.Contains("Hello World of Rowan" + strRoute + " {WSE}", strLog);
				Assert.Contains("Received ASYNC Hello World of Rowan" + strRoute + "[Arr] {WSE}", strLog);
			}
			// The counts are exact, so a call that is missing or made twice on any route fails the
			// test.
			Assert.Equal(4, Count(strLog, "Received Image Data [43 bytes]"));
			Assert.Equal(4, Count(strLog, "Received ASYNC Image Data [43 bytes]"));
			Assert.Equal(4, Count(strLog, "Sent ASYNC Image Data"));
			Assert.Equal(4, Count(strLog, "Sent DIME Image Data"));
			Assert.Equal(3, Count(strLog, "2 products were returned - first is NEWPROD#2."));
			Assert.Equal(2, Count(strLog, "Eastbury, 3 High St.IP\n"));
			Assert.Equal(1, Count(strLog, "Eastbury, 3 High St.IP-FlatMsg"));
			Assert.Contains("WSAltRouteTest process completed.", strLog);
			// The image sent as a DIME attachment over MSMQ must equal Help.gif byte for byte.
			Assert.Equal(File.ReadAllBytes(Path.Combine(m_befBackEnd.m_strBackEndDir, "images", "Help.gif")),
				File.ReadAllBytes(Path.Combine(m_befBackEnd.m_strBackEndDir, "images", "SendDIMEImageMSMQ {WSE}.gif")));
		}

		[Fact]
		public void SecuresCallsWithTheSecretsOfItsConfig()
		{
			// A password secret or a key that the back end does not share makes every WSE call fail.
			foreach (string strSetting in new string[] { "ProxyUserName", "WSEKeyXfer" })
			{
				// Only IP calls stay enabled, and one secret is replaced with a value the back end
				// does not hold; the plain call still succeeds while the WSE call must fail.
				string strLog = RunConsole("EnableHTTPCalls", "false", "EnableMSMQCalls", "false", "EnableMQCalls", "false",
					strSetting, "EBESExQVFhcYGRobHB0eHw==");
				Assert.Contains("Hello World of RowanIP\n", strLog);
				Assert.DoesNotContain("{WSE}", strLog);
				Assert.Contains("caught in DoHelloWorldThingWSE calling ip://localhost:42000", strLog);
			}
		}

		[Fact]
		public void SkipsDisabledRoutesAndLogsOneLineForEachCallWithoutAnswer()
		{
			// MQ is disabled and both HTTP URIs point at port 1, where connections are refused;
			// the run must log 16 skipped MQ calls and 12 ConnectFailure lines and still complete.
			string strLog = RunConsole("EnableMQCalls", "false",
				"HTTPUriNonWSE", "http://localhost:1/WSAltRoute/Service1.asmx", "HTTPUriWSE", "http://localhost:1/WSAltRouteWSE/Service1.asmx");

			Assert.Equal(16, Count(strLog, "Skipping MQ call."));
			Assert.DoesNotContain("RowanMQ", strLog);
			Assert.Equal(12, Count(strLog, "[ConnectFailure] caught in "));
			Assert.Contains("caught in DoHelloWorldThingWSE calling http://localhost:1/WSAltRouteWSE/Service1.asmx", strLog);
			Assert.Contains("5 colours were returned - first code is RED0IP.", strLog);
			Assert.Contains("WSAltRouteTest process completed.", strLog);

			// With all four routes disabled, the console must stop with its message before logging
			// any skipped call.
			strLog = RunConsole("EnableHTTPCalls", "false", "EnableMSMQCalls", "false", "EnableMQCalls", "false", "EnableIPCalls", "false");
			Assert.Contains("You must enable at least one protocol!", strLog);
			Assert.DoesNotContain("Skipping", strLog);
		}
	}
}
