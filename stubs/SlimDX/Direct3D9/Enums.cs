// Stand-in for SlimDX (Direct3D 9): the enumerations the editor names, with Direct3D's values.
using System;

namespace SlimDX.Direct3D9
{
	public enum DeviceType
	{
		Hardware = 1,
		Reference = 2,
		Software = 3,
	}

	[Flags]
	public enum CreateFlags
	{
		None = 0,
		SoftwareVertexProcessing = 0x20,
		HardwareVertexProcessing = 0x40,
		MixedVertexProcessing = 0x80,
	}
}
