/*
 * Sends log messages to the Unity console and, when enabled, to a file. VG_Debug is a static front
 * for one shared VG_LoggerBase, whose virtual methods let a subclass replace it. Without a given
 * context, an object ID found in the message links the console entry to that object.
 */
using System.IO;
using UnityEngine;

namespace ElleRel {
	public class VG_Debug {
		public static VG_LoggerBase m_logger = new VG_LoggerBase();
		public static void Log(string txt, UnityEngine.Object context = null)
		{
			m_logger.Log(txt, context);
		}
		public static void LogWarning(string txt, UnityEngine.Object context = null)
		{
			m_logger.LogWarning(txt, context);
		}
		public static void LogError(string txt, UnityEngine.Object context = null)
		{
			m_logger.LogError(txt, context);
		}
		public static void EnableLog(string logfile)
		{
			m_logger.EnableLog(logfile);
		}
		public static void DisableLog()
		{
			m_logger.EnableLog("");
		}
	}
	public class VG_LoggerBase
	{
		StreamWriter m_logStream = null;
		public Object ParseContext(string txt)
		{
			// Takes the first numeric piece that names a known object. For example, "Grasp [42|L]"
			// tries 42 and links to object 42's transform if it exists, and otherwise returns
			// null.
			string[] ids = txt.Split(new char[] { '[', '|', ']' });
			foreach (string id in ids)
				if(int.TryParse(id, out int idint))
					if (SelectionInterface.m_objectHandler.TryGetObject(idint, out VG_Object obj))
						return obj.m_transform;
			return null;
		}
		
		public virtual void Log(string txt, UnityEngine.Object context = null)
		{
			if (context == null)
				Debug.Log(txt, ParseContext(txt));
			else
				Debug.Log(txt, context);

			if(m_logStream != null)
			{
				m_logStream.Write(txt);
				// Flushed after each message, so the file stays current if the process stops.
				m_logStream.Flush();
			}
		}

		public virtual void LogWarning(string txt, UnityEngine.Object context = null)
		{
			if (context == null)
				Debug.LogWarning(txt, ParseContext(txt));
			else
				Debug.LogWarning(txt, context);

			if (m_logStream != null)
			{
				m_logStream.Write(txt);
				m_logStream.Flush();
			}
		}

		public virtual void LogError(string txt, UnityEngine.Object context = null)
		{
			if (context == null)
				Debug.LogError(txt, ParseContext(txt));
			else
				Debug.LogError(txt, context);

			if (m_logStream != null)
			{
				m_logStream.Write(txt);
				m_logStream.Flush();
			}
		}

		public virtual void EnableLog(string logfile)
		{
			// A file opens only when none is open, and it overwrites old content. Asking for a new
			// file while one is open does nothing, so DisableLog must come first.
			if(m_logStream == null && logfile != "")
				m_logStream = new StreamWriter(logfile, false);
			else if(m_logStream != null && logfile == "")
			{
				m_logStream.Close();
				m_logStream = null;
			}
		}
		/// <summary>
		/// Flushes and closes a file that is still open when the logger is collected.
		/// </summary>
		~VG_LoggerBase()
		{
			if (m_logStream != null)
			{
				m_logStream.Flush();
				m_logStream.Close();
			}
		}
	}
}
