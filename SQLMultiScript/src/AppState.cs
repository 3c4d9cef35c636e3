using System;

/// <summary>
/// The application-wide settings object that Program.ApplicationSettings creates on first use and
/// hands out. No setting is read through it yet; window layout, splitters and the last folder are
/// kept by Program itself.
/// </summary>
internal sealed class AppState
{
}
