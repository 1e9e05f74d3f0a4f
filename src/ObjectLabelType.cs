/*
 * uint flag set of label kinds with one bit each, from REGION = 1 to LOGISTICS = 0x20; for example
 * BUILDING | SHOP = 0x14.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	[Flags]
	public enum ObjectLabelType : uint
	{
		NONE = 0u,
		REGION = 1u,
		RESOURCE = 2u,
		BUILDING = 4u,
		HEADQUARTER = 8u,
		SHOP = 0x10u,
		LOGISTICS = 0x20u
	}
}
