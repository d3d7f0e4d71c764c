/*
 * Wraps a Camera with helpers that move, rotate and reset it, and turns right-drag, middle-drag,
 * wheel and right double-click input into those changes. Each change writes the camera's position,
 * target or up vector, and Update then rebuilds view and projection unless BeginCameraSetting has
 * suspended it until EndCameraSetting. Screen-relative moves and rotations use axes taken from the
 * current view direction and up vector. Mouse handlers, once attached, redraw through Render,
 * which in multi-render mode switches the manager to this controller's camera and target for one
 * frame, and they raise MouseControled.
 */
using System;
using System.Linq;
using SlimDX;
using SlimDX.Direct3D9;
using System.Windows.Forms;
using System.Drawing;

namespace SDXLib
{
    /// <summary>
    /// カメラを操作するためのサンプルコード集
    /// </summary>
    public class CameraControler
    {
        public Camera m_camera;
        public D3DManager m_manager;

        /// <summary>
        /// MouseDown sets the drag flags and MouseUp clears them. The positions hold the last mouse
        /// location, so MouseMove works with the change since the previous event.
        /// </summary>
        public bool m_flagDragR, m_flagDragM;
        public Point m_posDragR, m_posDragM;
        /// <summary>
        /// Center of the mouse-drag rotations; it starts as the zero vector and is changed through
        /// RotateOrg or by direct assignment.
        /// </summary>
        public Vector3 m_rotateOrg;

        public Camera Camera { get { return m_camera; } }

        public Vector3 InitialPosition { get; set; }
        public Vector3 InitialTarget { get; set; }
        public Vector3 InitialUpVector { get; set; }

        /// <summary>
        /// While false, Update does nothing, so several changes made between BeginCameraSetting and
        /// EndCameraSetting cause only one rebuild.
        /// </summary>
        public bool m_updateFlag = true;

        //========================================================================

        public CameraControler(Camera camera)
        {
            m_camera = camera;
            // The initial values capture the camera as passed in, and Reset returns to them.
            InitialPosition = m_camera.CameraPosition;
            InitialTarget = m_camera.CameraTarget;
            InitialUpVector = m_camera.CameraUpVector;

            // 操作全般
            WheelAreaFlag = true;
            // In MouseWheel, -1 selects the manager's form as the wheel area instead of a swap
            // chain view.
            RenderTarget = -1;
            EnableMouseControl = true;
            EnableMouseRotate = true;
            EnableMouseMove = true;
            EnableMouseWheel = true;
            EnableRender = true;
        }

        public CameraControler(D3DManager manager, bool regEvent, Control wheel)
            : this(manager.Camera)
        {
            // Without regEvent no handlers are attached and m_manager stays unset, so Render does
            // nothing until RegisterBaseControlEvent supplies a manager.
            if (!regEvent) return;

            RegisterBaseControlEvent(manager);
            wheel.MouseWheel += MouseWheel;
        }

        //====================================================================

        /// <summary>カメラ情報を複製</summary>
        public static void CopyCamera(Camera src, Camera dst)
        {
            // 座標のみ？
            dst.CameraPosition = src.CameraPosition;
            dst.CameraTarget = src.CameraTarget;
            dst.CameraUpVector = src.CameraUpVector;

            // 全部
            dst.OrthoProjection = src.OrthoProjection;
            dst.SetProjection(src.FOV, src.ZNearPlane, src.ZFarPlane);
        }

        //====================================================================

        /// <summary>カメラ情報の更新</summary>
        public void Update()
        {
            if (m_updateFlag)
            {
                m_camera.UpdateView();
                m_camera.UpdateProjection();
            }
        }
        public void BeginCameraSetting() { m_updateFlag = false; }
        public void EndCameraSetting() {
            // Turns updates back on and applies every change made since BeginCameraSetting in a
            // single rebuild.
            m_updateFlag = true;
            Update();
        }

        /// <summary>初期位置を設定</summary>
        public void SetInitializeCamera(Vector3 position, Vector3 target, Vector3 upVector)
        {
            InitialPosition = position;
            InitialTarget = target;
            InitialUpVector = upVector;
        }
        public void SetInitializeCameraAtCurrent()
        {
            // Captures the live camera so that a later Reset or right double-click returns here.
            InitialPosition = Camera.CameraPosition;
            InitialTarget = Camera.CameraTarget;
            InitialUpVector = Camera.CameraUpVector;
        }

