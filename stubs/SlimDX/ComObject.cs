// Stand-in for SlimDX: the base of the Direct3D object wrappers; Dispose only marks the object disposed.
using System;

namespace SlimDX
{
	public class ComObject : IDisposable
	{
		public bool Disposed { get; private set; }

		public virtual void Dispose()
		{
			Disposed = true;
		}
	}
}
