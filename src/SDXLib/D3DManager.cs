/*
 * Creates and owns a Direct3D 9 device for a Windows Forms control and drives its frame loop,
 * cameras, two default lights, ambient colour, alpha blending and optional extra swap chains for
 * more views. The constructor tries device types and vertex-processing flags until one works, then
 * SetDefaultState builds cameras, lights and render states and hooks the control's Resize. Render
 * clears, raises Draw between BeginScene and EndScene, and presents to the main window or a swap
 * chain's view. If Present fails, it goes to ResetDevice and Reset, which raise ResetUnload and
 * ResetLoad around the device reset, rebuild the swap chains, restore the camera projection and
 * reapply render state.
 */
using System;
using SlimDX;
using SlimDX.Direct3D9;
using System.Windows.Forms;
using System.Drawing;

namespace SDXLib
{
	//
	// Direct3Dを制御する（デバイス自動生成、カメラ、光源）
	//
	public sealed class D3DManager : IDisposable
	{
		/// <summary>
		/// リセット退避用変数
		/// </summary>
		public struct ResetStoreParameter
		{
			/// <summary>
			/// Holds the camera's vertical field of view and near and far planes across a device
			/// reset, so Reset can restore the projection afterwards.
			/// </summary>
			public float FieldOfViewY_Degree ;
			public float FieldOfZNear ;
			public float FieldOfZFar ;
			/// <summary>
			/// Called by Reset before the device is reset; Restore after the reset pushes these
			/// values back through SetProjection.
			/// </summary>
			public void Store (Camera c)
			{
				FieldOfViewY_Degree = c.FOV ;
				FieldOfZNear = c.ZNearPlane ;
				FieldOfZFar = c.ZFarPlane ;
			}
			public void Restore (Camera c)
			{
				c.SetProjection (FieldOfViewY_Degree, FieldOfZNear, FieldOfZFar) ;
			}
		}
        
		/// <summary>
		/// One Direct3D object is shared by every manager; the getter creates it on first use and
		/// ReleaseDirect3DObject disposes it.
		/// </summary>
		static public Direct3D m_d3dObject;
		public static Direct3D Direct3DObject
		{
			get { if (m_d3dObject == null) { m_d3dObject = new Direct3D(); } return m_d3dObject; }
			set { m_d3dObject = value; }
		}
        
		/// <summary>
		/// InitializeDevice sets this to the exception message when creating a device fails and
		/// clears it on success.
		/// </summary>
		public string DeviceCreateErrorMessage = "";
		public Device Direct3DDevice{ get; set; }
		public PresentParameters PresentParameters { get; set; }
		public DeviceType DeviceType { get; set; }
		public CreateFlags CreateFlags { get; set; }
		public Control Form{ get { return m_form ; } }
		public TextureManager TextureManager{ get; set; }
        
		public bool EnableBackColor = true ;
		public Color BackColor = Color.Black ;
		public bool AutoCameraUpdate = true ;
		public bool EnableRender = true ;
		/// <summary>
		/// Set while Render runs so a nested call returns at once; for example, Render →
		/// ResetDevice → Reset → Render does not draw a second frame inside the first.
		/// </summary>
		public bool m_renderingFlag;
		public Control m_form;
		public Color m_ambient = Color.DarkGray;
		public bool m_zenable = true ;
		/// <summary>
		/// Filled by Reset from the current camera before the device reset and used to restore it
		/// afterwards.
		/// </summary>
		public D3DManager.ResetStoreParameter m_store;
        
		public Camera[] m_camera;
		/// <summary>
		/// Index of the swap chain Render() draws to; -1 means the main control.
		/// </summary>
		public int m_multiRenderTarget;
		public int m_currentCamera;
		public Light m_light, m_light2;
		public bool m_enableLight = false, m_enableLight2 = false;

		/// <summary>
		/// デバイスロス／リセットで破棄する前に呼ばれます
		/// </summary>
		public event EventHandler ResetUnload = delegate { };
        
		/// <summary>
		/// デバイスロス／リセットで再構築した後に呼ばれます
		/// </summary>
		public event EventHandler ResetLoad = delegate { };
        
		/// <summary>
		/// 画面サイズが変更されたら呼ばれます
		/// </summary>
		public event EventHandler DeviceResize = delegate { };

		/// <summary>
		/// デバイスが消失したら呼ばれます
		/// </summary>
		public event EventHandler DeviceLost = delegate { };

