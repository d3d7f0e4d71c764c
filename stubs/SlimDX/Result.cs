// Stand-in for SlimDX: the result code of a Direct3D call (ResultCode in SlimDX.Direct3D9 names the values).
namespace SlimDX
{
	public struct Result
	{
		public int Code;

		public Result(int code)
		{
			Code = code;
		}

		public static bool operator ==(Result a, Result b)
		{
			return a.Code == b.Code;
		}

		public static bool operator !=(Result a, Result b)
		{
			return a.Code != b.Code;
		}
	}
}
