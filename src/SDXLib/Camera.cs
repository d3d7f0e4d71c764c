/*
 * Keeps the view and projection settings for a Direct3D9 device reached through a D3DManager, and
 * writes them to the device as transforms. The constructor sets a perspective projection with the
 * back-buffer aspect ratio and a default view from (0,0,-10) toward the origin. All SetProjection
 * overloads end in the four-argument form, which stores the values, builds an ortho or perspective
 * matrix and resets the viewport. View changes go through UpdateView to SetViewMatrix, which in
 * ortho mode multiplies in a distance-based scale. Setting OrthoProjection only changes the field,
 * so UpdateProjection and UpdateView must follow it.
 */
using System;
using SlimDX;
using SlimDX.Direct3D9;

namespace SDXLib {
    public class Camera : IDisposable {

        /// <summary>
        /// Supplies the device and the back-buffer sizes; the constructor reads it at once, so it
        /// must not be null.
        /// </summary>
        public D3DManager m_manager;

        // PublicのSlimDXの型を使ったメンバはプロパティにしにくいので、publicとして直接扱えるものはそのまま。
        public Matrix m_viewMatrix;
        /// <summary>
        /// Inputs for UpdateView; assigning them directly changes nothing on the device until
        /// UpdateView or SetView runs.
        /// </summary>
        public Vector3 CameraPosition;
        public Vector3 CameraTarget;
        public Vector3 CameraUpVector;

        /// <summary>
        /// Vertical field of view in degrees, converted to radians only when the perspective matrix
        /// is built.
        /// </summary>
        public float m_fov;
        public float m_aspectRatio;
        public float m_zNearPlane;
        public float m_zFarPlane;
        /// <summary>
        /// Picks the matrix in SetProjection and whether SetViewMatrix applies the ortho scale.
        /// </summary>
        public bool m_orthoProjection;

        /// <summary>
        /// Uses a fixed 4:3 aspect; the constructor computes the real aspect from the back buffer
        /// instead.
        /// </summary>
        static public Matrix DefaultProjectMatrix {
            get { return Matrix.PerspectiveFovLH(Geometry.DegreeToRadian(DefaultFieldOfViewY_Degree), DefaultAspectRatio, DefaultZNearPlane, DefaultZFarPlane); }
        }

        static public float DefaultFieldOfViewY_Degree {
            get { return 45.0f; }
        }

        static public float DefaultAspectRatio {
            get { return 4.0f / 3.0f; }
        }

        static public float DefaultZNearPlane {
            get { return 1.0f; }
        }

        static public float DefaultZFarPlane {
            get { return 1000.0f; }
        }

        static public Matrix DefaultViewMatrix {
            get { return Matrix.LookAtLH(Camera.DefaultCameraPosition, Camera.DefaultCameraTarget, Camera.DefaultCameraUpVector); }
        }

        static public Vector3 DefaultCameraPosition {
            get { return new Vector3(0.0f, 0.0f, -10.0f); }
        }

        static public Vector3 DefaultCameraTarget {
            get { return new Vector3(0.0f, 0.0f, 0.0f); }
        }

        static public Vector3 DefaultCameraUpVector {
            get { return new Vector3(0.0f, 1.0f, 0.0f); }
        }

        public float FOV {
            get { return m_fov; }
            set { m_fov = value; }
        }

        public float AspectRatio {
            get { return m_aspectRatio; }
            set { m_aspectRatio = value; }
        }

        public float ZNearPlane {
            get { return m_zNearPlane; }
            set { m_zNearPlane = value; }
        }

        public float ZFarPlane {
            get { return m_zFarPlane; }
            set { m_zFarPlane = value; }
        }

        public bool OrthoProjection {
            get { return m_orthoProjection; }
            set { m_orthoProjection = value; }
        }

        public Camera(D3DManager manager) {
            m_manager = manager;
            OrthoProjection = false;

            // Reads PresentParameters, while SetProjection reads RenderTargetParameters; for
            // 1024x768 this gives 1.333.
            float aspectRatio = (float)m_manager.PresentParameters.BackBufferWidth / (float)m_manager.PresentParameters.BackBufferHeight;

            SetProjection(DefaultFieldOfViewY_Degree, aspectRatio, DefaultZNearPlane, DefaultZFarPlane);

            CameraPosition = Camera.DefaultCameraPosition;
            CameraTarget = Camera.DefaultCameraTarget;
            CameraUpVector = Camera.DefaultCameraUpVector;

            UpdateView();
        }