        /// <summary>カメラ位置を設定値に戻す</summary>
        public void Reset()
        {
            m_camera.CameraPosition = InitialPosition;
            m_camera.CameraTarget = InitialTarget;
            m_camera.CameraUpVector = InitialUpVector;
            Update();
        }
        
        /// <summary>直接カメラ向き先を指定</summary>
        public void ViewTarget(Vector3 target)
        {
            m_camera.CameraTarget = target;
            Update();
        }

        //====================================================================

        /// <summary>スクリーンに対する軸を求める</summary>
        public void GetImaginaryAxis(out Vector3 axisX, out Vector3 axisY, out Vector3 axisZ)
        {
            // Z runs from position to target and Y is the stored up vector. X is the normalised
            // Cross(Y, Z), so it is perpendicular to both; Y is perpendicular to Z only if the
            // camera's up vector already is.
            axisZ = m_camera.CameraTarget - m_camera.CameraPosition;
            axisZ.Normalize();
            axisY = m_camera.CameraUpVector;
            axisY.Normalize();
            axisX = Vector3.Cross(axisY, axisZ);
            axisX.Normalize();
        }

        /// <summary>スクリーンに対する移動ベクトルを実軸に変換</summary>
        public Vector3 ImaginaryMoveVector(Vector3 dv)
        {
            Vector3 ax, ay, az;
            GetImaginaryAxis(out ax, out ay, out az);
            // Maps a screen-space offset to world space; for example, dv (1,0,2) gives one unit
            // along the screen X axis plus two along the viewing direction.
            return ax * dv.X + ay * dv.Y + az * dv.Z;
        }

        /// <summary>
        /// カメラ位置のオフセット
        /// </summary>
        /// <param name="dv">移動ベクトル</param>
        /// <param name="forScreen">スクリーンに対する移動ベクトル</param>
        public void MovePosition(Vector3 dv, bool forScreen)
        {
            // With forScreen false, dv is applied along the world axes unchanged.
            Vector3 d = forScreen ? ImaginaryMoveVector(dv) : dv;
            m_camera.CameraPosition += d;
            Update();
        }
        /// <summary>カメラ向き先のオフセット</summary>
        public void MoveTarget(Vector3 dv, bool forScreen)
        {
            Vector3 d = forScreen ? ImaginaryMoveVector(dv) : dv;
            m_camera.CameraTarget += d;
            Update();
        }
        /// <summary>カメラ位置・向き先のオフセット</summary>
        public void Translation(Vector3 dv, bool forScreen)
        {
            // Adding the same offset to position and target pans the view without changing its
            // direction.
            Vector3 d = forScreen ? ImaginaryMoveVector(dv) : dv;
            m_camera.CameraPosition += d;
            m_camera.CameraTarget += d;
            Update();
        }

        // 位置をスライドさせる

        public void MoveUp(float d, bool translation)
        {
            // Screen axes here are right = X, up = Y and forward = Z. With translation true the
            // target moves with the position; with false only the position moves, which also turns
            // the view toward the fixed target.
            if (translation) Translation(new Vector3(0, d, 0), true);
            else MovePosition(new Vector3(0, d, 0), true);
        }
        public void MoveDown(float d, bool translation) { MoveUp(-d, translation); }

        public void MoveRight(float d, bool translation)
        {
            if (translation) Translation(new Vector3(d, 0, 0), true);
            else MovePosition(new Vector3(d, 0, 0), true);
        }
        public void MoveLeft(float d, bool translation) { MoveRight(-d, translation); }

        public void MoveForward(float d, bool translation)
        {
            if (translation) Translation(new Vector3(0, 0, d), true);
            else MovePosition(new Vector3(0, 0, d), true);
        }
        public void MoveBack(float d, bool translation) { MoveForward(-d, translation); }

        //====================================================================

        /// <summary>
        /// スクリーンに対しての回転行列を求める
        /// </summary>
        /// <param name="rotationDegree">度数法</param>
        public Matrix ImaginaryRotationMatrix(Vector3 org, Vector3 rotationDegree)
        {
            // Moves org to the origin, rotates, then moves back, so points turn about org; with
            // row vectors the leftmost matrix applies first.
            return Matrix.Translation(-org) *
                   ImaginaryRotationMatrix(rotationDegree) *
                   Matrix.Translation(org);
        }

