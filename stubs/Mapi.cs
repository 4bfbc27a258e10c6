// Stand-in for the client-side MAPI mail client (a host program, not rebuilt): a session logs on
// to a profile and puts each message it is given into that profile's outbox folder, MapiOutbox/
// <profile> in the application's bin directory, as a text file.
namespace Mapi {
	using System;
	using System.IO;
	using System.Text;

	public class MapiSession {
		public const string DefaultProfileName = "Default";

		public static string OutboxRoot {
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath ?? "", "MapiOutbox"); }
		}

		public string ProfileName { get; private set; }

		/// <summary>
		/// Logs on to the named profile, or to the default one when the name is empty.
		/// </summary>
		public bool Logon(string profileName, string password) {
			ProfileName = String.IsNullOrEmpty(profileName) ? DefaultProfileName : profileName;
			return true;
		}

		/// <summary>
		/// Puts the message into the outbox; a message with no recipient is not taken.
		/// </summary>
		public bool SendMail(string from, string[] recipients, string subject, string body) {
			if(ProfileName == null || recipients.Length == 0) {
				return false;
			}
			string outbox = Path.Combine(OutboxRoot, ProfileName);
			Directory.CreateDirectory(outbox);
			StringBuilder text = new StringBuilder();
			text.AppendLine("From: " + from);
			text.AppendLine("To: " + String.Join(", ", recipients));
			text.AppendLine("Subject: " + subject);
			text.AppendLine();
			text.Append(body);
			File.WriteAllText(Path.Combine(outbox, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".txt"), text.ToString());
			return true;
		}

		public void Logoff() {
			ProfileName = null;
		}
	}
}
