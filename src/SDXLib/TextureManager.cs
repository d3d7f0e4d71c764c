/*
 * Caches Direct3D9 textures loaded from files, keyed by their resolved path so each path is loaded
 * once. Two collections hold the same TextureInfo objects: m_pathTable for lookup by path and
 * m_infoList for iteration and reload by instance. LoadTexture joins relative names to FolderPath
 * with a backslash before lookup. Release disposes textures but keeps the entries, so Reload can
 * recreate them from the stored paths; Clear and Dispose also drop the entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SlimDX.Direct3D9;
using System.Drawing;
using SlimDX;

namespace SDXLib {
    public class TextureManager : IDisposable {
        /// <summary>
        /// Path is the resolved path and also the table key; Texture is null after Release.
        /// </summary>
        public class TextureInfo {
            public Texture Texture;
            public string Path;
        }

        public D3DManager m_manager;
        /// <summary>
        /// Each entry here also appears once in m_infoList; add and remove operations keep both in
        /// step.
        /// </summary>
        public Dictionary<string, TextureInfo> m_pathTable;
        public List<TextureInfo> m_infoList;
        /// <summary>
        /// Base for relative names; if it is null, "a.png" becomes "\a.png".
        /// </summary>
        public string m_folderPath;

        public string FolderPath {
            get { return m_folderPath; }
            set { m_folderPath = value; }
        }

        public TextureManager(D3DManager manager) {
            m_manager = manager;
            m_pathTable = new Dictionary<string, TextureInfo>();
            m_infoList = new List<TextureInfo>();
        }

        public void Clear() {
            Release();

            m_pathTable.Clear();
            m_infoList.Clear();
        }

        /// <summary>
        /// Entries stay valid after this, so Reload can recreate their textures.
        /// </summary>
        public void Release() {
            int count = m_infoList.Count;

            for (int i = 0; i < count; ++i) {
                TextureInfo info = m_infoList[i];

                if (info.Texture != null) {
                    info.Texture.Dispose();
                    info.Texture = null;
                }
            }
        }

        /// <summary>
        /// The key must be the resolved path that LoadTexture stored; a relative name or unknown
        /// path does nothing.
        /// </summary>
        public void Reload(string path) {
            if (m_pathTable.ContainsKey(path)) {
                TextureInfo info = m_pathTable[path];

                if (info.Texture != null) {
                    info.Texture.Dispose();
                    info.Texture = null;
                }

                info.Texture = Texture.FromFile(m_manager.Direct3DDevice, info.Path, Usage.None, Pool.Managed);
            }
        }

        public void Reload(TextureInfo info) {
            // TextureInfo does not override Equals, so this matches only the same instance held by
            // this manager.
            int index = m_infoList.IndexOf(info);

            if (index >= 0) {
                TextureInfo item = m_infoList[index];

                if (item.Texture != null) {
                    item.Texture.Dispose();
                    item.Texture = null;
                }

                item.Texture = Texture.FromFile(m_manager.Direct3DDevice, item.Path, Usage.None, Pool.Managed);
            }
        }

        /// <summary>
        /// A repeat call returns the cached info; a missing file returns null and caches nothing.
        /// With FolderPath "data", "a.png" becomes "data\a.png".
        /// </summary>
        public TextureInfo LoadTexture(string path) {
            // 相対パスだったら
            if (Path.IsPathRooted(path) == false)
                path = FolderPath + "\\" + path;


            // Keys are compared as exact strings, so two spellings of one file load two textures.
            if (m_pathTable.ContainsKey(path) == false) {
                if (File.Exists(path) == false)
                    return null;

                Texture tex = Texture.FromFile(m_manager.Direct3DDevice, path, Usage.None, Pool.Managed);

                if (tex == null)
                    return null;

                TextureInfo info = new TextureInfo();

                info.Path = path;
                info.Texture = tex;

                // Both collections are updated together to keep them in step.
                m_pathTable.Add(path, info);
                m_infoList.Add(info);

                return info;
            } else {
                return m_pathTable[path];
            }
        }

        /// <summary>
        /// Disposes the passed info's texture, then removes whatever entry is stored under its path
        /// from both collections.
        /// </summary>
        public void Remove(TextureInfo info) {
            if (m_pathTable.ContainsKey(info.Path)) {
                if (info.Texture != null) {
                    info.Texture.Dispose();
                    info.Texture = null;
                }

                m_infoList.Remove(m_pathTable[info.Path]);
                m_pathTable.Remove(info.Path);
            }
        }

        /// <summary>
        /// Searches linearly by reference and acts on the first match only; the texture is disposed
        /// only if its path is still in the table.
        /// </summary>
        public void Remove(Texture tex) {
            if (tex == null)
                return;

            int count = m_infoList.Count;

            for (int i = 0; i < count; ++i) {
                if (m_infoList[i].Texture == tex) {
                    string path = m_infoList[i].Path;
                    m_infoList.RemoveAt(i);

                    if (!m_pathTable.ContainsKey(path))
                        break;

                    if (tex != null) {
                        tex.Dispose();
                        tex = null;
                    }

                    m_pathTable.Remove(path);
                    break;
                }
            }
        }

        /// <summary>
        /// Encodes the bitmap as BMP in memory and loads that as A8R8G8B8 in the managed pool; a
        /// mip count of 0 asks D3DX for a full chain and a color key of 0 turns keying off. The
        /// result is not cached, so the caller must dispose it.
        /// </summary>
        static public Texture CreateFromBitmap(Device d, Bitmap bmp) {
            Texture tex = null;
            using (var dstMemoryStream = new MemoryStream()) {
                bmp.Save(dstMemoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                tex = Texture.FromMemory(d, dstMemoryStream.ToArray(), bmp.Width, bmp.Height, 0, Usage.None, Format.A8R8G8B8, Pool.Managed, Filter.None, Filter.None, 0x00000000);
            }

            return tex;
        }

        #region IDisposable メンバ

        /// <summary>
        /// Disposes every cached texture and empties both collections.
        /// </summary>
        public void Dispose() {
            Clear();
        }

        #endregion
    }
}
