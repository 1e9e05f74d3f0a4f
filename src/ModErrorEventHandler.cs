/*
 * Delegate that reports a mod failure with the mod instance, its path and the exception.
 */
using System;

namespace ProjectAutomata
{
	public delegate void ModErrorEventHandler(ModInstance mod, string modPath, Exception e);
}
