/*
 * Writes timestamped messages, passed through Util.SanitizeBuildPath, to a log file opened by
 * Initialize, and keeps recent lines in memory in lastLog. The instance override output and the
 * static Put both format through createTimedMessage and append through writeLine under a lock on
 * lastLog; they differ only in the line limit they pass. Initialize must run first: until a file
 * is opened, or if opening it threw, every write is silently dropped. finalize closes the writer
 * and the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mellero.Common;

namespace Mellero
{
	namespace Engine
	{
		public class Logger : SharpZalvabexBase.Logger
		{
			const int SCREEN_LOG_MAXLINE = 34;
			const int PUT_LOG_MAXLINE = 10;

			private static Logger logger = null;

			private static Stream logfile = null;
			private static TextWriter tw = null;
			private static string logname = "";

			public static List<string> lastLog = new List<string>(SCREEN_LOG_MAXLINE);

			/// <summary>
			/// Precomputes "000" to "999" so the millisecond part is a table lookup; for example, 7
			/// becomes "007".
			/// </summary>
			private static string[] createMillisecondTexts()
			{
				var texts = new string[1000];
				for (var n = 0; n < texts.Length; n++)
				{
					texts[n] = n.ToString("000");
				}
				return texts;
			}
			sealed class TimeStamp
			{
				public long second;
				public string text;
			};
			/// <summary>
			/// A second of -1 never matches a real second, so the first call always builds a stamp.
			/// </summary>
			private static TimeStamp timeStamp = new TimeStamp { second = -1, text = "" };
			private static readonly string[] millisecondTexts = createMillisecondTexts();
			private static string createTimedMessage(string msg)
			{
				var now = DateTime.Now;

				// The long-time text is rebuilt only when this whole-second count changes, and the
				// new TimeStamp is swapped in as one object so its second and text stay paired.
				var second = now.Ticks / TimeSpan.TicksPerSecond;
				var stampedMinutes = timeStamp;
				if (stampedMinutes.second != second)
				{
					stampedMinutes = new TimeStamp
					{
						second = second,
						text = now.ToLongTimeString(),
					};

					timeStamp = stampedMinutes;
				}

				// Produces the long-time text, a dot, three-digit milliseconds, " : ", then the
				// message.
				return $"{stampedMinutes.text}.{millisecondTexts[now.Millisecond]} : {msg}";
			}

			private static void writeLine(string timedMsg, int screenLogMaxLine)
			{
				// 過去のログを保存しておく
				lock (lastLog)
				{
					tw.WriteLine(timedMsg);
					// ファイルへ
					tw.Flush();
					// 一杯であれば前のを消しておく
					lastLog.Add(timedMsg);
					// At most one oldest entry is removed per added line.
					if (lastLog.Count > screenLogMaxLine)
					{
						lastLog.RemoveAt(0);
					}
				}
			}

			public override void output(uint type, string msg)
			{
				// Initialize has not run, or it failed to open the file.
				if (tw == null)
				{
					return;
				}

				msg = Util.SanitizeBuildPath(msg);
				writeLine(createTimedMessage(msg), SCREEN_LOG_MAXLINE);
			}

			// タイプ関係無く出力する増設版
			public static void Put(string msg)
			{
				if (tw == null)
				{
					return;
				}

				msg = Util.SanitizeBuildPath(msg);
				writeLine(createTimedMessage(msg), PUT_LOG_MAXLINE);
			}

			public static void openLog()
			{
				var msg = logname;
				// The quoted path after /select makes Explorer open the folder with the log file
				// highlighted.
				msg = "/select," + "\"" + msg + "\"";
				System.Diagnostics.Process.Start("explorer.exe", msg);
			}

			private static Encoding createLogEncoding()
			{
				// utf-8
				var encoding = (Encoding)new UTF8Encoding(false).Clone();
				// Characters that cannot be encoded become the replacement character instead of
				// throwing.
				encoding.EncoderFallback = new EncoderReplacementFallback("�");
				encoding.DecoderFallback = new DecoderReplacementFallback("�");
				return encoding;
			}

			public static void Initialize(bool isEngine, string dir = null)
			{
				logger = new Logger();

				try
				{
					// dir が null だった場合に "" にしてはいけない（そうすると絶対パスではなく相対パスになり、SetCurrentDirectory でカレントディレクトリを移動したタイミングで、想定したログの出力場所にならない）
					if (dir == null) dir = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar;
					logname = dir;
					if (isEngine)
					{
						logname = logname + "bakinplayer_log.txt";
					}
					else
					{
						// BakinEditor の場合は、複数回の起動でログが残るようにする
						// 古いファイルを削除して（ある程度ファイル数が減るように PUT_LOG_MAXLINE, 今は 10 個を上限とすることにした。数で制限しないと、 50 KB はあっという間に溜まってしまうので日付などだと難しい）、新規作成
						var fs = Directory.GetFiles(dir, "bakineditor_log_*.txt").OrderBy(x => x).ToList();
						// Name order with the timestamp suffix is oldest first. A failed delete
						// still removes the entry from the list, so the loop ends once fewer than
						// 10 names remain.
						while (fs.Count >= PUT_LOG_MAXLINE)
						{
							try
							{
								var f = fs[0];
								fs.RemoveAt(0);

								System.IO.File.Delete(f);
							}
							// ここでのエラーは無視（他のプロセスが開いているなど）
							catch (Exception)
							{
							}
						}

						logname = logname + "bakineditor_log_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".txt";
					}
					// FileMode.Create overwrites an existing player log, and FileShare.Read lets
					// other processes read it while it is open.
					logfile = File.Open(logname, FileMode.Create, FileAccess.Write, FileShare.Read);
					tw = new StreamWriter(logfile, createLogEncoding());
				}
				catch (Exception)
				{
					// With tw null, all later writes become no-ops.
					logfile = null;
					tw = null;
				}
			}

			public static void finalize()
			{
				// logger is assigned only by Initialize.
				logger.Release();
				if (tw != null)
				{
					tw.Close();
				}
				if (logfile != null)
				{
					logfile.Close();
				}
			}

			public static void PutExceptionInfo(Exception exp)
			{
				if (exp == null)
				{
					Put("Exception: null");
					return;
				}

				Put(exp.GetType().Name + ": " + exp.Message + "\n" + exp.StackTrace);
			}

			public static void Flush()
			{
				tw?.Flush();
			}
		}
	}
}
