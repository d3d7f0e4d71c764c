/*
 * Holds a Direct3D 9 mesh with its materials and textures and draws it subset by subset under a
 * world matrix built from Position, Rotate, RotateOrg and Scale. LoadXFile first releases earlier
 * resources, then loads the mesh, adds normals when the vertex format lacks them, copies the
 * materials, and calls LoadTextures, which resolves texture names against the X file's directory
 * and shares one texture among materials that name the same path. Create takes a prepared mesh
 * instead of a file. Enable is set on success and is checked by both Draw overloads; Reconstruct
 * repeats the last load with the same path and flags.
 */
using System;
using System.Collections.Generic;

using SlimDX;
using SlimDX.Direct3D9;
using System.Windows.Forms;
using System.IO;

namespace SDXLib
{
	public class XModel : IDisposable
	{
		protected Device m_d3d;
		protected Mesh m_mesh;
        /// <summary>
        /// Kept so Reconstruct reloads with the same flags.
        /// </summary>
        public MeshFlags m_meshFlag;

		protected string m_filePath = "";

		protected Material[] m_materials;
		protected Texture[] m_textures;
		protected string[] m_texturesFileName;

		/// <summary>
		/// Position moves the model after rotation; Rotate holds degrees around X, Y and Z, turned
		/// about the pivot RotateOrg.
		/// </summary>
		public Vector3 Position = new Vector3(0f, 0f, 0f);
		public Vector3 RotateOrg = new Vector3(0f, 0f, 0f);
		public Vector3 Rotate = new Vector3(0f, 0f, 0f);
		public Vector3 Scale = new Vector3(1f, 1f, 1f);

		/// <summary>
		/// Set by a successful LoadXFile or Create and cleared when LoadXFile fails; both Draw
		/// overloads return at once while it is false.
		/// </summary>
		public bool Enable;


		//xfileへのパス
		public string XFile { get { return m_filePath; } }

		//D3DDevice
		public Device Direct3DDevice { get { return m_d3d; } }

		//メッシュオブジェクト
		public Mesh Mesh { get { return m_mesh; } }

		//マテリアル情報
		public Material[] Materials { get { return m_materials; } }

		//テクスチャ情報
		public Texture[] Textures { get { return m_textures; } }

		//テクスチャファイルパス
		public string[] TextureNames { get { return m_texturesFileName; } }


		//サブセット描画前イベント
		public event EventHandler<XModelDrawEventArgs> DrawSubset;
		/// <summary>
		/// Carries the subset index that is about to be drawn.
		/// </summary>
		public class XModelDrawEventArgs : EventArgs
		{
			public int Index;

			public XModelDrawEventArgs(int index)
			{
				Index = index;
			}
		}

		/// <summary>
		/// OTAccessDevice用。独自Xファイル描画用
		/// </summary>
		public XModel(Device d3dDevice)
		{
			// A null device fails at construction, so every later method can use m_d3d.
			if (d3dDevice != null)
			{
				m_d3d = d3dDevice;
			}
			else
			{
                throw new Exception("初期化失敗(XModel)");
			}
		}

		/// <summary>
		/// D3DDeviceEX用。Xファイルの読み込み
		/// </summary>
		public XModel(Device d3dDevice, string filePath)
			: this(d3dDevice)
		{
			// The return value is dropped; a failed load shows only as Enable being false.
			LoadXFile(filePath);
		}