        /// <summary>
        /// スクリーンに対しての回転行列を求める
        /// </summary>
        /// <param name="rotationDegree">度数法</param>
        public Matrix ImaginaryRotationMatrix(Vector3 rotationDegree)
        {
            Vector3 ax, ay, az;
            GetImaginaryAxis(out ax, out ay, out az);
            // Each angle turns about one screen axis of the current view, applied in the order rx,
            // then ry, then rz.
            Matrix rx = Matrix.RotationAxis(ax, Geometry.DegreeToRadian(rotationDegree.X));
            Matrix ry = Matrix.RotationAxis(ay, Geometry.DegreeToRadian(rotationDegree.Y));
            Matrix rz = Matrix.RotationAxis(az, Geometry.DegreeToRadian(rotationDegree.Z));
            return rx * ry * rz;
        }

        /// <summary>
        /// 回転させて座標と法線を変換する
        /// </summary>
        /// <param name="org">回転中心</param>
        /// <param name="pos">変換する座標</param>
        /// <param name="upVector">変換する法線</param>
        /// <param name="rotationDegree">度数法</param>
        /// <param name="forScreen">スクリーンに対する回転</param>
        public void rotateView(Vector3 org, ref Vector3 pos, ref Vector3 upVector,
            Vector3 rotationDegree, bool forScreen)
        {
            Matrix mat;
            Matrix r;
            
            // Screen mode rotates about the view's own axes; world mode uses yaw about world Y,
            // pitch about X and roll about Z.
            if (forScreen)
            {
                r = ImaginaryRotationMatrix(rotationDegree);
                mat = Matrix.Translation(-org) * r * Matrix.Translation(org);
            }
            else
            {
                r = Matrix.RotationYawPitchRoll(
                        Geometry.DegreeToRadian(rotationDegree.Y),
                        Geometry.DegreeToRadian(rotationDegree.X),
                        Geometry.DegreeToRadian(rotationDegree.Z));
                mat = Matrix.Translation(-org) * r * Matrix.Translation(org);
            }
            
            // The point is rotated about org, but the up vector gets only r, because a direction
            // must not be shifted by the translation.
            pos      = Vector3.TransformCoordinate(pos,      mat);
            upVector = Vector3.TransformCoordinate(upVector, r);
            Update();
        }

        /// <summary>
        /// Turns the target about the camera position, so the camera stays put and looks elsewhere.
        /// </summary>
        public void RotateViewDirection(Vector3 rotationDegree, bool forScreen)
        {
            rotateView(m_camera.CameraPosition,
                       ref m_camera.CameraTarget, ref m_camera.CameraUpVector,
                       rotationDegree, forScreen);
        }

        /// <summary>
        /// Turns the position about the target, so the camera orbits while still looking at the
        /// same point.
        /// </summary>
        public void RotateViewPosition(Vector3 rotationDegree, bool forScreen)
        {
            rotateView(m_camera.CameraTarget,
                       ref m_camera.CameraPosition, ref m_camera.CameraUpVector,
                       rotationDegree, forScreen);
        }

        // 見上げる
        public void LookUp(float degree) { RotateViewDirection(new Vector3(-degree, 0, 0), true); }
        /// <summary>
        /// Each opposite direction calls its partner with the angle negated.
        /// </summary>
        public void LookDown(float degree) { LookUp(-degree); }

        // 右向く
        public void LookRight(float degree) { RotateViewDirection(new Vector3(0, degree, 0), true); }
        public void LookLeft(float degree) { LookRight(-degree); }

        // 右に傾く
        public void InlineRight(float degree) { RotateViewDirection(new Vector3(0, 0, -degree), true); }
        public void InlineLeft(float degree) { InlineRight(-degree); }
        
        // 上に見える(見下ろしに近い感じ)
        public void TurnUp(float degree) { RotateViewPosition(new Vector3(degree, 0, 0), true); }
        public void TurnDown(float degree) { TurnUp(-degree); }

        public void TurnRight(float degree) { RotateViewPosition(new Vector3(0, -degree, 0), true); }
        public void TurnLeft(float degree) { TurnRight(-degree); }

        //====================================================================

        public Vector3 RotateOrg
        {
            get { return m_rotateOrg; }
            set { m_rotateOrg = value; }
        }


        /// <summary>ホイール操作は指定範囲内でのみ動作を許可する</summary>
        public bool WheelAreaFlag { get; set; }

