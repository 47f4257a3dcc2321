using System.Resources;

namespace MelviRia
{
	public partial class MelviRia
	{
		/// <summary>
		/// The window's texts from Translation.resx, in the thread's CurrentUICulture. Nested in the
		/// class, because inside it the name MelviRia means the class.
		/// </summary>
		internal static class Translation
		{
			private static readonly ResourceManager _resources = new ResourceManager("MelviRia.Translation", typeof(Translation).Assembly);

			internal static string txt_open => _resources.GetString(nameof(txt_open));
			internal static string txt_send => _resources.GetString(nameof(txt_send));
			internal static string txt_save => _resources.GetString(nameof(txt_save));
			internal static string txt_close => _resources.GetString(nameof(txt_close));
			internal static string txt_save_log_files_to_data_storage => _resources.GetString(nameof(txt_save_log_files_to_data_storage));
			internal static string txt_open_log_file_folder => _resources.GetString(nameof(txt_open_log_file_folder));
			internal static string txt_help_send_log_file_by_email => _resources.GetString(nameof(txt_help_send_log_file_by_email));
		}
	}
}