		/// <summary>
		/// Xファイルの読み込みと各データの格納
		/// </summary>
		public bool LoadXFile(string filePath)
		{
            return LoadXFile(filePath, MeshFlags.Managed);
		}
        public bool LoadXFile(string filePath, MeshFlags flag)
        {
            bool ret = false;
            // Path and flags are stored before the try, so Reconstruct retries the same file even
            // after a failure.
            this.m_filePath = filePath;
            m_meshFlag = flag;

            try
            {
                // Frees the previous textures and mesh before anything new is loaded.
                Dispose();
                //Xファイルのロード
                m_mesh = Mesh.FromFile(m_d3d, m_filePath, flag);

                //マテリアル情報・テクスチャ情報の取得
                ExtendedMaterial[] extendedMaterial = m_mesh.GetMaterials();

                //法線持ってないモデル対策
                if ((m_mesh.VertexFormat & VertexFormat.Normal) == 0)
                {
                    //法線付きメッシュを複製する
                    Mesh mesh_n = m_mesh.Clone(m_d3d, m_mesh.CreationOptions, m_mesh.VertexFormat | VertexFormat.Normal);
                    //法線を計算する
                    mesh_n.ComputeNormals();
                    //古いメッシュを破棄する
                    m_mesh.Dispose();
                    //新しいメッシュを入れる
                    m_mesh = mesh_n;
                }

                // With zero materials the arrays are reallocated empty, so no earlier arrays stay
                // in place for LoadTextures to read.
                int numMaterial = extendedMaterial.Length;
                if (numMaterial > 0)
                {
                    m_materials = new Material[numMaterial];
                    m_texturesFileName = new string[numMaterial];
                }
                else
                {
                    m_materials = new Material[0];
                    m_texturesFileName = new string[0];
                }
                string dirPath = Path.GetDirectoryName(filePath);
                for (int i = 0; i < numMaterial; i++)
                {
                    m_materials[i] = extendedMaterial[i].MaterialD3D;
                    // Ambient is copied from Diffuse so lit faces use the material's base color.
                    m_materials[i].Ambient = m_materials[i].Diffuse;
                    string texturefilename = extendedMaterial[i].TextureFileName;
                    // Empty names become null, which LoadTextures skips.
                    if (texturefilename == null || texturefilename == "")
                        m_texturesFileName[i] = null;
                    else
                        m_texturesFileName[i] = texturefilename;
                }
                this.LoadTextures();
                Enable = true;
                ret = true;
            }
            catch
            {
                // On any exception the method returns false with Enable off; earlier resources
                // were already released by Dispose.
                Enable = false;
            }
            return ret;
        }

        public void LoadTextures()
        {
            int numMaterial = m_texturesFileName.Length;
            // Maps each resolved path to the first slot that loaded it, so a repeated path shares
            // that Texture instead of loading it again.
            var textures = new Dictionary<string,int>();

            m_textures = new Texture[numMaterial];
            for (int i = 0; i < numMaterial; i++)
            {
                if (m_texturesFileName[i] == null)
                    continue;

                string pathname = m_texturesFileName[i];
                if (!System.IO.Path.IsPathRooted(pathname))
                    pathname = System.IO.Path.GetDirectoryName(this.XFile) + @"\" + pathname;
                if (System.IO.File.Exists(pathname))
                {
                    try
                    {
                        if (!textures.ContainsKey(pathname))
                        {
                            m_textures[i] = Texture.FromFile(m_d3d, pathname, Usage.None, Pool.Managed);
                            textures.Add(pathname, i);
                        }
                        else
                        {
                            m_textures[i] = m_textures[textures[pathname]];
                        }
                    }
                    catch
                    {
                        m_textures[i] = null;
                    }
                }
                else
                {
                    // Missing files and failed loads leave the slot null, and Draw then clears
                    // texture stage 0 for that subset.
                    m_textures[i] = null;
                }
            }
        }

        public void Reconstruct()
        {
            LoadXFile(m_filePath, m_meshFlag);
        }

        public void ReleaseMesh()
        {
            // The vertex and index buffers are disposed before the mesh, and m_mesh is set to null
            // so later calls skip it.
            if (m_mesh != null)
            {
                if (m_mesh.VertexBuffer != null)
                    m_mesh.VertexBuffer.Dispose();
                if( m_mesh.IndexBuffer != null)
                    m_mesh.IndexBuffer.Dispose();
                m_mesh.Dispose();
                m_mesh = null;
            }
        }

        public void ChangeMesh(Mesh mesh)
        {
            // Only the mesh is replaced; materials and textures stay as they were.
            ReleaseMesh();
            m_mesh = mesh;
        }

