// Stand-in for SlimDX: a locked rectangle of a texture, with a stream over its memory (rows of
// width x bytes-per-pixel bytes, one after another).
namespace SlimDX
{
	public class DataRectangle
	{
		public DataStream Data { get; private set; }

		internal DataRectangle(DataStream data)
		{
			Data = data;
		}
	}
}