		/// <summary>
		/// 払いされた例外を通知します
		/// </summary>
		public event EventHandler<RenderExceptionEventArgs> RenderExceptionEvent = delegate { };
		/// <summary>
		/// Carries the exception that Render caught, to RenderExceptionEvent handlers.
		/// </summary>
		public class RenderExceptionEventArgs : EventArgs
		{
			public Exception Ex = new Exception();
			public RenderExceptionEventArgs() { }
			public RenderExceptionEventArgs(Exception ex) { Ex = ex; }
		}

		/// <summary>
		/// 描画時のイベント
		/// 描画を行うために必要なイベントは、Draw<Render>BeginRender<EndRenderの順で
		/// 呼びだされます
		/// </summary>
		public event EventHandler Draw = delegate { };
		/// <summary>
		/// BeginRender and EndRender receive the target index that Render was called with, where -1
		/// means the main control.
		/// </summary>
		public event EventHandler<RenderEventArgs> BeginRender = delegate { };
		public event EventHandler<RenderEventArgs> EndRender = delegate { };
		public class RenderEventArgs : EventArgs
		{
			public int Target { get; set; }
			public RenderEventArgs(int target) { Target = target; }
		}

		/// <summary>
		/// 複数画面描画ハンドラー
		/// </summary>
		public D3DManager.SwapChainData[] SwapChains { get; set; }

		/// <summary>
		/// 複数画面描画モード
		/// </summary>
		public bool IsMultiRender { get; set; }

		/// <summary>
		/// 複数描画対象のデバイス
		/// -1ならconstrolで指定したアウトプットターゲット
		/// </summary>
		public int MultiRenderTarget
		{
			get { return m_multiRenderTarget; }
			set
			{
				// The change event fires only when the value really changes, so assigning the same
				// index raises nothing.
				if (m_multiRenderTarget == value) { return; }
				m_multiRenderTarget = value ;
				if (MultiRenderTargetChanged != null) { MultiRenderTargetChanged(this, EventArgs.Empty); }
			}
		}

		/// <summary>
		/// 巻数描画対象デバイスを変更したら呼びだされます
		/// </summary>
		public event EventHandler MultiRenderTargetChanged;

		/// <summary>
		/// 1画面描画かどうか（メインのデバイスを含む）
		/// </summary>
		public int RenderCount
		{
			// Counts the main device plus one per swap chain in multi mode; with two extra views
			// this gives 3.
			get { int ret = 1 ; if (IsMultiRender) { ret += SwapChains.Length ; } return ret ; }
		}

		/// <summary>
		/// 自動リサイズ処理を停止します。
		/// 総画面表示などでリサイズ処理が重なるとフリーズすることがあるので、
		/// それを回避するためです。
		/// 回避専用フラグなので、このフラグを設定しても一切リサイズされなくなります。
		/// </summary>
		public bool ResizeSkip { get; set; }

		/// <summary>
		/// リサイズイベントを再実行させます
		/// </summary>
		public void OnResizeEvent ()
		{
			// Runs the same path as a control resize: new back buffer sizes, Reset, then
			// DeviceResize, unless ResizeSkip is set.
			Event_FormResize(this, EventArgs.Empty);
		}
        
		/// <summary>
		/// ターゲットによってバッファサイズが異なることがあるため、その取得
		/// さすがに、色やデプスは違いがないだろうと仮定している
		/// </summary>
		public PresentParameters RenderTargetParameters
		{
			get
			{
				// Swap chain parameters are used only in multi mode with a valid index; otherwise
				// the main device's parameters are returned.
				if ((IsMultiRender == false) || (MultiRenderTarget < 0)) { return PresentParameters; }
				return SwapChains[MultiRenderTarget].PresentParameters;
			}
		}
        
		public bool ZBufferEnable
		{
			get { return m_zenable; }
			set
			{
				this.m_zenable = value;
				// The value is stored even without a device, so SetDefaultState and later resets
				// can apply it.
				if (Direct3DDevice != null) { Direct3DDevice.SetRenderState(RenderState.ZEnable, m_zenable); }
			}
		}
		/// <summary>
		/// Each get builds a new object: windowed, discard swap effect, 16-bit auto depth buffer
		/// and immediate presentation without waiting for vertical sync.
		/// </summary>
		public static PresentParameters DefaultParameter
		{
			get
			{
				PresentParameters result = new PresentParameters ();
				result.Windowed = true;
				result.SwapEffect = SwapEffect.Discard;
				result.EnableAutoDepthStencil = true;
				result.AutoDepthStencilFormat = Format.D16;
				result.PresentationInterval = PresentInterval.Immediate;
				return result;
			}
		}

		/// <summary>
		/// カメラを切り替える
		/// </summary>
		public Camera Camera
		{
			// Returns null when CurrentCamera is outside the camera array, because GetCamera
			// returns null.
			get { return GetCamera(CurrentCamera); }
		}

