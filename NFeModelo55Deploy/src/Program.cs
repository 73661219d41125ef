/*
 * Runs an updater executable to completion, hosts two WCF services over local named pipes, then
 * runs the application executable and waits for it to exit before closing the hosts. Control is
 * sequential from Main: openUpd blocks, openWcf fills the two static host fields, and openWpf
 * starts only if both hosts report Opened. Any exception is written by Log to a per-day folder
 * beside the executable rather than rethrown.
 */
using NFeModelo55Emissor.Wcf;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace NFeModelo55Deploy
{
	internal class Program
	{
		const string MANIFESTO = @"manifestoVersao.json";
		private static ServiceHost _sefaz;
		private static ServiceHost _tecno;
		const UInt32 SWP_NOSIZE = 0x0001;
		const UInt32 SWP_NOMOVE = 0x0002;


		[DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
		static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

		[DllImport("USER32.DLL")]
		static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
			int X, int Y, int cx, int cy, uint uFlags);
		static void Main(string[] args)
		{
			try
			{
				openUpd();

				openWcf();

				// If either host is not open, the app is never launched and the thrown exception
				// ends up in the log.
				if(_sefaz.State == CommunicationState.Opened && (_tecno.State == CommunicationState.Opened))
				{
					openWpf();
				}
				else
				{
					throw new Exception("Erro ao conectar com o serviço de emissão!");
				}

				// Reached only after the app process exits, because openWpf waits on it; its
				// returned exit code is not used here.
				_sefaz.Close();
				_tecno.Close();
			}
			catch(Exception ex)
			{
				Log(ex);
			}
		}
		static void Log(string msg)
		{
			// Builds <exe folder>/LogErro/<today as yyyy-MM-dd>, so each day gets its own folder
			// holding deploy.log.
			var path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "LogErro", DateTime.Today.ToString("yyyy-MM-dd"));
			if(!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			File.AppendAllText(Path.Combine(path, "deploy.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} - {msg}{Environment.NewLine}");
		}
		/// <summary>
		/// Message and stack trace become two separate timestamped lines.
		/// </summary>
		static void Log(Exception e)
		{
			Log(e.Message);
			Log(e.StackTrace);
		}
		private static void openUpd()
		{
			// Throws if updatename is empty or names no existing file, so Main stops before any
			// service is hosted.
			if((!string.IsNullOrEmpty(ConfigurationManager.AppSettings["updatename"])) && File.Exists(ConfigurationManager.AppSettings["updatename"]))
			{
				var p = new Process()
				{
					StartInfo =
					{
						FileName = ConfigurationManager.AppSettings["updatename"]
					}
				};
				p.Start();
				p.WaitForExit();
			}
			else
				throw new ConfigurationErrorsException("Nome da aplicação não configurado ou arquivo não encontrado!");
		}
		private static int openWpf()
		{
			if((!string.IsNullOrEmpty(ConfigurationManager.AppSettings["appname"])) && File.Exists(ConfigurationManager.AppSettings["appname"]))
			{
				var p = new Process()
				{
					StartInfo =
					{
						FileName = ConfigurationManager.AppSettings["appname"]
					}
				};
				p.Start();
				p.WaitForExit();
				return p.ExitCode;
			}
			else
				throw new ConfigurationErrorsException("Nome da aplicação não configurado ou arquivo não encontrado!");
		}
		private static void openWcf()
		{
			_sefaz = new ServiceHost(typeof(Sefaz), new Uri("net.pipe://localhost/Sefaz"));
			_sefaz.Open();
			Log($"Status do WCF Sefaz {_sefaz.State}");
			_tecno = new ServiceHost(typeof(Tecnospeed), new Uri("net.pipe://localhost/Tecnospeed"));
			_tecno.Open();
			Log($"Status do WCF Tecno {_tecno.State}");
		}
		/// <summary>
		/// Returns the main window handle of the first process whose title contains name
		/// (case-sensitive), or IntPtr.Zero if none matches.
		/// </summary>
		private static IntPtr FindWindowPartial(string name)
		{
			var processes = Process.GetProcesses();
			foreach(var item in processes)
			{
				if(!string.IsNullOrEmpty(item.MainWindowTitle))
				{
					if(item.MainWindowTitle.Contains(name))
					{
						return item.MainWindowHandle;
					}
				}
			}
			return IntPtr.Zero;
		}
	}
}
