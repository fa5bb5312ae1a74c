/*
 * Declares a sealed internal class implementing IPluginCustomRegion, IPlugin and IDisposable, with
 * a parameterless constructor.
 */
using System;
using TalviMex.Control;
using TalviMex.Manager;

internal sealed class CustomRegionPlugin : IPluginCustomRegion, IPlugin, IDisposable
{
	/// <summary>
	/// Takes no arguments and does no setup.
	/// </summary>
	public CustomRegionPlugin()
	{
	}
}
