using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TelvoTix
{
	/// <summary>
	/// Platform-independent part of the ladder compiler: address parsing, tag lookup, names and
	/// the message codes that prefix compile errors and warnings.
	/// </summary>
	public abstract class Compiler
	{
		public static CompileEvent OnCompileStart;
		public static CompileEvent OnCompileEnd;

		/// <summary>
		/// The one compiler of this program is the ObroVel compiler.
		/// </summary>
		public static Compiler Instance => ObroVel.Compiler.Instance;

		public CompilerParameters Parameters { get; set; }

		private static readonly Regex addressFormat = new Regex(@"^(?:\[(?<device>[^\]]*)\])?(?<type>[A-Za-z_]+):(?<index>[^.]*)(?:\.(?<attribute>.*))?$");

		/// <summary>
		/// Returns the compiled code, or null when the program does not compile.
		/// </summary>
		public abstract string[] Compile(XMLLadderProgram ladderProgram, TelvoTix_Project project);

		/// <summary>
		/// Splits "[DeviceIP]Type:Index.Attribute" into { device, type, index, attribute }; the
		/// device and attribute are empty when absent. A number gives { number }; anything else
		/// gives { error }, an ERROR string.
		/// </summary>
		public virtual bool ParsePrimitiveAddress(TelvoTix_Project project, string address, out string[] parsedAddress)
		{
			address = (address ?? "").Trim();
			var match = addressFormat.Match(address);
			if (!match.Success)
			{
				double constant;
				if (double.TryParse(address, out constant))
				{
					parsedAddress = new string[] { address };
					return true;
				}
				parsedAddress = new string[] { ERROR(address, "is not a valid address") };
				return false;
			}

			var device = match.Groups["device"].Value.Trim();
			System.Net.IPAddress deviceIP;
			if (match.Groups["device"].Success && !System.Net.IPAddress.TryParse(device, out deviceIP))
			{
				parsedAddress = new string[] { ERROR(address, "Device IP is not a valid IP address") };
				return false;
			}

			parsedAddress = new string[] { device, match.Groups["type"].Value, match.Groups["index"].Value.Trim(), match.Groups["attribute"].Value.Trim() };
			return true;
		}

		/// <summary>
		/// Returns an empty string for a valid name, otherwise the reason it is not.
		/// </summary>
		public virtual string CheckValidName(string name)
		{
			if (string.IsNullOrEmpty(name))
				return "Name cannot be empty";
			if (!Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$"))
				return "Name must start with a letter and hold only letters, digits and '_'";
			return "";
		}

		public static bool IsTelvoTixKeyword(string value)
		{
			value = value.Trim();
			return Enum.GetNames(typeof(FileType)).Concat(Enum.GetNames(typeof(FileAttribute)))
				.Any(keyword => string.Compare(keyword, value, true) == 0);
		}

		public static string ERROR(string message)
		{
			return (char)CompileMsg.ERROR + message;
		}

		public static string ERROR(string address, string message)
		{
			return (char)CompileMsg.ERROR + "'" + address + "' " + message;
		}

		public static string WARNING(string message)
		{
			return (char)CompileMsg.WARNING + message;
		}

		/// <summary>
		/// Sum of the character codes of text (upper-cased when ignoreCase); 0 for null.
		/// </summary>
		public static uint GetAsciiValue(string text, bool ignoreCase)
		{
			if (text == null)
				return 0;
			if (ignoreCase)
				text = text.ToUpperInvariant();
			uint value = 0;
			foreach (byte b in Encoding.ASCII.GetBytes(text))
				value += b;
			return value;
		}

		/// <summary>
		/// Replaces every tag name of the project's TagDB that stands in text, outside quotes, with
		/// the tag's value.
		/// </summary>
		public static string LookupAddressTags(TelvoTix_Project project, string text)
		{
			if (project == null || project.TagDB == null || project.TagDB.TagList == null || string.IsNullOrEmpty(text))
				return text;

			var parts = text.Split('"');
			for (int i = 0; i < parts.Length; i += 2)
			{
				parts[i] = Regex.Replace(parts[i], "[A-Za-z_][A-Za-z0-9_]*", word =>
				{
					var tag = project.TagDB[word.Value];
					return tag == null ? word.Value : tag.Value;
				});
			}
			return string.Join("\"", parts);
		}
	}
}
