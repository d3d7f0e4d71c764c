/*
 * Carries the chosen device type, vertex processing flags, effect mode and ex bridge switch,
 * together with the hardware shader versions. AutoFlag true means no explicit choice was made.
 */
using System;
using SlimDX.Direct3D9;

namespace PMDEditor
{
	public class DeviceInitializeParameter
	{
		public bool AutoFlag;
		public DeviceType DeviceType;
		public CreateFlags CreateFlags;
		public PmxModelEf.EffectModeType EffectMode;
		public Version VShaderVersion;
		public Version PShaderVersion;
		public bool EnableExBridge;

		public DeviceInitializeParameter()
		{
			this.AutoFlag = true;
			this.EffectMode = PmxModelEf.EffectModeType.NonEffect;
			// Queries adapter 0, so the shared Direct3D object must exist before any instance is
			// built.
			Capabilities caps = SDXLib.D3DManager.Direct3DObject.GetDeviceCaps(0, DeviceType.Hardware);
			this.VShaderVersion = caps.VertexShaderVersion;
			this.PShaderVersion = caps.PixelShaderVersion;
			this.EnableExBridge = false;
		}

		public DeviceInitializeParameter(DeviceType deviceType, CreateFlags flags, PmxModelEf.EffectModeType mode)
			:this()
		{
			this.AutoFlag = false;
			this.DeviceType = deviceType;
			this.CreateFlags = flags;
			this.EffectMode = mode;
		}
	}
}
