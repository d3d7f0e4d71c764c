using System;
using System.Drawing;
using System.IO;
using System.Text;
using SlimDX;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// Motions (job J6): VMD files, keyframe interpolation, posing a model.
	/// </summary>
	[Collection("Lib")]
	public class MotionTests
	{
		static VmdIplData Ipl(int x1, int y1, int x2, int y2)
		{
			return new VmdIplData { P1 = new Point(x1, y1), P2 = new Point(x2, y2) };
		}

		static void SameIpl(VmdIplData a, VmdIplData b)
		{
			Assert.Equal(a.P1, b.P1);
			Assert.Equal(a.P2, b.P2);
		}

		[Fact]
		public void VmdWrittenAndReadBackKeepsEveryKey()
		{
			var vmd = new Vmd();
			vmd.ModelName = "初音ミク";
			for (int i = 0; i < 2; i++)
			{
				var m = new VmdMotion();
				m.Name = i == 0 ? "センター" : "左ひじ";
				m.FrameIndex = 30 * i;
				m.Position = new Vector3(1, 2 + i, 3);
				m.Rotate = new Quaternion(0.5f, 0.5f, -0.5f, 0.5f);
				m.IPL.MoveX = Ipl(10, 20, 30, 40);
				m.IPL.MoveY = Ipl(11, 21, 31, 41);
				m.IPL.MoveZ = Ipl(12, 22, 32, 42);
				m.IPL.Rotate = Ipl(127, 0, 0, 127);
				vmd.MotionList.Add(m);
			}
			vmd.SkinList.Add(new VmdSkin { Name = "まばたき", FrameIndex = 5, Value = 0.75f });
			var cam = new VmdCamera { FrameIndex = 7, Distance = -45, Position = new Vector3(0, 10, 1), Rotate = new Vector3(0.1f, 0.2f, 0.3f), Angle = 30, Pers = 1 };
			cam.IPL.MoveX = Ipl(1, 2, 3, 4);
			cam.IPL.MoveY = Ipl(5, 6, 7, 8);
			cam.IPL.MoveZ = Ipl(9, 10, 11, 12);
			cam.IPL.Rotate = Ipl(13, 14, 15, 16);
			cam.IPL.Distance = Ipl(17, 18, 19, 20);
			cam.IPL.Angle = Ipl(21, 22, 23, 24);
			vmd.CameraList.Add(cam);
			vmd.LightList.Add(new VmdLight { FrameIndex = 9, Color = new Vector3(0.6f, 0.5f, 0.4f), Direction = new Vector3(-0.5f, -1, 0.5f) });
			vmd.SelfShadowList.Add(new VmdSelfShadow { FrameIndex = 11, Mode = 2, Distance = 0.05f });

			byte[] bytes = vmd.ToBytes();
			// The published layout: header 30 + model name 20, then each section's count and
			// records of 111, 23, 61, 28 and 9 bytes.
			Assert.Equal(50 + 4 + 2 * 111 + 4 + 23 + 4 + 61 + 4 + 28 + 4 + 9, bytes.Length);
			Assert.Equal("Vocaloid Motion Data 0002\0", Encoding.ASCII.GetString(bytes, 0, 26));
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, bytes);
			var read = new Vmd();
			read.FromFile(path);
			File.Delete(path);

			Assert.Equal(vmd.ModelName, read.ModelName);
			Assert.Equal(2, read.MotionList.Count);
			for (int i = 0; i < 2; i++)
			{
				VmdMotion a = vmd.MotionList[i], b = read.MotionList[i];
				Assert.Equal(a.Name, b.Name);
				Assert.Equal(a.FrameIndex, b.FrameIndex);
				Assert.Equal(a.Position, b.Position);
				Assert.Equal(a.Rotate, b.Rotate);
				SameIpl(a.IPL.MoveX, b.IPL.MoveX);
				SameIpl(a.IPL.MoveY, b.IPL.MoveY);
				SameIpl(a.IPL.MoveZ, b.IPL.MoveZ);
				SameIpl(a.IPL.Rotate, b.IPL.Rotate);
			}
			VmdSkin s = read.SkinList[0];
			Assert.Equal("まばたき", s.Name);
			Assert.Equal(5, s.FrameIndex);
			Assert.Equal(0.75f, s.Value);
			VmdCamera c = read.CameraList[0];
			Assert.Equal(7, c.FrameIndex);
			Assert.Equal(-45f, c.Distance);
			Assert.Equal(cam.Position, c.Position);
			Assert.Equal(cam.Rotate, c.Rotate);
			Assert.Equal(30, c.Angle);
			Assert.Equal(1, c.Pers);
			SameIpl(cam.IPL.MoveX, c.IPL.MoveX);
			SameIpl(cam.IPL.MoveY, c.IPL.MoveY);
			SameIpl(cam.IPL.MoveZ, c.IPL.MoveZ);
			SameIpl(cam.IPL.Rotate, c.IPL.Rotate);
			SameIpl(cam.IPL.Distance, c.IPL.Distance);
			SameIpl(cam.IPL.Angle, c.IPL.Angle);
			VmdLight l = read.LightList[0];
			Assert.Equal(9, l.FrameIndex);
			Assert.Equal(vmd.LightList[0].Color, l.Color);
			Assert.Equal(vmd.LightList[0].Direction, l.Direction);
			VmdSelfShadow ss = read.SelfShadowList[0];
			Assert.Equal(11, ss.FrameIndex);
			Assert.Equal(2, ss.Mode);
			Assert.Equal(0.05f, ss.Distance);
		}
	}
}
