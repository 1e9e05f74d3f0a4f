// Stand-in for the crash-report service that the bug reporter uploads its form to: it listens on this machine's loopback only, on a
// port that the system picks, and stores each report it gets in a folder of its own, one file a form part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace CrashReceiver
{
	public class Receiver
	{
		readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		readonly string folder;
		int reports;
		bool listening;

		public Receiver(string folder)
		{
			this.folder = folder;
			reports = Directory.Exists(folder) ? Directory.GetDirectories(folder).Length : 0;
		}

		public string url => "http://" + IPAddress.Loopback + ":" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";

		/// <summary>Starts listening, if it is not.</summary>
		public void Start()
		{
			if (listening) return;
			listening = true;
			listener.Start();
			new Thread(Accept) { IsBackground = true, Name = "Crash receiver" }.Start();
		}

		// A connection that breaks off, or the listener stopping, ends that connection or the wait for one.
		void Accept()
		{
			while (listening)
				try
				{
					using (TcpClient client = listener.AcceptTcpClient())
						Serve(client.GetStream());
				}
				catch (Exception e) when (e is SocketException || e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
		}

		void Serve(NetworkStream stream)
		{
			List<byte> head = new List<byte>();
			while (head.Count < 4 || Encoding.ASCII.GetString(head.GetRange(head.Count - 4, 4).ToArray()) != "\r\n\r\n")
			{
				int b = stream.ReadByte();
				if (b < 0) return;
				head.Add((byte)b);
			}
			string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
			string[] request = lines[0].Split(' ');
			Dictionary<string, string> headers = lines.Skip(1).Where(l => l.Contains(':')).ToDictionary(l => l.Substring(0, l.IndexOf(':')).ToLowerInvariant(), l => l.Substring(l.IndexOf(':') + 1).Trim());
			byte[] body = new byte[headers.TryGetValue("content-length", out string length) ? int.Parse(length) : 0];
			stream.ReadExactly(body);

			string status = "200 OK", answer;
			if (request[0] == "POST" && headers.TryGetValue("content-type", out string type) && type.Contains("boundary=")) answer = Store(body, type.Substring(type.IndexOf("boundary=") + 9));
			else { status = "404 Not Found"; answer = ""; }
			byte[] bytes = Encoding.UTF8.GetBytes(answer);
			stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n"));
			stream.Write(bytes);
		}

		// Each part of the multipart form goes into a file named after its file name, or its field name where it has none.
		string Store(byte[] body, string boundary)
		{
			string dir = Path.Combine(folder, "report" + Interlocked.Increment(ref reports));
			Directory.CreateDirectory(dir);
			byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
			List<string> files = new List<string>();
			for (int at = IndexOf(body, delimiter, 0); at >= 0;)
			{
				int start = at + delimiter.Length, next = IndexOf(body, delimiter, start);
				if (next < 0 || body[start] == '-') break;
				int data = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start) + 4;
				string partHead = Encoding.UTF8.GetString(body, start, data - start);
				string name = Value(partHead, "filename");
				name = Path.GetFileName(string.IsNullOrEmpty(name) ? Value(partHead, "name") : name);
				File.WriteAllBytes(Path.Combine(dir, name), body.AsSpan(data, next - data).ToArray());
				files.Add(name + " (" + (next - data) + " bytes)");
				at = next;
			}
			Debug.Log("Crash receiver: stored a report in " + dir + ": " + string.Join(", ", files));
			return "stored " + Path.GetFileName(dir);
		}

		static string Value(string head, string key)
		{
			int at = head.IndexOf(" " + key + "=\"");
			return at < 0 ? null : head.Substring(at + key.Length + 3, head.IndexOf('"', at + key.Length + 3) - at - key.Length - 3);
		}

		static int IndexOf(byte[] bytes, byte[] part, int from)
		{
			for (int i = from; i <= bytes.Length - part.Length; i++)
				if (bytes.AsSpan(i, part.Length).SequenceEqual(part)) return i;
			return -1;
		}
	}
}
