using System;
using System.Windows.Forms;
using System.Reflection;

/// <summary>
/// Helpers that read attributes of the executing assembly and show error boxes.
/// </summary>
internal class AssemblyInfo
{
	public AssemblyInfo() {}

	public static void ShowMessage(string message, string title)
	{
		MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
	}

	/// <summary>
	/// Throws if the assembly has no AssemblyCopyrightAttribute, since element 0 is read without a
	/// length check.
	/// </summary>
	public static string AssemblyCopyright
	{  
		get 
		{
			// Get all Copyright attributes on this assembly
			object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false); 

			// Use the first Copyright attribute.
			AssemblyCopyrightAttribute attribute = attributes[0] as AssemblyCopyrightAttribute;
			return attribute.Copyright;
		} 
	}

	/// <summary>
	/// Throws if no AssemblyTitleAttribute is present, since element 0 is read without a length
	/// check.
	/// </summary>
	public static string GetTitle()
	{  
		// Get all Title attributes on this assembly
		object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false); 

		// Use the first Title attribute.
		AssemblyTitleAttribute attribute = attributes[0] as AssemblyTitleAttribute;
		return attribute.Title;
	}

	public static Version AssemblyVersion
	{
		get
		{
			return Assembly.GetExecutingAssembly().GetName().Version;
		}
	}
}