		/// <summary>
		/// 指定インデックスのカメラを参照します
		/// このメソッドの戻り値のメンバを操作した場合、
		/// CurrentCameraを再設定したりUpdateProjection/UpdateViewしないと反映されません
		/// </summary>
		public Camera GetCamera(int ix)
		{
			if ((0 <= ix) && (ix < m_camera.Length)) { return m_camera[ix]; }
			return null;
		}

		/// <summary>
		/// カメラ総数
		/// </summary>
		public int CameraCount
		{
			get
			{
				// Gives -1 before SetDefaultState has created the camera array.
				if (m_camera == null) { return -1; }
				return m_camera.Length;
			}
			set
			{
				// Growing keeps the existing cameras and creates new ones for the added slots. For
				// example, going from 1 to 3 keeps camera 0 and adds cameras 1 and 2. Shrinking
				// keeps only the first value entries.
				if (m_camera.Length == value) { return; }
				Camera[] tmp = new Camera[value];
				int toCopy = Math.Min(tmp.Length, m_camera.Length);
				for(int i=0; i<toCopy; ++i) { tmp[i] = m_camera[i]; }
				for(int i=toCopy; i<tmp.Length; ++i) { tmp[i] = new Camera(this); }
				m_camera = tmp;
			}
		}

		/// <summary>
		/// 現在選択されているカメラインデックス
		/// </summary>
		public int CurrentCamera
		{
			get { return m_currentCamera; }
			set { m_currentCamera = value; }
		}

		/// <summary>
		/// デフォルト光源0を設定します
		/// </summary>
		public Light Light
		{
			get { return Direct3DDevice.GetLight(0); }
			// The getter reads light 0 back from the device. m_light keeps the last value so
			// Event_DeviceReset can set it again after a reset.
			set { m_light = value ; Direct3DDevice.SetLight(0, m_light); }
		}
		/// <summary>
		/// Reads light 0 from the device, changes its diffuse colour and writes it back;
		/// SetLightDirection works the same way with the direction.
		/// </summary>
		public void SetLightColor (Color4 col)
		{
			Light l = this.Light ;
			l.Diffuse = col ;
			this.Light = l ;
		}
		public Color4 GetLightColor ()
		{
			return this.Light.Diffuse ;
		}
		public void SetLightDirection (Vector3 dir)
		{
			Light l = this.Light ;
			l.Direction = dir ;
			this.Light = l ;
		}
		public Vector3 GetLightDirection ()
		{
			return this.Light.Direction ;
		}

		/// <summary>
		/// デフォルト光源1を設定します
		/// </summary>
		public Light Light2
		{
			get { return Direct3DDevice.GetLight(1); }
			set { m_light2 = value ; Direct3DDevice.SetLight(1, m_light2); }
		}

		/// <summary>
		/// Stores the flag and enables slot 0 on the device. Both this property and EnableLight2
		/// need a device to exist.
		/// </summary>
		public bool EnableLight
		{
			get { return m_enableLight; }
			set { m_enableLight = value ; Direct3DDevice.EnableLight(0, m_enableLight); }
		}
		public bool EnableLight2
		{
			get { return m_enableLight2; }
			set { m_enableLight2 = value ; Direct3DDevice.EnableLight(1, m_enableLight2); }
		}

		/// <summary>
		/// 背景色／環境光
		/// </summary>
		public Color Ambient
		{
			get { return m_ambient; }
			set
			{
				m_ambient = value;
				// Device render states take the colour as a packed ARGB integer.
				if (Direct3DDevice != null) { Direct3DDevice.SetRenderState(RenderState.Ambient, m_ambient.ToArgb()); }
			}
		}

