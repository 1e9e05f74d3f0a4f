/*
 * Keeps a rolling in-memory copy of the Unity log and turns a bug report into an unsent
 * multipart/form-data POST request. Awake subscribes OnLogMessageReceivedThreaded to the threaded
 * log event, which appends LogEntry values to a linked list under a lock, and GetLog reads the
 * same list under the same lock. ReportBug builds a plain-text header from system information,
 * then WriteField and WriteAttachmentFields write each form part into one byte buffer, and the
 * request is returned for the caller to send.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectAutomata {
	public class BugReporter : MonoBehaviour {

		/// <summary>
		/// One captured log message; ToString renders the upper-cased log type, the message and the
		/// stack trace, so a warning "low memory" becomes "WARNING: low memory" followed by its
		/// stack trace, each ending in CRLF.
		/// </summary>
		private struct LogEntry {

			public string logString;
			public string stackTrace;
			public LogType type;

			public LogEntry(string logString, string stackTrace, LogType type) {
				this.logString = logString;
				this.stackTrace = stackTrace;
				this.type = type;
			}

			public override string ToString() {
				return string.Format("{0}: {1}\r\n{2}\r\n", type.ToString().ToUpper(), logString, stackTrace);
			}
		}

		public static string POST_URL = "https://rink.hockeyapp.net/api/2/apps/APP_ID_PLACEHOLDER/crashes/upload";

		public int logCapacity = 1000;
		private LinkedList<LogEntry> _logEntries = new LinkedList<LogEntry>();

		private void Initialize() {
			Application.logMessageReceivedThreaded += OnLogMessageReceivedThreaded;
		}

		/// <summary>
		/// The threaded log event can fire from any thread, so every access to _logEntries here and
		/// in GetLog is done under a lock on the list itself.
		/// </summary>
		private void OnLogMessageReceivedThreaded(string logString, string stackTrace, LogType type) {
			lock(_logEntries) {
				// Drops one oldest entry only when the count already exceeds logCapacity, so with
				// the default 1000 the list settles at 1001 entries.
				if(_logEntries.Count > logCapacity) {
					_logEntries.RemoveFirst();
				}
				_logEntries.AddLast(new LogEntry(logString, stackTrace, type));
			}
		}

		private string GetLog() {
			var str = new StringBuilder();
			lock(_logEntries) {
				foreach(var entry in _logEntries) {
					// AppendLine after the entry's own trailing CRLF leaves a blank line between
					// entries.
					str.AppendLine(entry.ToString());
				}
			}
			return str.ToString();
		}

		/// <summary>
		/// description, user and contact go straight to Encoding.GetBytes, which throws on a null
		/// string; savegame and screenshot may be null and are then left out.
		/// </summary>
		public UnityWebRequest ReportBug(string error, string description, string user, string contact, byte[] savegame, Texture2D screenshot) {

			// The timestamp is converted to UTC, while ToLongDateString and ToLongTimeString
			// format it with the current culture.
			DateTime timeStamp = DateTime.Now.ToUniversalTime();

			StringBuilder str = new StringBuilder();
			str.AppendLine("Package: AllaRel.RiseOfIndustry");
			str.AppendLine("Version: Default");
			str.AppendLine(string.Format("OS: {0} ({1})", SystemInfo.operatingSystem, SystemInfo.operatingSystemFamily));
			str.AppendLine(string.Format("Manufacturer: {0}", SystemInfo.deviceModel));
			str.AppendLine(string.Format("Model: {0} ({1})", SystemInfo.deviceModel, SystemInfo.deviceType));
			str.AppendLine(string.Format("Date: {0} {1}", timeStamp.ToLongDateString(), timeStamp.ToLongTimeString()));
			str.AppendLine(string.Format("CrashReporter Key: {0}", SystemInfo.deviceUniqueIdentifier));
			str.AppendLine();
			str.AppendLine(string.Format("Error: {0}", error));
			str.AppendLine(string.Format("Version: {0}", GameVersion.Get()));
			str.AppendLine();
			str.AppendLine(description);

			// The same boundary bytes are used for every part delimiter, the closing delimiter and
			// the Content-Type header, so all three must stay in sync.
			var boundary = UnityWebRequest.GenerateBoundary();
			var encoding = System.Text.Encoding.UTF8;
			byte[] packagedData;
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream)) {
				WriteField(writer, encoding, boundary, encoding.GetBytes(str.ToString()), "log", "text/plain", "log.txt");
				WriteField(writer, encoding, boundary, encoding.GetBytes(description), "description", "text/plain", "description.txt");
				WriteField(writer, encoding, boundary, encoding.GetBytes(user), "userID", "text/plain");
				WriteField(writer, encoding, boundary, encoding.GetBytes(contact), "contact", "text/plain");
				WriteAttachmentFields(writer, encoding, boundary, savegame, screenshot);

				// The boundary followed by two dashes ends the multipart body.
				writer.Write(encoding.GetBytes("\r\n--" + encoding.GetString(boundary) + "--\r\n"));

				packagedData = stream.ToArray();
			}

			var uploadHandler = new UploadHandlerRaw(packagedData);

			var request = new UnityWebRequest(POST_URL);
			request.uploadHandler = uploadHandler;
			request.downloadHandler = new DownloadHandlerBuffer();
			request.method = "POST";
			request.SetRequestHeader("Content-Type", "multipart/form-data; boundary=" + encoding.GetString(boundary));

			return request;
		}

		/// <summary>
		/// Writes one form part: CRLF, two dashes and the boundary, a Content-Disposition line with
		/// the optional filename, a Content-Type line, a blank line and the raw data. Because each
		/// part starts with CRLF, that CRLF also terminates the previous part's data, and the first
		/// part is preceded by an empty line.
		/// </summary>
		private void WriteField(BinaryWriter writer, Encoding encoding, byte[] boundary,
			byte[] data, string fieldName, string mimeType, string filename = null) {
			StringBuilder str = new StringBuilder();
			str.Append(string.Format("Content-Disposition: form-data; name=\"{0}\"", fieldName));
			if(!string.IsNullOrEmpty(filename)) {
				str.Append(string.Format("; filename=\"{0}\"", filename));
			}
			str.Append("\r\n");

			writer.Write(encoding.GetBytes(string.Format("\r\n--{0}\r\n", encoding.GetString(boundary))));
			writer.Write(encoding.GetBytes(str.ToString()));
			writer.Write(encoding.GetBytes(string.Format("Content-Type: {0}\r\n\r\n", mimeType)));
			writer.Write(data);
		}

		/// <summary>
		/// Numbers only the attachments that are present, consecutively: with no captured log
		/// entries but both a savegame and a screenshot, the savegame becomes attachment0 and the
		/// screenshot attachment1.
		/// </summary>
		private void WriteAttachmentFields(BinaryWriter writer, Encoding encoding, byte[] boundary, byte[] savegame, Texture2D screenshot) {
			int nextAttachment = 0;

			if(_logEntries.Count > 0) {
				WriteField(writer, encoding, boundary, encoding.GetBytes(GetLog()),
					string.Format("attachment{0}", nextAttachment++), "text/plain", "player-log.txt");
			}
			if(savegame != null) {
				WriteField(writer, encoding, boundary, savegame,
					string.Format("attachment{0}", nextAttachment++), "application/octet-stream", "savegame.sav");
			}
			if(screenshot != null) {
				// The screenshot is encoded to JPEG only at this point.
				WriteField(writer, encoding, boundary, screenshot.EncodeToJPG(),
					string.Format("attachment{0}", nextAttachment), "image/jpeg", "screenshot.jpg");
			}
		}

		// Use this for initialization
		private void Awake() {
			Initialize();
		}
	}
}
