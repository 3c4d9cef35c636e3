/*
 * A base class for results panel tests. Each instance makes an Engine on its own temp database
 * file, puts it and an empty Project into Program's private static fields, and shows a
 * ResultsPanel filling a 1000 by 700 form. Dispose disposes the form and engine, resets the
 * statics to null and deletes the file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ZalriLio.SQLMultiScript.Engine;

/// <summary>
/// A results panel on a shown form, with Program.Engine (on a temp file) and
/// Program.CurrentProject set up as Program.Main sets them.
/// </summary>
public abstract class ResultsPanelFixture : IDisposable
{
	private readonly string m_TempFile = Path.Combine(Path.GetTempPath(), "ResultsPanelTests-" + Guid.NewGuid() + ".db3");
	protected readonly Engine m_Engine;
	private readonly Form m_Form = new Form { Size = new Size(1000, 700) };
	/// <summary>
	/// private protected lets derived test classes in this assembly reach the panel.
	/// </summary>
	private protected readonly ResultsPanel m_Panel = new ResultsPanel();

	protected ResultsPanelFixture()
	{
		m_Engine = new Engine(m_TempFile);
		SetStatic("m_Engine", m_Engine);
		SetStatic("m_CurrentProject", new Project());
		m_Panel.Dock = DockStyle.Fill;
		m_Form.Controls.Add(m_Panel);
		m_Form.Show();
		Application.DoEvents();
	}

	public void Dispose()
	{
		m_Form.Dispose();
		m_Engine.Dispose();
		SetStatic("m_Engine", null);
		SetStatic("m_CurrentProject", null);
		File.Delete(m_TempFile);
	}

	private static void SetStatic(string name, object value)
	{
		typeof(Program).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
	}

	protected T Field<T>(string name)
	{
		// Reads a non-public ResultsPanel field by name for the derived tests.
		return (T) typeof(ResultsPanel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Panel);
	}
}