		/// <summary>
		/// デフォルトコンストラクタ
		/// 内部的に使用する
		/// </summary>
		public D3DManager()
		{
			// Starts with the main control as the render target before any swap chains exist.
			MultiRenderTarget = -1 ;
		}
		/// <summary>
		/// Formに対して、D3Dを描画するように初期化
		/// </summary>
		/// <param name="form">Form</param>
		public D3DManager(Control form) :
			this(form, DefaultParameter)
		{
		}
		/// <summary>
		/// Formに対して、D3Dを描画するように初期化
		/// デバイスの作成、表示制御、光源制御、カメラの作成を行う
		/// </summary>
		/// <param name="form">Form</param>
		/// <param name="pp">パラメータ</param>
		public D3DManager(Control form, PresentParameters pp) :
			this()
		{
			bool ret = false;
			// Tries the combinations in order, hardware devices first and hardware vertex
			// processing first, for up to nine attempts; the first combination that succeeds is
			// kept.
			DeviceType[] types = new DeviceType[] {DeviceType.Hardware,
									  DeviceType.Reference,
									  DeviceType.Software};
			CreateFlags[] addFlags = new CreateFlags[] {CreateFlags.HardwareVertexProcessing | CreateFlags.FpuPreserve,
									  CreateFlags.MixedVertexProcessing | CreateFlags.FpuPreserve, 
									  CreateFlags.SoftwareVertexProcessing | CreateFlags.FpuPreserve};
			int typeMax = types.Length, flagMax = addFlags.Length;
			for (int i = 0; i < typeMax; i++)
			{
				for (int j = 0; j < flagMax; j++)
				{
					ret = InitializeDevice(form, types[i], addFlags[j], pp);
					// Setting i to typeMax also ends the outer loop after the break leaves the
					// inner one.
					if (ret == true) { i = typeMax; break; }//うまく作れたのでループを出る
				}
			}
			// SetDefaultState needs a device, so it runs only after a device has been created.
			if (ret == false) { throw new Exception("デバイスの作成に失敗しました"); }
			SetDefaultState();
		}

		public bool InitializeDevice(Control form, DeviceType deviceType, CreateFlags createFlags, PresentParameters pp)
		{
			bool ret = false;
			try
			{
				// The back buffer is sized to the control's client area, so the parameters the
				// caller passed get these sizes.
				pp.BackBufferWidth = form.ClientRectangle.Width ;
				pp.BackBufferHeight = form.ClientRectangle.Height ;
				Direct3DDevice = new Device(Direct3DObject, 0, deviceType, form.Handle, createFlags, pp);
				PresentParameters = pp;
				DeviceType = deviceType;
				CreateFlags = createFlags;
				m_form = form;
				DeviceCreateErrorMessage = "";
				ret = true;
			}
			catch(Exception ex)
			{
				// Failure is reported by returning false, which lets the constructor move on to
				// the next type and flag pair.
				DeviceCreateErrorMessage = ex.Message ;
				ret = false;
			}
			return ret;
		}
        
		public void SetDefaultState()
		{
			// カメラの作成
			m_camera = new Camera[0];
			// Starting from an empty array, the CameraCount setter creates exactly one camera.
			CameraCount = 1 ;
			// 背景色
			Ambient = System.Drawing.Color.DarkGray;
			ZBufferEnable = true ;
			// テクスチャ管理
			TextureManager = new TextureManager(this);
			// スペキュラをオン
			Direct3DDevice.SetRenderState(RenderState.SpecularEnable, true);
			// 光を作成
			EnableDefaultLight(true);
			// 不透明処理を登録
			EnableAlpha();
			// サイズ変更時にリサイズイベントを実行するようにする
			m_form.MinimumSize = new Size(80, 60) ;
			// Removing the handler first stops a second call from subscribing it twice; only one
			// handler stays attached.
			try { m_form.Resize -= Event_FormResize; } catch {}
			m_form.Resize += Event_FormResize;
		}
        
