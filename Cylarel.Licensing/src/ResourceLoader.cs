using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Cylarel.Licensing 
{
	/// <summary>
	/// This class looks in the file system and in embeded resources for the required file. 
	/// </summary>
	public class ResourceLoader
	{
		/// <summary> Regular expression to validate a number with the current culture's decimal separator.</summary>
		public static readonly Regex NumericTemplate = new Regex("^\\-*\\d+[\\" + NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + "]{0,1}\\d*$");
		/// <summary> Regular expression to validate a number with the en-US decimal separator.</summary>
		public static readonly Regex USNumericTemplate = new Regex("^\\-*\\d+[\\" + new CultureInfo("en-US").NumberFormat.CurrencyDecimalSeparator + "]{0,1}\\d*$");

		/// <summary>
		/// Initializes a new instance of the ResourceLoader class.
		/// </summary>
		protected ResourceLoader() {}

		private static string LookForResource(System.Reflection.Assembly assembly, string asResourceName) 
		{
			// A null assembly yields null rather than throwing.
			if (assembly==null) return null;
			string[] str = assembly.GetManifestResourceNames();
			foreach (string s in str) 
			{
				// An exact match returns at once. Otherwise the first name ending in "." plus the
				// requested name wins, in manifest order. "a.lic" matches "Ns.a.lic" but not
				// "Ns.xa.lic".
				if (s.Equals(asResourceName)) return s;
				if (s.EndsWith("." + asResourceName)) return s;
			}
			return null;
		}

		/// <summary>
		/// Looks for an embedded resource in the assembly.
		/// </summary>
		/// <param name="assembly">Assembly where the resource is located.</param>
		/// <param name="asResourceName">Name of resource to find.</param>
		/// <returns>The stream of the resource.</returns>
		public static Stream GetResourceStream(System.Reflection.Assembly assembly, string asResourceName) 
		{
			Stream stream = null;
			string resource = LookForResource(assembly, asResourceName);
			if (resource!=null) 
			{
				stream = assembly.GetManifestResourceStream(resource);
			}
			return stream;
		}

		/// <summary>
		/// Gets the stream of a specifed file.
		/// </summary>
		/// <param name="asFileName">The filename to search.</param>
		/// <param name="aoContainedAssembly">The assembly where to search for an embeded resource.</param>
		/// <param name="abLookInFileSystem">
		/// If it's true and filename is a full path, it'll look for the file in the file system.
		/// </param>
		/// <returns>Stream of the file.</returns>
		public static Stream GetFileStream(string asFileName, System.Reflection.Assembly aoContainedAssembly, bool abLookInFileSystem) 
		{
			Stream stream = null;
			// look in file system
			if (abLookInFileSystem && File.Exists(asFileName)) 
			{
				stream =File.OpenRead(asFileName);
			}
			else 
			{
				// try to change a relative path to an absolute path
				string sCurrentPath = asFileName;
				if (!Path.IsPathRooted(asFileName)) 
				{
					// A relative name is tried next to the first module of the assembly that
					// called GetFileStream.
					sCurrentPath = Path.GetDirectoryName(System.Reflection.Assembly.GetCallingAssembly().GetModules()[0].FullyQualifiedName) 
						+ Path.DirectorySeparatorChar +asFileName;
				}
				if (abLookInFileSystem && File.Exists(sCurrentPath)) 
				{
					stream = File.OpenRead(sCurrentPath);
				}
				else 
				{
					// now we are going to look as resource
					asFileName = asFileName.Replace(Path.DirectorySeparatorChar,'.').Replace(Path.AltDirectorySeparatorChar,'.').Replace(' ','_');
					// try first in the contained assebmly
					if (aoContainedAssembly == null || (stream =GetResourceStream(aoContainedAssembly, asFileName)) == null) 
					{					
						// if fails, look in calling assembly or executing.
						if ((stream =GetResourceStream(System.Reflection.Assembly.GetCallingAssembly(), asFileName)) ==null) 
						{
							// The last fallback is the assembly holding this class. When nothing
							// is found the result is null. The caller owns and must dispose any
							// stream returned.
							stream = GetResourceStream(System.Reflection.Assembly.GetExecutingAssembly(), asFileName);
						}
					}
				}
				
			}
			return stream;
		}

		/// <summary>
		/// Determines if an string is a numeric value.
		/// </summary>
		/// <param name="asStr">The string with the value.</param>
		/// <returns>True if the string is a numeric value, otherwise false.</returns>
		public static bool IsNumeric(string asStr) 
		{
			// The current culture's separator is tried first. The en-US form is the fallback.
			bool bNumeric = IsNumeric(asStr, NumericTemplate);
			if (!bNumeric) 
			{
				bNumeric = IsNumeric(asStr, USNumericTemplate);
			}
			return bNumeric;
		}

		/// <summary>
		/// Determines if an string is a numeric value.
		/// </summary>
		/// <param name="asStr">The string with the value.</param>
		/// <param name="aoNumericTemplate">Template using regular expression.</param>
		/// <returns>True if the string is a numeric value, otherwise false.</returns>
		public static bool IsNumeric(string asStr, Regex aoNumericTemplate) 
		{
			// Null, empty and all-whitespace input are rejected. Input is not trimmed before
			// matching, so " 12" fails the template.
			if (asStr==null || asStr.Trim().Length==0) return false;
			try 
			{
				if (aoNumericTemplate.Match(asStr).Success) 
				{
					return true;
				}
				else 
				{
					return false;
				}
			} 
			catch 
			{
				return false;
			}
		}

		/// <summary>
		/// Gets an integer from a string.
		/// </summary>
		/// <param name="asValue">The string with the integer.</param>
		/// <param name="aiDefault">Integer returned if string is not an integer value.</param>
		/// <returns>An integer.</returns>
		public static int GetInteger(string asValue, int aiDefault) 
		{
			int ret = aiDefault;
			// Only the current-culture template is checked. Text like "1.5" or "--3" passes the
			// template but fails int.Parse, and out-of-range values overflow. All of these return
			// the default.
			if (IsNumeric(asValue, ResourceLoader.NumericTemplate)) 
			{
				try 
				{
					ret = int.Parse(asValue);
				}
				catch (Exception){}
			}
			return ret;
		}

		/// <summary>
		/// Gets an double from a string.
		/// </summary>
		/// <param name="asValue">The string with the double.</param>
		/// <param name="afDefault">Double returned if string is not a double value.</param>
		/// <returns>An double.</returns>
		public static double GetDouble(string asValue, double afDefault) 
		{
			double ret = afDefault;
			if (IsNumeric(asValue, ResourceLoader.NumericTemplate)) 
			{
				try 
				{
					// Without an explicit culture, double.Parse uses the current culture, which
					// matches the template just checked.
					ret = double.Parse(asValue);
				}
				catch (Exception){}
			} 
			else if (IsNumeric(asValue, ResourceLoader.USNumericTemplate)) 
			{
				try 
				{
					ret = double.Parse(asValue, new CultureInfo("en-US"));
				}
				catch (Exception){}
			}
			return ret;
		}




	}
}
