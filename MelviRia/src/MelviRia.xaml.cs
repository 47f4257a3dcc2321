/*
 * An about window that shows the application name, application version and WyBus version, and
 * offers tools for the log files under CommonDocuments\<company>\<application>\log. Opening a log
 * copies it to a temporary file and shows that copy in Notepad. Sending zips the log folder, plus
 * wyBus.ini from the config folder under CommonApplicationData, and attaches the zip as base64 to
 * a hand-built .eml file that the shell then opens. Saving writes the logger's buffered messages
 * to a file the user picks. Temporary copies and the zip are recorded in strTemporaryFiles and
 * deleted when the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using System.Globalization;

namespace MelviRia
{
	/// <summary>
	/// Interaction logic for MelviRia.xaml
	/// </summary>

	public partial class MelviRia : Window
	{
		/// <summary>
		/// MelviRia_Closing deletes the paths listed here; createTemporaryLogFile and ZipLogFiles
		/// add to the list.
		/// </summary>
		private List<string> strTemporaryFiles;
		private string strApplicationName;
		private string strApplicationVersion;
		private string strCompanyName;
		private string strWyBusVersion;
		private string strApplicationLogDir;

		public MelviRia(string ApplicationName, string ApplicationVersion, string CompanyName, string WyBusVersion, CultureInfo Language)
		{
			InitializeComponent();
			Closing += MelviRia_Closing;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			// Translate runs after InitializeComponent because it writes to named controls that
			// exist only from then on.
			this.Translate(Language);

			strTemporaryFiles = new List<string>();
			// When no WPF Application hosts the window, the window keeps its default icon.
			if (System.Windows.Application.Current != null)
			{
				this.Icon = System.Windows.Application.Current.MainWindow.Icon;
			}
			strApplicationName = ApplicationName;
			strApplicationVersion = ApplicationVersion;
			strCompanyName = CompanyName;
			strWyBusVersion = WyBusVersion;

			this.lblApplicationName.Content = ApplicationName;
			this.lblVersion.Content = ApplicationVersion;
			this.lblDllVersion.Content = "WyBus: " + strWyBusVersion;
			this.Title = string.Format("About {0}  {1}", ApplicationName, ApplicationVersion);

			strApplicationLogDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\" + strCompanyName + "\\" + strApplicationName + "\\log";
		}

		private void Translate(CultureInfo Language)
		{
			// This culture change stays on the calling thread after the window is gone.
			System.Threading.Thread.CurrentThread.CurrentUICulture = Language;
			
			this.txtOpenLogFileFolder.Text = MelviRia.Translation.txt_open;
			this.txtSendLogFilesByEmail.Text = MelviRia.Translation.txt_send;
			this.txtSaveLogFiles.Text = MelviRia.Translation.txt_save;
			this.txtClose.Text = MelviRia.Translation.txt_close;
			this.lblSaveLogFilesToDataStorage.Content = MelviRia.Translation.txt_save_log_files_to_data_storage;
			this.lblOpenLogFileFolder.Content = MelviRia.Translation.txt_open_log_file_folder;
			this.lblHelpSendLogFileByEmail.Content = MelviRia.Translation.txt_help_send_log_file_by_email;
		}

		private string createTemporaryLogFile(string strLogFile)
		{
			// A new GUID in every name means repeated opens never overwrite an earlier copy.
			string path = Path.GetTempPath() + @"calsariaLog_" + Guid.NewGuid().ToString() + ".log";
			// Create a file to write to. 
			var writer = File.CreateText(path);
			writer.WriteLine(strLogFile);
			writer.Close();
			strTemporaryFiles.Add(path);
			return path;
		}

		//Opens links in the external browser
		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// UseShellExecute lets the system open the URI with its default handler instead of
			// treating it as a program path.
			System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
			e.Handled = true;
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void BtnOpenLogFileFolder_Click(object sender, RoutedEventArgs e)
		{
			using (var dlg = new System.Windows.Forms.OpenFileDialog())
			{
				dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\" + strCompanyName + "\\" + strApplicationName + "\\log";
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					try
					{
						// FileShare.ReadWrite allows the file to be read while another writer
						// still holds it open; disposing the reader also closes this stream.
						var stream = File.Open(dlg.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
						string stringResult = string.Empty;
						using (var reader = new StreamReader(stream))
						{
							stringResult = reader.ReadToEnd();
						}
						// The editor gets a snapshot copy, so the live log file is never opened
						// for editing.
						var path = createTemporaryLogFile(stringResult);
						Process.Start("notepad.exe", path);
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
			}
		}

		private void BtnSendLogFilesByEmail_Click(object sender, RoutedEventArgs args)
		{
			// The finally block resets the cursor even when zipping or writing fails; the error is
			// shown to the user.
			Cursor = System.Windows.Input.Cursors.Wait;
			try
			{
				// A missing log folder makes Directory.GetFiles throw, and the catch below reports
				// it.
				string zip = ZipLogFiles();
				// The name is fixed, so every send overwrites the previous .eml file.
				string path = Path.Combine(Path.GetTempPath(), "melviRia_tmp.eml");
				string body = $"Logging data of {strApplicationName} version {strApplicationVersion} and wyBus {strWyBusVersion}";
				string subject = $"Logfile: {strApplicationName} {strApplicationVersion},  wyBus {strWyBusVersion}";
				createEmlWithAttachment("about@vendor.example", "support@vendor.example", subject, body, zip, path);

				Process.Start(new ProcessStartInfo
				{
					FileName = path,
					UseShellExecute = true
				});
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				Cursor = System.Windows.Input.Cursors.Arrow;
			}
		}


		void createEmlWithAttachment(string from, string to, string subject, string bodyText, string attachmentPath, string emlPath)
		{
			// A missing attachment stops the method before any part of the message is written.
			if (!string.IsNullOrEmpty(attachmentPath) && !File.Exists(attachmentPath))
				throw new FileNotFoundException("Attachment not found", attachmentPath);

			// 1) Boundary mit GUID sicher bauen
			string boundary = "----=_Boundary_" + Guid.NewGuid().ToString("N");

			var sb = new StringBuilder();

			// Absender/Empfänger: RFC 2822-konform
			sb.AppendLine($"From: {from}");
			sb.AppendLine($"To: {to}");
			sb.AppendLine($"Subject: {subject}");
			// Invariant culture keeps day and month names in English whatever culture the thread
			// uses; the time is UTC, which is why the offset is a fixed +0000.
			sb.AppendLine($"Date: {DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture)}");
			sb.AppendLine("MIME-Version: 1.0");
			sb.AppendLine($"Content-Type: multipart/mixed; boundary=\"{boundary}\"");
			sb.AppendLine();

			// TEXT-PART
			sb.AppendLine($"--{boundary}");
			sb.AppendLine("Content-Type: text/plain; charset=\"utf-8\"");
			sb.AppendLine("Content-Transfer-Encoding: 7bit");
			sb.AppendLine();
			sb.AppendLine(bodyText);
			sb.AppendLine();

			// ATTACHMENT
			string fileName = Path.GetFileName(attachmentPath);
			byte[] fileBytes = File.ReadAllBytes(attachmentPath);

			sb.AppendLine($"--{boundary}");
			sb.AppendLine($"Content-Type: application/zip; name=\"{fileName}\"");
			sb.AppendLine("Content-Transfer-Encoding: base64");
			sb.AppendLine($"Content-Disposition: attachment; filename=\"{fileName}\"");
			sb.AppendLine();

			string base64 = Convert.ToBase64String(fileBytes);
			// Base64 is split into lines of at most 76 characters; for example, 200 characters
			// become lines of 76, 76 and 48.
			for (int i = 0; i < base64.Length; i += 76)
			{
				int count = Math.Min(76, base64.Length - i);
				sb.AppendLine(base64.Substring(i, count));
			}
			sb.AppendLine();

			// The trailing double dash closes the multipart body.
			sb.AppendLine($"--{boundary}--");
			sb.AppendLine();

			// UTF-8 without a BOM, so the file starts directly with the From header.
			File.WriteAllText(emlPath, sb.ToString(), new UTF8Encoding(false));
		}

		private string ZipLogFiles()
		{
			string logDir = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
				strCompanyName, strApplicationName, "log");

			string zipPath = Path.Combine(Path.GetTempPath(),
				"melviRiaLogFiles_" + strApplicationName + ".zip");

			// ZipArchiveMode.Create needs a new file and fails on an existing one, so an older zip
			// is removed first.
			if (File.Exists(zipPath))
				File.Delete(zipPath);

			using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
			{
				// Alle Logfiles
				foreach (var file in Directory.GetFiles(logDir, "*.*", SearchOption.TopDirectoryOnly))
				{
					using (var src = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					using (var dest = zip.CreateEntry(Path.GetFileName(file)).Open())
						src.CopyTo(dest);
				}

				// wyBus.ini aus CommonApplicationData\config
				string iniPath = Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), strCompanyName, strApplicationName, "config", "wyBus.ini");

				// The ini file is optional; it is added only when it exists.
				if (File.Exists(iniPath))
				{
					using (var src = File.OpenRead(iniPath))
					using (var dest = zip.CreateEntry(Path.GetFileName(iniPath)).Open())
						src.CopyTo(dest);
				}
			}

			// The path is added on every send, so it can appear in the list more than once.
			strTemporaryFiles.Add(zipPath);
			return zipPath;
		}

		private void MelviRia_Closing(object sender, CancelEventArgs e)
		{
			//clean up temporary files

			try
			{
				foreach (var strPath in strTemporaryFiles)
				{
					// The existence check also skips duplicate entries whose file was already
					// deleted.
					if (System.IO.File.Exists(strPath))
					{
						System.IO.File.Delete(strPath);
						Console.WriteLine(string.Format("Temporary File {0} deleted.", strPath));
					}   
				}
			}
			catch (Exception)
			{
			}
		}

		private void BtnSaveLogFiles_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new System.Windows.Forms.SaveFileDialog();
			// Dots in the version become underscores, so "1.2.3" becomes "1_2_3"; the time stamp
			// goes down to milliseconds.
			dlg.FileName = string.Format("wylerag_{0}_{1}__{2:yyyy-MM-dd_hh-mm-ss-fff}.log", strApplicationName, strApplicationVersion.Replace(".", "_"), DateTime.Now);
			dlg.Filter = "Text files (*.log)|*.log|All files (*.*)|*.*";
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The saved content comes from the logger's in-memory buffer, not from the log
				// files on disk.
				var message = Calsaria.Logging.CalsariaLogger.GetBufferedMessages();
				System.IO.File.WriteAllLines(dlg.FileName, message);
			}
		}
    }
}