        /// <summary>マウス(ホイール・ドラッグなど)によるカメラ操作を有効</summary>
        public bool EnableMouseControl { get; set; }
        /// <summary>右ドラッグによる回転を有効</summary>
        public bool EnableMouseRotate { get; set; }
        /// <summary>中ドラッグによる平行移動を有効</summary>
        public bool EnableMouseMove { get; set; }
        /// <summary>マウスホイールのズームイン・アウトを有効</summary>
        public bool EnableMouseWheel { get; set; }
        /// <summary>描画を行う</summary>
        public bool EnableRender { get; set; }

        /// <summary>SwapChain指定</summary>
        public int RenderTarget { get; set; }
        /// <summary>複数カメラ対応</summary>
        public int TargetCamera { get; set; }
        /// <summary>強制的にスクリーンZ軸で回転 普通はAlt</summary>
        public bool ForceRotateZ { get; set; }
        /// <summary>Altキー押しながらだとホイールイベント無視</summary>
        public bool CancelWheelAsAlt { get; set; }

        //====================================================================

        public event EventHandler MouseControled;

        /// <summary>場合によってはカメラワークを妨げないようにしないと厄介なことになる</summary>
        public void RegisterBaseControlEvent(D3DManager manager)
        {
            // Uses the manager's form as the event source.
            RegisterBaseControlEvent(manager, manager.Form);
        }
        public void RegisterBaseControlEvent(D3DManager manager, Control ctrl)
        {
            // A null manager keeps any earlier one, and a null control attaches nothing.
            if (manager != null) m_manager = manager;
            if (ctrl == null) return;

            try
            {
                // ForceRotateZ is reset to false each time the handlers are attached.
                ForceRotateZ = false;
                ctrl.MouseDown += MouseDown;
                ctrl.MouseUp += MouseUp;
                ctrl.MouseMove += MouseMove;
                ctrl.MouseDoubleClick += MouseDoubleClick;
            }
            catch (Exception)
            {
            }
        }

        public void UnregisterBaseControlEvent()
        {
            // Detaches from the form of the last registered manager; handlers attached to another
            // control must be removed through the overload.
            if (m_manager == null) return;
            UnregisterBaseControlEvent(m_manager.Form);
        }
        public void UnregisterBaseControlEvent(Control ctrl)
        {
            if (ctrl == null) return;

            try
            {
                ctrl.MouseDown -= MouseDown;
                ctrl.MouseUp -= MouseUp;
                ctrl.MouseMove -= MouseMove;
                ctrl.MouseDoubleClick -= MouseDoubleClick;
            }
            catch (Exception)
            {
            }
        }

        //====================================================================

        public void UpdateOffset_ShiftCtrl(ref float dx, ref float dy)
        {
            // Shift multiplies both values by 10 and takes precedence over Ctrl, which multiplies
            // them by 0.1; for example, a 5-pixel drag becomes 50 or 0.5.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                dx *= 10.0f;
                dy *= 10.0f;
            }
            else
                if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
                {
                    dx *= 0.1f;
                    dy *= 0.1f;
                }
        }

        //====================================================================

        public void Render()
        {
            if (m_manager == null || !EnableRender) return;            

            // The manager's current camera and render target are switched to this controller's,
            // and the aspect ratio comes from that target's back buffer (800x600 gives 1.333).
            // Both settings are restored after the frame.
            if (m_manager.IsMultiRender)
            {
                int curr = m_manager.CurrentCamera;
                m_manager.CurrentCamera = TargetCamera;
                
                int ch = m_manager.MultiRenderTarget;
                m_manager.MultiRenderTarget = RenderTarget;

                PresentParameters pp = m_manager.RenderTargetParameters;
                float aspectRatio = (float)pp.BackBufferWidth / (float)pp.BackBufferHeight;
                m_manager.Camera.UpdateProjection(aspectRatio);
                
                m_manager.Camera.UpdateView();
                m_manager.Render();

                m_manager.CurrentCamera = curr;
                m_manager.MultiRenderTarget = ch;
            }
            else
            {
                m_manager.Render();
            }
        }

        //====================================================================