		/// <summary>
		/// 画面サイズを変更したときに呼ばれます
		/// </summary>
		public void Event_FormResize(object sender, EventArgs e)
		{
			// ResizeSkip turns off all automatic resizing, including Reset and the DeviceResize
			// event.
			if (ResizeSkip) { return; }
			try
			{
				PresentParameters.BackBufferWidth = m_form.ClientRectangle.Width;
				PresentParameters.BackBufferHeight = m_form.ClientRectangle.Height;
				if (IsMultiRender)
				{
					// Only updates the swap chains' stored sizes; the Reset below rebuilds them
					// with those sizes.
					for (int i = 0; i < SwapChains.Length; ++i) { SwapChains[i].UpdateParameters_ViewSize(); }
				}
				// Any exception from Reset or the DeviceResize handlers is swallowed here, so a
				// failed resize leaves the old state in place.
				Reset();
				if (DeviceResize != null) { DeviceResize(sender, (EventArgs)e); }
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// デバイスをリセットしたときに呼ばれるイベント
		/// </summary>
		public void Event_DeviceReset (object sender, EventArgs e)
		{
			// api設定
			this.Camera.UpdateProjection();
			// A device reset sets render states and lights back to their defaults, so the stored
			// values are pushed again through their setters; assigning Ambient to itself does
			// exactly that.
			this.Camera.UpdateView();
			var d = this.Direct3DDevice;
			Ambient = Ambient ;
			Light = m_light ;
			EnableLight = m_enableLight ;
			Light2 = m_light2 ;
			EnableLight2 = m_enableLight2 ;
			d.SetRenderState (RenderState.SpecularEnable, true) ;
			EnableAlpha ();
		}

		/// <summary>
		/// 光源を使用するかどうか
		/// </summary>
		/// <param name="flag">true:光源使用／false:指向性</param>
		public void EnableDefaultLight(bool flag)
		{
			// Without a device there is nothing to set, so it returns without storing a light.
			if (Direct3DDevice == null) { return; }
			Light l = new Light() ;
			l.Type = LightType.Directional;
			l.Diffuse = System.Drawing.Color.DarkGray ;
			// A directional light pointing straight down along -Y.
			l.Direction = new Vector3(0.0f, -1.0f, 0.0f);
			this.Light = l ;
			// Both slots get the same light, but only slot 0 is switched by flag; the enable state
			// of slot 1 stays as it was.
			this.Light2 = l ;
			this.EnableLight = flag ;
		}

		/// <summary>
		/// 透過色設定
		/// </summary>
		public void EnableAlpha()
		{
			// Sets standard alpha blending, where result = source × alpha + destination × (1 −
			// alpha), and takes the diffuse colour from the material.
			Direct3DDevice.SetRenderState(RenderState.AlphaBlendEnable, true);
			// うがー モデルによってレンジが違うのかあ？
			// http://www.gamedev.net/community/forums/topic.asp?topic_id=477659
			Direct3DDevice.SetRenderState<Blend>(RenderState.SourceBlend, Blend.SourceAlpha);
			Direct3DDevice.SetRenderState<Blend>(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
			Direct3DDevice.SetRenderState<ColorSource>(RenderState.DiffuseMaterialSource, ColorSource.Material);
		}

		/// <summary>
		/// 描画
		/// </summary>
		public void Render()
		{
			Render(MultiRenderTarget);
		}
		/// <summary>
		/// target is a swap chain index in multi mode; -1 or an index out of range draws to the
		/// main control.
		/// </summary>
		public void Render(int target)
		{
			Device d = Direct3DDevice;
			
			// Returns without drawing when there is no device, rendering is turned off, a render
			// is already running, or the control is hidden.
			if ((d == null) || (EnableRender == false) || m_renderingFlag) { return; }

			if (m_form.Visible == false) { return; }

			try
			{
				m_renderingFlag = true;

				if (BeginRender != null) { BeginRender(this, new RenderEventArgs(target)); }

				Control renderTarget = null;
				Surface saveTarget = null;
				Surface saveStencil = null;
				Surface renderTargetBuf = null;
				bool isChange = false;
				// Redirects drawing to the swap chain by saving the device's current colour and
				// depth surfaces, then setting the chain's back buffer and its own depth buffer.
				if (IsMultiRender && (0 <= target) && (target < SwapChains.Length))
				{
					saveTarget = d.GetRenderTarget(0);
					saveStencil = d.DepthStencilSurface;
					renderTargetBuf = SwapChains[target].BackBuffer;
					d.SetRenderTarget(0, renderTargetBuf);
					d.DepthStencilSurface = SwapChains[target].Stencil;
					renderTarget = SwapChains[target].View;
					isChange = true;
				}

				try
				{
					if (AutoCameraUpdate)
					{
						this.Camera.UpdateProjection();
						this.Camera.UpdateView();
					}

					ClearFlags type = ClearFlags.None;
					if (EnableBackColor) { type |= ClearFlags.Target ; }
					if (ZBufferEnable) { type |= ClearFlags.ZBuffer ; }
					// Clears only when at least one flag is set, with depth 1.0 and stencil 0.
					if (type > 0) { Direct3DDevice.Clear(type, BackColor, 1.0f, 0); }
					d.BeginScene(); 
					if (Draw != null) { Draw(this, EventArgs.Empty); } 
					d.EndScene();
					Result res = ResultCode.Success;
					try
					{
						if (isChange)
						{
							// Setting render target 0 sizes the viewport to the swap chain's back
							// buffer, so the whole buffer is stretched into the view's client
							// rectangle.
							Rectangle fromRect = new Rectangle(0, 0, d.Viewport.Width, d.Viewport.Height);
							Rectangle toRect = renderTarget.ClientRectangle;
							res = SwapChains[target].SwapChain.Present(Present.None, fromRect, toRect, renderTarget.Handle) ;
						}
						else
						{
							res = d.Present();
						}
					}
					catch
					{
						res = ResultCode.Failure;
					}

					// A failed or throwing Present is treated as a possible device loss and handed
					// to ResetDevice.
					if (res != ResultCode.Success) { ResetDevice(); }
				}
				finally
				{
					// Puts back the saved colour and depth surfaces and disposes the surface
					// references taken above, even when drawing throws.
					if (isChange)
					{
						d.SetRenderTarget(0, saveTarget);
						d.DepthStencilSurface = saveStencil;

						if (renderTargetBuf != null)
						{
							renderTargetBuf.Dispose();
							renderTargetBuf = null;
						}
						if (saveTarget != null)
						{
							saveTarget.Dispose();
							saveTarget = null;
						}
						if (saveStencil != null)
						{
							saveStencil.Dispose();
							saveStencil = null;
						}
					}
				}

				// EndRender is skipped when drawing throws; the exception goes to
				// RenderExceptionEvent instead of to the caller.
				if (EndRender != null) { EndRender(this, new RenderEventArgs(target)); }
			}
			catch (Exception ex)
			{
				if (RenderExceptionEvent != null)
				{
					RenderExceptionEventArgs arg = new RenderExceptionEventArgs(ex);
					RenderExceptionEvent(this, arg);
				}
			}
			finally { m_renderingFlag = false; }

		}

		public void ResetDevice()
		{
			// Only two results are handled: DeviceLost waits and notifies listeners,
			// DeviceNotReset resets now; any other result does nothing.
			Result res = Direct3DDevice.TestCooperativeLevel();
			if (res == ResultCode.DeviceLost)
			{
				// A lost device can't be reset yet, so listeners are told and Render will try
				// again on a later frame.
				System.Threading.Thread.Sleep(10);//なにか音に反応するみたい
				if (this.DeviceLost == null) { return; }
				this.DeviceLost(this, EventArgs.Empty);
			}
			else if (res == ResultCode.DeviceNotReset)
			{
				Reset();
			}
		}

		/// <summary>
		/// デバイスをリセットします
		/// デバイスの初期化と、IDirect3DDev9::Resetが呼ばれることに
		/// 依存するリソースの作成と作成し直しを行う
		/// 適正なタイミングで呼ばないと、エラーの制御ができない
		/// </summary>
		public void Reset()
		{
			if (IsMultiRender)
			{
				// Slot 0 holds the main device's parameters and slots 1..n the swap chains', in
				// the same order as SwapChains, which Reset(PresentParameters[]) relies on.
				PresentParameters[] pplist = new PresentParameters[SwapChains.Length + 1];
				pplist[0] = PresentParameters;
				for(int i=0; i<SwapChains.Length; ++i) { pplist[i+1] = SwapChains[i].PresentParameters; }
				Reset(pplist);
			}
			else
			{
				Reset(PresentParameters);
			}
		}
		public void Reset (PresentParameters pp)
		{
			Reset(new PresentParameters[] { pp });
		}
		public void Reset(PresentParameters[] pp)
		{
			try
			{
				// Listeners free device-dependent resources here, before the device reset.
				if (ResetUnload != null) { ResetUnload(this, EventArgs.Empty); }
				
				// デバイスリセット時にLOSTしているリソースをリセット前にバックアップ
				m_store.Store(this.Camera);

				bool isMultiRenderDevice = false;
				// Swap chains are rebuilt only when a parameter set is given for each of them; for
				// example, two chains need three entries.
				if (IsMultiRender && (pp.Length - 1 == SwapChains.Length))
				{
					isMultiRenderDevice = true;
					for (int i = 0; i < SwapChains.Length; ++i) { SwapChains[i].Dispose(); }
				}

				// The main device reset uses slot 0, and the swap chains are recreated only after
				// it.
				Direct3DDevice.Reset(pp[0]);
				PresentParameters = pp[0];

				if (isMultiRenderDevice)
				{
					for (int i = 0; i < SwapChains.Length; ++i) { SwapChains[i].Reset(pp[i + 1]); }
				}

				// Render state is reapplied before the stored projection is restored, because
				// Event_DeviceReset also recomputes the camera.
				Event_DeviceReset(this, EventArgs.Empty);

				m_store.Restore(this.Camera);

				if (ResetLoad != null) { ResetLoad(this, EventArgs.Empty); }
				// Draws a frame at once. If Reset was reached from inside Render, this call
				// returns immediately because of the rendering flag.
				Render();
			}
			catch (Exception)
			{
				// 最小化されているときなどは、nullのため例外が発生
				// 表示可能になったときは、再度作り直すので、ここでは無視してOK
			}
		}

		/// <summary>
		/// マルチサンプルの設定を行う
		/// </summary>
		public bool SetMultiSample(MultisampleType type)
		{
			bool ret = false;
			int quality;
			if (CheckDeviceMultiSamples(type, out quality))
			{
				PresentParameters pp;
				if (IsMultiRender)
				{
					PresentParameters[] pplist = new PresentParameters[SwapChains.Length + 1];
					pplist[0] = PresentParameters;
					pplist[0].Multisample = type;
					// The check returns how many quality levels there are, and valid quality
					// indices run from 0 to count − 1; for example, 4 levels gives 3, the highest.
					pplist[0].MultisampleQuality = quality - 1;
					for (int i = 0; i < SwapChains.Length; ++i)
					{
						pplist[i+1] = SwapChains[i].PresentParameters;
						pplist[i+1].Multisample = type;
						pplist[i+1].MultisampleQuality = quality - 1;
					}
					Reset(pplist);
				}
				else
				{
					pp = PresentParameters;
					pp.Multisample = type;
					pp.MultisampleQuality = quality - 1;
					Reset(pp);
				}
				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// マルチサンプルが使用可能かどうかを取得する
		/// </summary>
		public bool CheckDeviceMultiSamples(MultisampleType type, out int q)
		{
			bool ret = false;
			// Non-hardware devices are always reported as unsupported with quality 0.
			if (DeviceType != DeviceType.Hardware)
			{
				q = 0;
				return false;
			}
			// Checks the default adapter in windowed mode with a 32-bit X8R8G8B8 back buffer
			// format.
			ret = Direct3DObject.CheckDeviceMultisampleType(
				Direct3DObject.Adapters.DefaultAdapter.Adapter,
				DeviceType.Hardware,
				Format.X8R8G8B8,
				true,
				type,
				out q);
			return ret;
		}

		/// <summary>
		/// 複数描画の設定
		/// </summary>
		public void SetMultiRender(Control[] view)
		{
			// Any earlier swap chains are disposed first, so calling this again replaces the set
			// of views.
			ReleaseMultiRender();
			int viewSize = view.Length ;
			SwapChains = new SwapChainData[viewSize] ;
			for (int i = 0; i < viewSize ; ++i)
			{
				SwapChains[i] = new SwapChainData(this) ;
				PresentParameters pp;
				// Each view starts from a clone of the main parameters, sized to its own client
				// area, so multisample and other settings match the main device.
				pp = PresentParameters.Clone();
				pp.BackBufferWidth = view[i].ClientRectangle.Width;
				pp.BackBufferHeight = view[i].ClientRectangle.Height;
				SwapChains[i].Create(pp, view[i]);
				// Views get the same minimum size as the main control.
				view[i].MinimumSize = m_form.MinimumSize ;
			}
			IsMultiRender = true;
		}

		public void ReleaseMultiRender()
		{
			if (SwapChains != null)
			{
				for(int i=0; i<SwapChains.Length; ++i)
				{
					SwapChains[i].Dispose();
				}
				SwapChains = null;
			}
			IsMultiRender = false;
		}

		public void Dispose()
		{
			// Disposes swap chains, textures, cameras and then the device, swallowing errors; the
			// shared Direct3D object is released separately.
			try
			{
				// マルチレンダ
				ReleaseMultiRender();
				// テクスチャの解放
				if (TextureManager != null)
				{
					TextureManager.Dispose();
					TextureManager = null;
				}
				// カメラの解放
				if (m_camera != null)
				{
					for (int i=0; i<m_camera.Length; ++i)
					{
						if (m_camera[i] != null)
						{
							m_camera[i].Dispose();
							m_camera[i] = null ;
						}
					}
					m_camera = null;
				}
				// デバイスの解放
				if (Direct3DDevice != null)
				{
					Direct3DDevice.Dispose();
					Direct3DDevice = null;
				}
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// Static because the Direct3D object is shared; call it only after every manager has been
		/// disposed.
		/// </summary>
		public static void ReleaseDirect3DObject()
		{
			if (Direct3DObject != null)
			{
				Direct3DObject.Dispose();
				Direct3DObject = null;
			}			
		}

		//
		// 複数描画
		//
		#region 複数描画

		/// <summary>
		/// 複数描画ハンドラー
		/// </summary>
		public class SwapChainData : IDisposable
		{
			/// <summary>
			/// デバイスリセットイベントハンドラー
			/// </summary>
			public event EventHandler Resized = delegate { };

			/// <summary>
			/// マネージャー参照
			/// </summary>
			public D3DManager Manager { get; set; }

			/// <summary>
			/// スワップチェイン
			/// </summary>
			public SwapChain SwapChain { get; set; }

			/// <summary>
			/// 画像パラメータ
			/// </summary>
			public PresentParameters PresentParameters { get; set; }

			/// <summary>
			/// 画像出力ビューアー
			/// </summary>
			public Control View { get; set; }

			/// <summary>
			/// デプスステンシルバッファ
			/// </summary>
			public Surface Stencil { get; set; }

			/// <summary>
			/// ビューから生成されるサーフェス
			/// スワップチェインから生成だとリサイズ追従しない
			/// でも、既存デバイスのリソースが共有できないので、
			/// ６ー４のやり方を適応できない
			/// </summary>
			public Surface BackBuffer
			{
				get
				{
					Surface ret = null;
					// Each call returns a surface that the caller disposes after use, as Render
					// and SetDrawBuffer do.
					if (SwapChain != null) { ret = SwapChain.GetBackBuffer(0); }
					return ret;
				}
			}

			/// <summary>
			/// 描画対象としてEnableかどうか
			/// </summary>
			public bool Enable { get; set; }

			/// <summary>
			/// コンストラクタ
			/// </summary>
			public SwapChainData(D3DManager manager)
			{
				// The manager supplies the device that Create and CreateStencil use.
				Manager = manager ;
			}

			/// <summary>
			/// 生成
			/// </summary>
			public void Create(PresentParameters pp, Control view)
			{
				// 破棄
				Dispose();
				// 作成
				Device device = Manager.Direct3DDevice ;
				// Create first disposes everything it held, so it can be called again to rebuild
				// with new parameters.
				SwapChain = new SwapChain(device, pp);
				PresentParameters = pp ;
				View = view ;
				// サーフェスの作成
				CreateStencil(pp);
				// リセットイベント登録
				RegisterResizeEvent(true);
			}

			/// <summary>
			/// デバイスリセット
			/// </summary>
			public void Reset(PresentParameters pp)
			{
				// Rebuilds the chain for the same view with new parameters; this is also the
				// resize and device-reset path.
				Create(pp, View);
			}

			/// <summary>
			/// ステンシルバッファ作成
			/// </summary>
			public void CreateStencil(PresentParameters pp)
			{
				ReleaseStencil();
				// The depth buffer matches the back buffer's size and multisample settings,
				// because a render target and its depth buffer must agree.
				Stencil = Surface.CreateDepthStencil(Manager.Direct3DDevice, pp.BackBufferWidth, pp.BackBufferHeight, Format.D16, pp.Multisample, pp.MultisampleQuality, true);
			}

			/// <summary>
			/// ステンシルバッファ解放
			/// </summary>
			public void ReleaseStencil()
			{
				if (Stencil != null)
				{
					Stencil.Dispose();
					Stencil = null;
				}
			}

			/// <summary>
			/// リサイズイベント登録
			/// </summary>
			public void RegisterResizeEvent(bool reg)
			{
				// Create registers the handler and Dispose removes it, so each Create/Dispose pair
				// leaves one subscription.
				if (reg)
				{
					View.Resize += new EventHandler(Event_Resize);
				}
				else
				{
					View.Resize -= new EventHandler(Event_Resize);
				}
			}

			/// <summary>
			/// リサイズイベント
			/// </summary>
			public void Event_Resize(object sender, EventArgs e)
			{
				// Rebuilds the swap chain at the view's new client size, without resetting the
				// main device.
				PresentParameters pp = PresentParameters;
				pp.BackBufferWidth = View.ClientRectangle.Width;
				pp.BackBufferHeight = View.ClientRectangle.Height;
				Reset(pp);
				if (Resized != null) { Resized(sender, e); }
			}

			/// <summary>
			/// 描画デバイスにバッファをセットする
			/// </summary>
			public void SetDrawBuffer()
			{
				Surface backBuffer = BackBuffer;
				Manager.Direct3DDevice.SetRenderTarget(0, backBuffer);
				Manager.Direct3DDevice.DepthStencilSurface = Stencil;
				// Only the back buffer reference is released; the device still has it as its
				// render target.
				if (backBuffer != null) { backBuffer.Dispose(); backBuffer = null; }
			}

			/// <summary>
			/// サイズ変更を行ったときに内容を更新する
			/// </summary>
			public void UpdateParameters_ViewSize()
			{
				// Only records the new size; Reset on the manager builds the chain with it.
				PresentParameters.BackBufferWidth = View.ClientRectangle.Width;
				PresentParameters.BackBufferHeight = View.ClientRectangle.Height;
			}

			/// <summary>
			/// 解放
			/// </summary>
			public void Dispose()
			{
				try
				{
					// On the first Create, View is still null and removing the handler throws; the
					// catch lets disposal go on.
					RegisterResizeEvent(false);
				}
				catch { }
				ReleaseStencil();
				if (SwapChain != null)
				{
					SwapChain.Dispose();
					SwapChain = null;
				}
			}
		}

		#endregion
	}
}
