/*
 * Drives a light by replaying frame events onto a PEVmeLightState that holds a colour vector (C)
 * and a direction vector (D). The constructor creates that state and binds the C and D operators
 * to it. InitializeFrame sorts the events and resets the state, and NextFrame updates both vectors
 * before advancing the frame number.
 */
using PEPlugin.SDX;

namespace PEPlugin.Vme
{
	// IPEVmeLight - ライト
	public class PEVmeLight : PEVmeFrameEvent, IPEVmeLight
	{
		public IPEVmeObject Extern { get; set; }

		public bool Enable { get; set; }

		public string Name { get; set; }

		// state
		public PEVmeLightState LightState { get; set; }
		public IPEVmeLightState LS { get { return LightState; } }

		// override
		public override IPEVmeEventState State { get { return LightState; } }

		// color
		public IPEVmeVectorValueEventOperator C { get; set; }
		public IPEVmeVectorValueEventOperator Color { get { return C; } }

		// direction
		public IPEVmeVectorValueEventOperator D { get; set; }
		public IPEVmeVectorValueEventOperator Direction { get { return D; } }


		/// <summary>ライト状態オブジェクトへ変換 キャストエラー時 null</summary>
		public IPEVmeLightState ToLightState(IPEVmeEventState state) { return ToLS(state); }
		/// <summary>ライト状態オブジェクトへ変換 キャストエラー時 null</summary>
		public IPEVmeLightState ToLS(IPEVmeEventState state) { return state as IPEVmeLightState; }

		public PEVmeLight(IPEVme parent)
		{
			Name = "Light";
			Extern = parent;

			// init
			LightState = new PEVmeLightState();
			LightState.Extern = Extern;

			// Each lambda reads the matching vector from whatever state it is given, through an
			// as-cast to PEVmeLightState.
			C = new PEVmeVectorValueEventOperator(this, LightState.C, (state) => (state as PEVmeLightState).C);
			D = new PEVmeVectorValueEventOperator(this, LightState.D, (state) => (state as PEVmeLightState).D);

			Enable = true;
		}

		public override void InitializeFrame(int begin = 0)
		{
			// Sorting must come first, because RunEvent stops at the first later frame and so
			// needs frame order.
			SortFrame();
			base.InitializeFrame(begin); // 現在フレーム番号初期化 現在状態の フレーム番号初期化
			LightState.Clear(); // 現在状態を初期化
		}

		public override void NextFrame()
		{
			// 各値を更新
			((PEVmeVectorValue)LightState.C).Update();
			((PEVmeVectorValue)LightState.D).Update();

			base.NextFrame(); // 現在フレーム番号をインクリメント 現在状態 フレーム番号インクリメント
		}
	} // class PEVmeLight : PEVmeFrameEvent, IPEVmeLight

}
