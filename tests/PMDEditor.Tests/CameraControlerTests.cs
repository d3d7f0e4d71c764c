/*
 * Checks that a right-button drag on a 320x240 view turns the camera of a new D3DManager about the
 * vertical axis; the camera position and the device's view transform are both read back after one
 * move.
 */
using System.Drawing;
using System.Windows.Forms;
using SDXLib;
using SlimDX;
using SlimDX.Direct3D9;
using Xunit;

namespace PMDEditor.Tests
{
	[Collection("Lib")]
	public class CameraControlerTests
	{
		[Fact]
		public void RightDragOrbitsTheCameraAboutTheWorldYAxisOneDegreeAPixel()
		{
			var view = new SingleBufferedPictureBox { Size = new Size(320, 240) };
			var manager = new D3DManager(view);
			var cc = new CameraControler(manager, true, view);

			cc.MouseDown(view, new MouseEventArgs(MouseButtons.Right, 1, 100, 100, 0));
			// Only x changes, by 90 pixels from 100 to 190, which at one degree a pixel is the
			// quarter turn the asserts expect.
			cc.MouseMove(view, new MouseEventArgs(MouseButtons.Right, 0, 190, 100, 0));

			// (0,0,-10) yawed 90 degrees is (-10,0,0); the device's view matrix now puts the target 10 ahead.
			Vector3 p = manager.Camera.CameraPosition;
			Assert.Equal(-10f, p.X, 4);
			Assert.Equal(0f, p.Z, 4);
			Vector3 t = Vector3.TransformCoordinate(Vector3.Zero, manager.Direct3DDevice.GetTransform(TransformState.View));
			Assert.Equal(0f, t.X, 4);
			Assert.Equal(10f, t.Z, 4);
			manager.Dispose();
			view.Dispose();
		}
	}
}
