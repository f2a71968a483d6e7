/*
 * Holds two on/off preferences: the constructor loads them from an XML file beside the assembly if
 * it exists, setters change them only in memory, and Save writes both back.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace MobileLines
{
	/// <summary>
	/// The player's settings, kept in Settings.xml in the executable's folder. Both are on until
	/// something else is saved.
	/// </summary>
	public class Settings
	{
		private bool m_bAllowSound = true;
		private bool m_bShowTip = true;

		public Settings()
		{
			if(File.Exists(FileName))
			{
				XmlDocument oXmlDoc = new XmlDocument();
				// Stops the loader from resolving external DTDs or entities while reading the
				// file.
				oXmlDoc.XmlResolver = null;
				oXmlDoc.Load(FileName);
				// Only the exact text "True", as bool.ToString writes it, reads as on; an absent
				// attribute or "true" reads as off, unlike a missing file.
				m_bAllowSound = (oXmlDoc.DocumentElement.GetAttribute("AllowSound") == Boolean.TrueString);
				m_bShowTip = (oXmlDoc.DocumentElement.GetAttribute("ShowTip") == Boolean.TrueString);
			}// if file exists
		}// Constructor

		private static string FileName
		{
			get
			{
				return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName), "Settings.xml");
			}
		}

		public bool AllowSound
		{
			get
			{
				return m_bAllowSound;
			}
			set
			{
				m_bAllowSound = value;
			}
		}

		public bool ShowTip
		{
			get
			{
				return m_bShowTip;
			}
			set
			{
				m_bShowTip = value;
			}
		}

		public void Save()
		{
			XmlDocument oXmlDoc = new XmlDocument();
			XmlElement oSettings = (XmlElement)oXmlDoc.AppendChild(oXmlDoc.CreateElement("Settings"));
			oSettings.SetAttribute("AllowSound", m_bAllowSound.ToString());
			oSettings.SetAttribute("ShowTip", m_bShowTip.ToString());
			oXmlDoc.Save(FileName);
		}// Save
	}
}