        public void Create(Mesh mesh)
        {
            // The passed mesh is kept rather than copied, so later Dispose or ReleaseMesh calls
            // dispose it.
            Dispose();
            m_mesh = mesh;
            ExtendedMaterial[] extendedMaterial;
            extendedMaterial = mesh.GetMaterials();
            // A mesh without materials gets one default material with no texture name.
            if(extendedMaterial == null )
            {
                extendedMaterial = new ExtendedMaterial[1];
                extendedMaterial[0] = new ExtendedMaterial();
            }

            int numMaterial = extendedMaterial.Length;
            m_materials = new Material[numMaterial];
            m_texturesFileName = new string[numMaterial];

            for( int i=0; i<numMaterial; i++)
            {
                m_materials[i] = extendedMaterial[i].MaterialD3D;
                m_texturesFileName[i] = extendedMaterial[i].TextureFileName;
            }
            m_textures = new Texture[m_texturesFileName.Length];
            this.LoadTextures();
            Enable = true;
        }
		/// <summary>
		/// 描画
		/// 座標変換はWorldTransform系のString・Xファイルを参照
		/// </summary>
		public void Draw()
		{
            if (!Enable) return;
			Matrix worldTransform = this.WorldTransformMatrix();
			Draw(worldTransform);
		}

		/// <summary>
		/// 描画
		/// SDXの座標変換行列を引数として渡す
		/// OTAccessDevice用
		/// </summary>
		public void Draw(Matrix worldTransform)
		{
            if (!Enable) return;
			// Draw can be called with Enable on but no mesh, as after ReleaseMesh, and then does
			// nothing.
			if (m_mesh == null)
				return;

			//マテリアル、テクスチャの数
			int numMaterials = m_materials.Length;

			//法線の正規化
			this.m_d3d.SetRenderState(RenderState.NormalizeNormals, true);

			this.m_d3d.SetTransform(TransformState.World, worldTransform);

            var attributeTable = this.Mesh.GetAttributeTable();
            // The loop count comes from the mesh's attribute table, not the material array; subsets
            // past the material array keep the last material set and draw untextured.
            numMaterials = attributeTable.Length;

			for (int i = 0; i < numMaterials; i++)
			{
				// The handler runs before the subset's texture and material are set, so any change
				// it makes to texture stage 0 or the material is overwritten.
				if (this.DrawSubset != null)
					this.DrawSubset(this, new XModelDrawEventArgs(i));
				if (i < this.m_textures.Length && this.m_textures[i] != null)
					this.m_d3d.SetTexture(0, this.m_textures[i]);
				else
					this.m_d3d.SetTexture(0, null);
				if (i < this.m_materials.Length)
					this.m_d3d.Material = this.m_materials[i];
				this.m_mesh.DrawSubset(i);
			}
		}

		//worldTransformマトリクスの生成・座標変換の際にいじってください
		public Matrix WorldTransformMatrix()
		{
			// Degrees-to-radians factor, π/180.
			float DEG2RAD = 0.017453292f;
			// Applied in order: scale, move the pivot RotateOrg to the origin, rotate (yaw from
			// Rotate.Y, pitch from X, roll from Z), move back, then translate by Position. With
			// zero rotation, Scale 2 and Position (0,5,0), point (1,0,0) ends at (2,5,0).
			return ( /*スケーリング*/Matrix.Scaling(Scale) *
					/*原点中心への平行移動*/Matrix.Translation(-RotateOrg) *
					/*回転*/Matrix.RotationYawPitchRoll(Rotate.Y * DEG2RAD, Rotate.X * DEG2RAD, Rotate.Z * DEG2RAD) *
					/*元の場所への平行移動*/Matrix.Translation(RotateOrg) *
					/*元の場所から指定座標への平行移動*/Matrix.Translation(Position));
		}

		//オブジェクトの破棄
		public void Dispose()
		{
			if (m_textures != null)
			{
				int numMaterial = m_textures.Length;
				for (int i = 0; i < numMaterial; i++)
				{
					// The Disposed check keeps a texture shared by several slots from being
					// disposed twice.
					if (m_textures[i] != null && m_textures[i].Disposed == false)
					{
						m_textures[i].Dispose();
						m_textures[i] = null;
					}
				}
			}
            // Releases the mesh last, after the textures; the object can be loaded again
            // afterwards.
            ReleaseMesh();
		}
	}
}
