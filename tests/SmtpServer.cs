/*
 * Runs aiosmtpd under python3 as a child process on the shipped SMTP port and keeps each received
 * mail as a file in a Maildir under a unique temporary directory. xUnit creates one instance for
 * the "Smtp" collection and passes it to each test class. The constructor polls until the port
 * accepts connections, WaitForMail polls the Maildir's new folder, and Dispose kills the process.
 * Test parallelization is off, so tests that change the saved configuration never overlap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using BrariVan.Core.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Debian's aiosmtpd on the port of the shipped configuration, keeping each mail as a file.
/// </summary>
public class SmtpServer : IDisposable {
	private readonly Process _process;
	/// <summary>
	/// A new directory per fixture means mail from earlier runs is never matched.
	/// </summary>
	public readonly string MailDirectory = Path.Combine(Path.GetTempPath(), "smtp-" + Guid.NewGuid().ToString("N"));

	public SmtpServer() {
		// Deletes any saved configuration first, so the port comes from the shipped configuration.
		RestoreShippedConfiguration();
		int port = new BrariVan.Core.SystemNotification.SmtpConfiguration().PortNumber;
		_process = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + MailDirectory) { UseShellExecute = false });
		// Tries for about 10 seconds (100 attempts, 100 ms apart) before giving up.
		for(int i = 0; i < 100; i++) {
			try {
				// A successful connection shows the server is listening. The client is closed
				// right away.
				using(new TcpClient("127.0.0.1", port)) {
					return;
				}
			}
			catch(SocketException) {
				Thread.Sleep(100);
			}
		}
		throw new InvalidOperationException("The SMTP server did not start on port " + port);
	}

	/// <summary>
	/// Waits for the mail that holds the text and gives its whole content.
	/// </summary>
	public string WaitForMail(string text) {
		// Polls for about 10 seconds. The new folder may not exist before the first mail arrives,
		// hence the existence check.
		for(int i = 0; i < 100; i++) {
			string newMail = Path.Combine(MailDirectory, "new");
			string mail = Directory.Exists(newMail) ? Directory.GetFiles(newMail).Select(File.ReadAllText).FirstOrDefault(m => m.Contains(text)) : null;
			if(mail != null) {
				return mail;
			}
			Thread.Sleep(100);
		}
		throw new TimeoutException("No mail holds " + text);
	}

	public static void RestoreShippedConfiguration() {
		// File.Delete does nothing when the file is absent, so this can run whether or not a test
		// saved anything.
		File.Delete(RampComponentConfiguration.GetFileName("BrariVan.Core.SystemNotification", ".Saved"));
	}

	public void Dispose() {
		_process.Kill();
		RestoreShippedConfiguration();
	}
}

/// <summary>
/// Links the "Smtp" collection name to the shared SmtpServer fixture.
/// </summary>
[CollectionDefinition("Smtp")]
public class SmtpCollection : ICollectionFixture<SmtpServer> {
}
