// Stand-in for SlimDX (Direct3D 9): the Direct3D object. It reports one adapter whose device caps give
// shader model 3.0, and no multisampling beyond MultisampleType.None.
using System;

namespace SlimDX.Direct3D9
{
	public class Direct3D : ComObject
	{
		public AdapterCollection Adapters { get; private set; }

		public Direct3D()
		{
			Adapters = new AdapterCollection();
		}

		public Capabilities GetDeviceCaps(int adapter, DeviceType deviceType)
		{
			return new Capabilities();
		}

		/// <summary>
		/// Only MultisampleType.None is supported, with one quality level.
		/// </summary>
		public bool CheckDeviceMultisampleType(int adapter, DeviceType deviceType, Format format, bool windowed, MultisampleType multisampleType, out int qualityLevels)
		{
			bool ok = multisampleType == MultisampleType.None;
			qualityLevels = ok ? 1 : 0;
			return ok;
		}
	}

	public class AdapterCollection
	{
		public AdapterInformation DefaultAdapter { get; private set; }

		internal AdapterCollection()
		{
			DefaultAdapter = new AdapterInformation();
		}
	}

	public class AdapterInformation
	{
		public int Adapter
		{
			get { return 0; }
		}
	}

	public class Capabilities
	{
		public Version VertexShaderVersion
		{
			get { return new Version(3, 0); }
		}

		public Version PixelShaderVersion
		{
			get { return new Version(3, 0); }
		}
	}
}