        /// <summary>
        /// Keeps the stored aspect and clip planes and changes only the field of view.
        /// </summary>
        public void SetProjection(float fov) {
            SetProjection(fov, AspectRatio, ZNearPlane, ZFarPlane);
        }

        /// <summary>
        /// Recomputes the aspect from the current render target, unlike the one-argument overload.
        /// </summary>
        public void SetProjection(float fov, float znearPlane, float zfarPlane) {
            PresentParameters pp = m_manager.RenderTargetParameters;
            float aspectRatio = (float)pp.BackBufferWidth / (float)pp.BackBufferHeight;

            SetProjection(fov, aspectRatio, znearPlane, zfarPlane);
        }

        public void SetProjection(float fov, float aspectRatio, float znearPlane, float zfarPlane) {
            // Stored first so that UpdateProjection can replay the same settings later.
            FOV = fov;
            AspectRatio = aspectRatio;
            ZNearPlane = znearPlane;
            ZFarPlane = zfarPlane;

            PresentParameters pp = m_manager.RenderTargetParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            Matrix projectMatrix = Matrix.Identity;

            if (OrthoProjection) {
                // The ortho volume is the render target size in view units; fov and aspect are
                // stored but unused here.
                projectMatrix = Matrix.OrthoLH((float)width, (float)height, znearPlane, zfarPlane);
            } else {
                projectMatrix = Matrix.PerspectiveFovLH(Geometry.DegreeToRadian(fov), aspectRatio, znearPlane, zfarPlane);
            }

            m_manager.Direct3DDevice.SetTransform(TransformState.Projection, projectMatrix);
            // Resets the viewport to the full render target and keeps the device's current MinZ
            // and MaxZ.
            m_manager.Direct3DDevice.Viewport = new Viewport(0, 0, width, height, m_manager.Direct3DDevice.Viewport.MinZ, m_manager.Direct3DDevice.Viewport.MaxZ);
        }

        public void UpdateProjection() {
            SetProjection(FOV, AspectRatio, ZNearPlane, ZFarPlane);
        }

        public void UpdateProjection(float aspectRatio) {
            AspectRatio = aspectRatio;
            UpdateProjection();
        }

        /// <summary>
        /// Returns identity in perspective mode or when position equals target. With the default
        /// camera the distance is 10, so scale = 690 / 10 = 69.
        /// </summary>
        public Matrix GetOrthoScaleMatrix() {
            Matrix mx = Matrix.Identity;
            if (OrthoProjection) {
                //この計算式が適当でいいのかわからないけど、
                //画面幅とプロジェクション幅を一定の関係に保つようにする
                float distance = Vector3.Distance(CameraPosition, CameraTarget);

                if (distance != 0) {
                    float scale = 690 / distance;
                    // SlimDX uses row vectors, so x and y are scaled first and z is then shifted
                    // by 30; z itself is not scaled.
                    mx = Matrix.Scaling(scale, scale, 1) * Matrix.Translation(0f, 0f, 30);
                }
            }
            return mx;
        }

        public void SetViewMatrix(Matrix viewMatrix) {

            // Keeps the combined matrix, including any ortho scale, rather than the raw argument.
            m_viewMatrix = viewMatrix;
            if (OrthoProjection)
                m_viewMatrix *= GetOrthoScaleMatrix();

            m_manager.Direct3DDevice.SetTransform(TransformState.View, m_viewMatrix);
        }

        public void SetView(Vector3 position, Vector3 target, Vector3 upVector) {
            CameraPosition = position;
            CameraTarget = target;
            CameraUpVector = upVector;

            UpdateView();
        }

        public void UpdateView() {
            SetViewMatrix(Matrix.LookAtLH(CameraPosition, CameraTarget, CameraUpVector));
        }

        #region IDisposable メンバ

        /// <summary>
        /// Leaves the manager and device alone; the camera does not own them.
        /// </summary>
        public void Dispose() {
        }

        #endregion
    }
}
