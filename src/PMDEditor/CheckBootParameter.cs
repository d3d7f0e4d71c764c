/*
 * Decides how the Direct3D device is created at startup and which model and motion files to open,
 * and finds the toon texture folder. The parameterless GetBootParameter reads the first usable
 * line of the boot config file and passes it, with the process arguments, to the second overload.
 * That overload parses switches from both through CheckParameterString, and command line switches
 * can override the boot text. GetToonPath reads its folder from another config file in the same
 * way.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using SlimDX.Direct3D9;

namespace PMDEditor
{
    public static class CheckBootParameter
    {
		public static DeviceInitializeParameter GetBootParameter(ref string bootPmdFile, ref string boolVmdFile)
		{
			string[] args = Environment.GetCommandLineArgs();

			string cfgPath = CommonDataPath.BootTextPath;
			string bootText = "";
			if (File.Exists(cfgPath))
			{
				string[] bootTexts = System.IO.File.ReadAllLines(cfgPath, Encoding.GetEncoding("shift_jis"));
				int bootTextsLength = bootTexts.Length;
				// Only the first line that is non-empty after trimming and does not start with ';'
				// is used. If there is none, bootText stays "" and no boot switches apply.
				for (int bti = 0; bti < bootTextsLength; bti++)
				{
					string bt = bootTexts[bti].Trim();
					if (bt.Length <= 0) continue;
					if (bt.Length > 0 && bt[0] == ';') continue;
					bootText = bt;
					break;
				}
			}

			return GetBootParameter(args, bootText, ref bootPmdFile, ref boolVmdFile);
		}

		/// <summary>
		/// Boot text switches are parsed first. Command line switches replace the whole result only
		/// when they pick an explicit device, vertex or effect mode (AutoFlag false), but their ex
		/// bridge value always wins. Example: boot text "-d1" with command line "-ex" keeps the
		/// Reference device and turns the bridge on.
		/// </summary>
		public static DeviceInitializeParameter GetBootParameter(string[] args, string bootText, ref string bootPmdFile, ref string bootVmdFile)
		{
			DeviceInitializeParameter retval = new DeviceInitializeParameter();
			// Only the model path is reset; bootVmdFile keeps the caller's value unless a motion
			// argument is found.
			bootPmdFile = "";
			if(bootText != null && bootText != "")
			{
				string[] bootTexts = bootText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				List<string> args_list = new List<string>();
				int argsLength = bootTexts.Length;
				for (int i = 0; i < argsLength; i++)
				{
					if (bootTexts[i] == null) continue;
					if (bootTexts[i].Length <= 0) continue;
					char h = bootTexts[i][0];
					if (h != '-' && h != '/') continue;
					args_list.Add(bootTexts[i]);
				}
				if (args_list.Count > 0)
				{
					retval.AutoFlag = CheckParameterString(args_list.ToArray(), out retval.DeviceType, out retval.CreateFlags, out retval.EffectMode, out retval.EnableExBridge);
				}
			}
			// Every argument is checked for a model or motion extension, including the executable
			// path that GetCommandLineArgs puts first, and the last match wins.
			if (args.Length > 0)
			{
				int argsLength = args.Length;
				List<string> args_list = new List<string>();
				for (int i = 0; i < argsLength; i++)
				{
					string arg = args[i].Trim();

					string ext = Path.GetExtension(arg).ToLower();
					if (!string.IsNullOrEmpty(ext))
					{
						if (ext == PmdProc.Ext_Pmd || ext == PmdProc.Ext_Pmx)
							bootPmdFile = arg;
						if (ext == PmdProc.Ext_Vmd)
							bootVmdFile = arg;
					}

					if (string.IsNullOrEmpty(arg)) continue;
					char h = arg[0];
					if (h != '-' && h != '/') continue;
					args_list.Add(arg);
				}
				if (args_list.Count > 0)
				{
					DeviceInitializeParameter wk = new DeviceInitializeParameter();
					wk.AutoFlag = CheckParameterString(args_list.ToArray(), out wk.DeviceType, out wk.CreateFlags, out wk.EffectMode, out wk.EnableExBridge);
					if (!wk.AutoFlag)
						retval = wk;
					retval.EnableExBridge = wk.EnableExBridge;
				}
			}

			return retval;
		}

		/// <summary>
		/// Parses three-character switches without regard to case: -dN sets the device (0 Hardware,
		/// 1 Reference, 2 Software), -vN the vertex processing (0 Hardware, 1 Mixed, 2 Software),
		/// -sN the effect (0 EnableTransform, 1 OnlyToon, 2 NonEffect), and -ex the ex bridge; '/'
		/// works like '-'. Returns true unless a d, v or s switch had a valid digit. Example:
		/// {"-D1", "-d9"} gives Reference and false, because "-d9" is ignored.
		/// </summary>
		public static bool CheckParameterString(string[] args, out DeviceType deviceType, out CreateFlags flags, out PmxModelEf.EffectModeType effectMode, out bool exBridge)
		{
			bool auto = true;

			deviceType = DeviceType.Hardware;
			flags = CreateFlags.HardwareVertexProcessing;
			effectMode = PmxModelEf.EffectModeType.EnableTransform;
			exBridge = false;

			if (args != null)
			{
				if (args.Length <= 0)
				{
					auto = true;
				}
				else
				{
					int argsLength = args.Length;
					for (int i = 0; i < argsLength; i++)
					{
						string a = args[i].ToLower();
						// Other lengths are skipped, so "-d10" does nothing.
						if (a.Length == 3)
						{
							// A string like "x-d" also matches, but a[2] is then not a digit and
							// nothing changes.
							if (a.Contains("-d") || a.Contains("/d"))
							{
								try
								{
									string s = a[2].ToString();
									int n;
									if (int.TryParse(s, out n))
									{
										switch (n)
										{
											case 0:
												deviceType = DeviceType.Hardware;
												auto = false;
												break;
											case 1:
												deviceType = DeviceType.Reference;
												auto = false;
												break;
											case 2:
												deviceType = DeviceType.Software;
												auto = false;
												break;
											default:
												break;
										}
									}
								}
								catch
								{

								}
							}
							else if (a.Contains("-v") || a.Contains("/v"))
							{
								try
								{
									string s = a[2].ToString();
									int n;
									if (int.TryParse(s, out n))
									{
										switch (n)
										{
											case 0:
												flags = CreateFlags.HardwareVertexProcessing;
												auto = false;
												break;
											case 1:
												flags = CreateFlags.MixedVertexProcessing;
												auto = false;
												break;
											case 2:
												flags = CreateFlags.SoftwareVertexProcessing;
												auto = false;
												break;
											default:
												break;
										}
									}
								}
								catch
								{

								}
							}
							else if (a.Contains("-s") || a.Contains("/s"))
							{
								try
								{
									string s = a[2].ToString();
									int n;
									if (int.TryParse(s, out n))
									{
										switch (n)
										{
											case 0:
												effectMode = PmxModelEf.EffectModeType.EnableTransform;
												auto = false;
												break;
											case 1:
												effectMode = PmxModelEf.EffectModeType.OnlyToon;
												auto = false;
												break;
											case 2:
												effectMode = PmxModelEf.EffectModeType.NonEffect;
												auto = false;
												break;
											default:
												break;
										}
									}
								}
								catch
								{

								}
							}
							else if (a == "-ex" || a == "/ex")
							{
								exBridge = true;
							}
						}
					}
				}
			}

			return auto;
		}

		/// <summary>
		/// Uses the same Shift_JIS, first-usable-line rule as the boot file and returns "" when no
		/// line qualifies. A relative path gets the startup folder and a backslash put in front of
		/// it.
		/// </summary>
		public static string GetToonPath()
		{
			#region トゥーンパス取得
			string cf = CommonDataPath.ToonPath;
			string toon = "";
			if (File.Exists(cf))
			{
				string[] systexts = System.IO.File.ReadAllLines(cf, Encoding.GetEncoding("shift_jis"));
				int syslen = systexts.Length;
				for (int k = 0; k < syslen; k++)
				{
					string _systext = systexts[k].Trim();
					if (_systext.Length <= 0) continue;
					if (_systext.Length > 0 && _systext[0] == ';') continue;
					toon = _systext;
					break;
				}
			}
			if (toon != "" && !Path.IsPathRooted(toon))
			{
				toon = System.Windows.Forms.Application.StartupPath + "\\" + toon;
			}
			#endregion

			return toon;
		}

		/// <summary>
		/// Every line starts with ';', so the config readers above skip this whole block.
		/// </summary>
		public static string ToonText_Header()
		{
			return
								";----------------------------------------------------------" + System.Environment.NewLine +
								"; toon*.bmp を参照するフォルダパスの指定" + System.Environment.NewLine +
								";" + System.Environment.NewLine +
								"; 例:C:\\MikuMikuDance\\Data" + System.Environment.NewLine +
								";" + System.Environment.NewLine +
								";----------------------------------------------------------" + System.Environment.NewLine;
		}
	}
}
