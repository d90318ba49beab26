using System;
using System.Collections.Generic;
using System.IO;

namespace PELDEBEX.Client.Language
{
	/// <summary>
	/// The client's texts in the current language, read from Language/&lt;language&gt;.txt beside the
	/// program: one key=value line each.
	/// </summary>
	public static class LanguageService
	{
		private static Dictionary<string, string> m_strings = Load("en");

		/// <summary>
		/// Raised with the new language once it is loaded.
		/// </summary>
		public static event EventHandler<string> LanguageChanged;

		/// <summary>
		/// The text of a key, formatted with args when there are any; the key itself when it has none.
		/// </summary>
		public static string GetString(string key, params object[] args)
		{
			string text;
			if (!m_strings.TryGetValue(key, out text))
			{
				text = key;
			}
			return args.Length > 0 ? string.Format(text, args) : text;
		}

		/// <summary>
		/// Loads the texts of a language and raises LanguageChanged.
		/// </summary>
		public static void SetLanguage(string language)
		{
			m_strings = Load(language);
			LanguageChanged?.Invoke(null, language);
		}

		private static Dictionary<string, string> Load(string language)
		{
			Dictionary<string, string> strings = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", language + ".txt")))
			{
				int split = line.IndexOf('=');
				if (split > 0)
				{
					strings[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
				}
			}
			return strings;
		}
	}

	/// <summary>
	/// Keys of the client's texts.
	/// </summary>
	public static class LanguageConstant
	{
		public const string LOG_SHOW_KOWN = "LOG_SHOW_KOWN";
		public const string LOG_SHOW_UNKOWN = "LOG_SHOW_UNKOWN";
		public const string LOG_KNOWN_TOOLTIP = "LOG_KNOWN_TOOLTIP";
		public const string MARK_READ = "MARK_READ";
		public const string LOG_MARK_READ_TOOLTIP = "LOG_MARK_READ_TOOLTIP";
		public const string MARK_UNREAD = "MARK_UNREAD";
		public const string LOG_MARK_UNREAD_TOOLTIP = "LOG_MARK_UNREAD_TOOLTIP";
		public const string DELETE_LOG = "DELETE_LOG";
		public const string LOG_DELETE_TOOLTIP = "LOG_DELETE_TOOLTIP";
		public const string LINKED_ITEM = "LINKED_ITEM";
		public const string LOG_LINKED_ITEM_TOOLTIP = "LOG_LINKED_ITEM_TOOLTIP";
		public const string ITEM_OPEN = "ITEM_OPEN";
		public const string LOG_OPEN_TOOLTIP = "LOG_OPEN_TOOLTIP";
		public const string TAB_COMMENT = "TAB_COMMENT";
		public const string LOG_COMMENT_TOOLTIP = "LOG_COMMENT_TOOLTIP";
		public const string MENU_COPY = "MENU_COPY";
		public const string LOG_COPY_TOOLTIP = "LOG_COPY_TOOLTIP";
		public const string SUBJECT = "SUBJECT";
		public const string STARTTIME = "STARTTIME";
		public const string ENDTIME = "ENDTIME";
		public const string LOCATION = "LOCATION";
		public const string CATEGORY = "CATEGORY";
		public const string MR_DELETE = "MR_DELETE";
		public const string NOW_DELETE = "NOW_DELETE";
		public const string XC_PROMPTDELETE = "XC_PROMPTDELETE";
		public const string DELETED = "DELETED";
		public const string INFORM = "INFORM";
		public const string XC_STARTINGS = "XC_STARTINGS";
		public const string OPEN = "OPEN";
		public const string COMMENT = "COMMENT";
		public const string XC_FAILTOOPEN = "XC_FAILTOOPEN";
		public const string XC_PROMPTOPENING = "XC_PROMPTOPENING";
		public const string XC_PROMPTAPPLICATIONOPENING = "XC_PROMPTAPPLICATIONOPENING";
	}

	/// <summary>
	/// Names of entities in the current language.
	/// </summary>
	public static class EntityName
	{
		public static string Category
		{
			get { return LanguageService.GetString(LanguageConstant.CATEGORY); }
		}
	}
}
