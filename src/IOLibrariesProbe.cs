using System;
using System.Collections.Generic;
using System.IO;
using Agilent.B1500.Instrumentation.Bus;

namespace Agilent.B1500.InterOpModels.IOLibrariesSuite
{
	/// <summary>
	/// Hands out probes of the I/O library. Each probe reads the configuration anew.
	/// </summary>
	public class IOLibrariesProbeFactory
	{
		/// <summary>
		/// The environment variable that gives the path of the I/O library's configuration.
		/// </summary>
		public const string ConfigurationVariable = "IOLIBS_CONFIG";

		public static IOLibrariesProbe Create() {
			return new IOLibrariesProbe(Environment.GetEnvironmentVariable(ConfigurationVariable));
		}
	}

	/// <summary>
	/// Answers from the I/O library's configuration, a plain ini file. [Interfaces] maps VISA
	/// interface names to SICL interface names, and [Aliases] maps device aliases to VISA
	/// resource strings. No path or no file means an empty configuration.
	/// </summary>
	public class IOLibrariesProbe
	{
		#region constructor
		public IOLibrariesProbe(string path) {
			this.interfaces = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			this.aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (path == null || !File.Exists(path)) {
				return;
			}
			Dictionary<string, string> section = null;
			foreach (string rawLine in File.ReadAllLines(path)) {
				string line = rawLine.Trim();
				if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#")) {
					continue;
				}
				if (line.StartsWith("[") && line.EndsWith("]")) {
					string name = line.Substring(1, line.Length - 2).Trim();
					section = IsNamed(name, "Interfaces") ? this.interfaces : IsNamed(name, "Aliases") ? this.aliases : null;
					continue;
				}
				int equal = line.IndexOf('=');
				if (section != null && equal > 0) {
					section[line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim();
				}
			}
		}
		#endregion

		#region queries
		/// <summary>
		/// True when the SICL library can be loaded and called.
		/// </summary>
		public bool TestApiAlive() {
			try {
				SiclMarshaling.WarmUp();
				return true;
			}
			catch (DllNotFoundException) {
				return false;
			}
		}

		/// <summary>
		/// The SICL name of the interface whose VISA or SICL name is the given one, or the empty
		/// string when none is configured.
		/// </summary>
		public string QueryInterfaceSiclName(string name) {
			string visaName = this.FindVisaName(name);
			return visaName == null ? string.Empty : this.interfaces[visaName];
		}

		/// <summary>
		/// The SICL address of a device on a configured TCPIP or USB interface, or the empty string.
		/// </summary>
		public string QueryInterfaceSiclAddress(string name, string param, string sessionType) {
			string visaName = this.FindVisaName(name);
			string siclAddress = string.Empty;
			if (visaName == null) {
				return siclAddress;
			}
			TreatSiclAddress treat = new TreatSiclAddress();
			if (visaName.StartsWith("TCPIP", StringComparison.OrdinalIgnoreCase)) {
				if (treat.CreateLanSiclAddress(this.interfaces[visaName], param, sessionType, out siclAddress) != 0) {
					siclAddress = string.Empty;
				}
			} else if (visaName.StartsWith("USB", StringComparison.OrdinalIgnoreCase)) {
				treat.CreateUsbSiclAddress(this.interfaces[visaName], param, out siclAddress);
			}
			return siclAddress;
		}

		/// <summary>
		/// Resolves an alias, or a VISA resource string such as "USB0::0x0957::0x1234::SN::0::INSTR",
		/// to a SICL address. Returns null when it resolves to nothing.
		/// </summary>
		public string QueryDeviceSiclAddress(string alias) {
			string resource;
			if (!this.aliases.TryGetValue(alias, out resource)) {
				resource = alias;
			}
			// interface::parameter...::resource class; the class is the session type.
			string[] parts = resource.Split(new string[] { "::" }, StringSplitOptions.None);
			if (parts.Length < 3) {
				return null;
			}
			string address = this.QueryInterfaceSiclAddress(parts[0], string.Join("::", parts, 1, parts.Length - 2), parts[parts.Length - 1]);
			return address.Length == 0 ? null : address;
		}
		#endregion

		#region private members
		private static bool IsNamed(string name, string expected) {
			return string.Equals(name, expected, StringComparison.OrdinalIgnoreCase);
		}

		private string FindVisaName(string name) {
			foreach (KeyValuePair<string, string> entry in this.interfaces) {
				if (IsNamed(entry.Key, name) || IsNamed(entry.Value, name)) {
					return entry.Key;
				}
			}
			return null;
		}

		private Dictionary<string, string> interfaces;
		private Dictionary<string, string> aliases;
		#endregion
	}
}
