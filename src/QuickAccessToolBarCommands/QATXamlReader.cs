using System;
using System.IO;
using System.Windows;
using System.Xaml;
using System.Xml;
using System.Windows.Baml2006;
using System.Windows.Markup;

using Autodesk.Windows;
using Autodesk.Windows.ToolBars;

namespace QuickAccessToolBarCommands
{
	public class QATXamlReader
	{
		public static Autodesk.Windows.RibbonItemCollection LoadQATItems()
		{
			Object inputResult = null;

			try
			{
				try
				{
					// Try using the Baml2006Reader first. This is typically the preferred method, but if there is any issue
					// creating a Baml2006Reader from the provided realtive file path; an exception will be thrown by the 
					// constructor.
					Baml2006Reader xReader = new Baml2006Reader(Application.GetResourceStream(new Uri(ZalmeVik.Module.HostQATFilename, UriKind.RelativeOrAbsolute)).Stream);
					XamlObjectWriter writer = new XamlObjectWriter(xReader.SchemaContext);

					while (xReader.Read())
					{
						try
						{
							// Nodes that fail to write are skipped, so the result may be partial
							// rather than null.
							writer.WriteNode(xReader);
						}
						catch (Exception)
						{
							// Gracefully recover from exception that occurrs when writing a node.
						}
					}

					xReader.Close();
					writer.Close();

					inputResult = writer.Result;
				}
				catch (Exception)
				{
					// Fall back to reading the file as XAML text
				}

				// Also covers a Baml read that finished without producing a root object.
				if (inputResult == null)
				{
					using (XmlTextReader reader = new XmlTextReader(ZalmeVik.Module.HostQATFilename))
					{
						// With no resolver, external entities and DTDs in the file are not fetched.
						reader.XmlResolver = null;
						inputResult = System.Windows.Markup.XamlReader.Load(reader);
					}
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(string.Format("RibbonItemCollection LoadQATItems(): Unable to load QuickAccessToolbar items from file {0}\n{1}", ZalmeVik.Module.HostQATFilename, ex.Message));
				return null;
			}

			RibbonItemCollection collection = inputResult as Autodesk.Windows.RibbonItemCollection;
			if (collection == null)
			{
				// Try a resource dictionary
				ResourceDictionary dictionary = inputResult as System.Windows.ResourceDictionary;
				if (dictionary != null)
				{
					// Keys are tried in order and the first that holds a RibbonItemCollection
					// wins.
					collection = dictionary["Adviser_QAT"] as Autodesk.Windows.RibbonItemCollection;
					if (collection == null)
						collection = dictionary["Synergy_QAT"] as Autodesk.Windows.RibbonItemCollection; // App QAT
					if (collection == null)
						collection = dictionary["AmiWs_QAT"] as Autodesk.Windows.RibbonItemCollection; // AmiWs QAT
					if (collection == null)
						collection = dictionary["MFResView_QAT"] as Autodesk.Windows.RibbonItemCollection; // MF Results QAT
					if (collection == null)
						collection = dictionary["Scandium_QAT"] as Autodesk.Windows.RibbonItemCollection; // Scandium QAT
					if (collection == null)
						collection = dictionary["AME_QAT"] as Autodesk.Windows.RibbonItemCollection; // AME QAT
				}
			}

			if (collection == null)
			{
				// A message box is shown only for an unrecognized root; load failures above are
				// only traced.
				MessageBox.Show(string.Format("RibbonItemCollection LoadQATItems(): Unknown object at root node in file {0}. The root object must be RibbonItemCollection.", ZalmeVik.Module.HostQATFilename));
				return null;
			}

			return collection;
		}

		public static QuickAccessStandardCommands IdStringToStandardCommand(string aValue)
		{
			// Unknown ids fall back to the enum's default value, which cannot be told apart from a
			// real command with that value; a null aValue throws.
			QuickAccessStandardCommands command = default(QuickAccessStandardCommands);
			// Removes every "ID_" occurrence, not just a prefix, and the name lookup is
			// case-sensitive.
			aValue = aValue.Replace("ID_", "");
			if (Array.IndexOf<string>(Enum.GetNames(typeof(Autodesk.Windows.ToolBars.QuickAccessStandardCommands)), aValue) != -1)
				command = (QuickAccessStandardCommands)Enum.Parse(typeof(Autodesk.Windows.ToolBars.QuickAccessStandardCommands), aValue);

			return command;
		}
	}
}