        /// <summary>ダブルクリックされた時に呼び出される</summary>
        public void MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (!EnableMouseControl) return;
                // Only a right double-click resets to the initial view and redraws.
                if (e.Button == MouseButtons.Right)
                {
                    Reset();
                    Render();

                    if (MouseControled != null)
                        MouseControled(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
            }
        }
        public void MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (!EnableMouseControl) return;
                // Right and middle drags are tracked separately, so both can be active at once.
                if (e.Button == MouseButtons.Right)
                {
                    m_flagDragR = true;
                    m_posDragR = e.Location;
                }
                if (e.Button == MouseButtons.Middle)
                {
                    m_flagDragM = true;
                    m_posDragM = e.Location;
                }
            }
            catch (Exception)
            {
            }
        }
        public void MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (!EnableMouseControl) return;
                if (e.Button == MouseButtons.Right) m_flagDragR = false;
                if (e.Button == MouseButtons.Middle) m_flagDragM = false;
            }
            catch (Exception)
            {
            }
        }
        public void MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (!EnableMouseControl) return;
                float dx, dy;

                // ドラッグ中の移動
                if (m_flagDragR)
                {
                    // Returning here when rotation is disabled also skips the middle-drag block
                    // below.
                    if (!EnableMouseRotate) return;
                    // Pixel changes since the last event, after Shift/Ctrl scaling, are used
                    // directly as degrees.
                    dx = (float)(e.X - m_posDragR.X);
                    dy = (float)(e.Y - m_posDragR.Y);
                    UpdateOffset_ShiftCtrl(ref dx, ref dy);

                    Vector3 r1 = new Vector3(0, dx, 0);
                    // uv is a throwaway copy that receives the target rotation's up result, so the
                    // real up vector is rotated only once, together with the position.
                    Vector3 uv = m_camera.CameraUpVector;

                    // Alt or ForceRotateZ turns horizontal motion into a roll about the screen Z
                    // axis around m_rotateOrg.
                    if (ForceRotateZ || (Control.ModifierKeys & Keys.Alt) == Keys.Alt)
                    {
                        Vector3 r0 = new Vector3(0, 0, dx);
                        rotateView(m_rotateOrg,
                            ref m_camera.CameraTarget, ref uv, r0, true);
                        rotateView(m_rotateOrg,
                            ref m_camera.CameraPosition, ref m_camera.CameraUpVector, r0, true);
                    }
                    else
                    {
                        // Otherwise horizontal motion yaws about world Y and vertical motion then
                        // pitches about the screen X axis, both around m_rotateOrg. Target and
                        // position get the same rotations, so the view direction turns with them.
                        rotateView(m_rotateOrg,
                            ref m_camera.CameraTarget, ref uv, r1, false);
                        rotateView(m_rotateOrg,
                            ref m_camera.CameraPosition, ref m_camera.CameraUpVector, r1, false);

                        Vector3 r2 = new Vector3(dy, 0, 0);
                        rotateView(m_rotateOrg,
                            ref m_camera.CameraTarget, ref uv, r2, true);
                        rotateView(m_rotateOrg,
                            ref m_camera.CameraPosition, ref m_camera.CameraUpVector, r2, true);
                    }

                    // Storing the new location keeps the next change relative to this event.
                    m_posDragR = e.Location;
                    Render();

                    if (MouseControled != null)
                        MouseControled(this, EventArgs.Empty);
                }
                if (m_flagDragM)
                {
                    if (!EnableMouseMove) return;
                    // Panning uses a tenth of the pixel change; for example, 20 pixels right gives
                    // dx 2, and position and target move by -2 along the screen X axis.
                    dx = (float)(e.X - m_posDragM.X) * 0.1f;
                    dy = (float)(e.Y - m_posDragM.Y) * 0.1f;
                    UpdateOffset_ShiftCtrl(ref dx, ref dy);

                    Vector3 d = new Vector3(-dx, dy, 0);
                    Vector3 v = ImaginaryMoveVector(d);
                    m_camera.CameraPosition += v;
                    m_camera.CameraTarget += v;
                    Update();

                    m_posDragM = e.Location;
                    Render();

                    if (MouseControled != null)
                        MouseControled(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
            }
        }
        public void MouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                if (!EnableMouseControl) return;
                if (!EnableMouseWheel) return;
                if (CancelWheelAsAlt)
                    if ((Control.ModifierKeys & Keys.Alt) == Keys.Alt)
                        return;

                // 指定エリア外に居たら無視する
                if (WheelAreaFlag)
                {
                    // The area is the form or the chosen swap chain's view, mapped to screen
                    // coordinates through the sender. If the sender is not a Form, the resulting
                    // exception is swallowed and the wheel does nothing.
                    Control ctrl = RenderTarget < 0
                        ? m_manager.Form
                        : m_manager.SwapChains[RenderTarget].View;
                    Form form = sender as Form;
                    Point p = form.PointToScreen(ctrl.Location);
                    Rectangle r = new Rectangle(p, ctrl.Size);
                    if (!r.Contains(form.PointToScreen(e.Location))) return;
                }

                // One wheel notch (Delta 120) gives dz 1, which Shift makes 10 and Ctrl 0.1; dy
                // only fills the scaler's second argument.
                float dz = (float)(e.Delta / 120.0f);
                float dy = 0.0f;
                UpdateOffset_ShiftCtrl(ref dz, ref dy);

                // 前後方向移動を取得
                Vector3 mv = ImaginaryMoveVector(new Vector3(0, 0, dz));

                // オブジェクトに向かってマウスホイールを飛ばしているか？
                Vector3 vecOrg = m_camera.CameraPosition - m_camera.CameraTarget;
                // For example, with position (0,0,-10), target at the origin and mv (0,0,3), the
                // dot product is 70, so only the position moves closer. With mv (0,0,12) it is
                // -20, since the step would pass the target; perspective mode then moves both, and
                // orthographic mode moves nothing.
                Vector3 vecAdd = m_camera.CameraPosition + mv - m_camera.CameraTarget;
                if (Vector3.Dot(vecOrg, vecAdd) > 0)
                    MovePosition(mv, false);
                else
                // ズームする
                if (!m_camera.OrthoProjection)
                {
                    m_camera.CameraPosition += mv;
                    m_camera.CameraTarget += mv;
                    Update();
                }

                // The redraw and MouseControled happen even when the orthographic case moved
                // nothing.
                Render();

                if (MouseControled != null)
                    MouseControled(this, EventArgs.Empty);
            }
            catch (Exception)
            {
            }
        }

        //====================================================================

        /// <summary>指定したキーが押されているか否かを返す</summary>
        public bool IsModifierKeys(Keys key)
        {
            return (Control.ModifierKeys & key) == key;
        }

        //====================================================================

        // カメラ位置を反転(原点対象)
        public void ReverseCamera(bool x, bool y, bool z, bool init)
        {
            // Mirrors position and target on each chosen axis, for example x turns (3,1,-5) into
            // (-3,1,-5). With init, the stored initial values are mirrored too, so Reset returns
            // to the mirrored view; the up vector is left unchanged.
            Vector3 p = m_camera.CameraPosition;
            Vector3 t = m_camera.CameraTarget;
            Vector3 ip = InitialPosition;
            Vector3 it = InitialTarget;
            if (x)
            {
                p.X *= -1;
                t.X *= -1;
                if (init)
                {
                    ip.X *= -1;
                    it.X *= -1;
                }
            }
            if (y)
            {
                p.Y *= -1;
                t.Y *= -1;
                if (init)
                {
                    ip.Y *= -1;
                    it.Y *= -1;
                }
            }
            if (z)
            {
                p.Z *= -1;
                t.Z *= -1;
                if (init)
                {
                    ip.Z *= -1;
                    it.Z *= -1;
                }
            }
            m_camera.CameraPosition = p;
            m_camera.CameraTarget = t;
            InitialPosition = ip;
            InitialTarget = it;
            // UpdateView is called directly, so this ignores BeginCameraSetting and leaves the
            // projection as it was.
            m_camera.UpdateView();
            Render();
        }

        //====================================================================
        // 他のイベントに組み込むための代替えイベント

        public void OnMouseDown(object sender, MouseEventArgs e) { MouseDown(sender, e); }

        /// <summary>
        /// Each wrapper forwards unchanged, so the Enable flags and drag state apply just as for
        /// attached handlers.
        /// </summary>
        public void OnMouseUp(object sender, MouseEventArgs e) { MouseUp(sender, e); }

        public void OnMouseMove(object sender, MouseEventArgs e) { MouseMove(sender, e); }

        public void OnMouseWheel(object sender, MouseEventArgs e) { MouseWheel(sender, e); }

        public void OnMouseDoubleClick(object sender, MouseEventArgs e) { MouseDoubleClick(sender, e); }
    }
}
