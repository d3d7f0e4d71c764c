// Stand-in for SlimDX (Direct3D 9): effects. No shader is compiled or run; every parameter and
// technique name has a handle, and values set through a handle read back.
using System.Collections.Generic;
using System.IO;

namespace SlimDX.Direct3D9
{
	public class EffectHandle
	{
		internal string m_name;

		EffectHandle(string name)
		{
			m_name = name;
		}

		public static implicit operator EffectHandle(string name)
		{
			return new EffectHandle(name);
		}
	}

	public class Effect : ComObject
	{
		Dictionary<string, object> m_values = new Dictionary<string, object>();

		public EffectHandle Technique { get; set; }

		public static Effect FromStream(Device device, Stream stream, ShaderFlags flags)
		{
			return new Effect();
		}

		public static Effect FromMemory(Device device, byte[] memory, ShaderFlags flags)
		{
			return new Effect();
		}

		public EffectHandle GetParameter(EffectHandle parameter, string name)
		{
			return name;
		}

		/// <summary>
		/// A null handle (a missing parameter) is ignored.
		/// </summary>
		void Store(EffectHandle parameter, object value)
		{
			if (parameter != null)
			{
				m_values[parameter.m_name] = value;
			}
		}

		public void SetValue(EffectHandle parameter, bool value)
		{
			Store(parameter, value);
		}

		public void SetValue<T>(EffectHandle parameter, T value) where T : struct
		{
			Store(parameter, value);
		}

		public void SetValue<T>(EffectHandle parameter, T[] values) where T : struct
		{
			Store(parameter, values.Clone());
		}

		public void SetTexture(EffectHandle parameter, BaseTexture texture)
		{
			Store(parameter, texture);
		}

		public T GetValue<T>(EffectHandle parameter) where T : struct
		{
			object value;
			return parameter != null && m_values.TryGetValue(parameter.m_name, out value) ? (T)value : default(T);
		}

		/// <summary>
		/// Returns the number of passes, one.
		/// </summary>
		public int Begin(FX flags)
		{
			return 1;
		}

		public void BeginPass(int pass)
		{
		}

		public void EndPass()
		{
		}

		public void End()
		{
		}
	}
}
