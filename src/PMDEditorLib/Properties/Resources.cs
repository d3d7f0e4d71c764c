/*
 * Looks up images and raw byte blocks embedded in this assembly and exposes each one as a static,
 * typed property. Every getter goes through one lazily created ResourceManager and passes the
 * shared resourceCulture. Assigning Culture beforehand therefore changes which localized variant
 * all later lookups return, while a null culture leaves the choice to the calling thread's
 * CurrentUICulture. The getters only cast what the manager returns: a key that is not found yields
 * null, and an entry of another type throws InvalidCastException.
 */
namespace PMDEditorLib.Properties {
    using System;
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        /// <summary>
        /// Cached manager, null until the first read of ResourceManager creates it. Because it is
        /// public it can be replaced from outside, and setting it back to null makes the next read
        /// build a fresh one.
        /// </summary>
        public static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Culture handed to every lookup below. While it is null, the manager resolves resources
        /// for the current thread's CurrentUICulture and falls back to the neutral resources when
        /// no matching variant exists.
        /// </summary>
        public static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Instances carry no state because every member is static, so no instance is needed to
        /// reach a resource.
        /// </summary>
        public Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // No lock guards this check, so two threads arriving first can each build a
                // manager. Both managers work, and whichever assignment lands last stays cached.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must equal the manifest name of the embedded resources in this
                    // assembly. If the namespace or resource file is renamed without updating this
                    // string, lookups throw MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PMDEditorLib.Properties.Resources", typeof(Resources).Assembly);
                    // Building into a local first means the field is only ever set to a fully
                    // constructed manager.
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // The field is static, so a new value affects lookups on every thread from then on.
            // Objects already returned keep the variant they were loaded with.
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap cic1_rot {
            get {
                // Reads the key through ResourceManager, which builds the manager on first use,
                // and passes the current resourceCulture.
                object obj = ResourceManager.GetObject("cic1_rot", resourceCulture);
                // If this resource is changed in the ResX to a non-image type, this cast breaks.
                // The same holds for each bitmap getter below, which differ only in the key
                // string.
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap cic2_mov {
            get {
                object obj = ResourceManager.GetObject("cic2_mov", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap cic3_z {
            get {
                object obj = ResourceManager.GetObject("cic3_z", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap cic4_rz {
            get {
                object obj = ResourceManager.GetObject("cic4_rz", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic01_bone {
            get {
                object obj = ResourceManager.GetObject("ic01_bone", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic02_vertex {
            get {
                // The string passed to GetObject selects the entry, not the property name. If the
                // ResX key is renamed and this string is not, the getter returns null.
                object obj = ResourceManager.GetObject("ic02_vertex", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic03_vertexS {
            get {
                object obj = ResourceManager.GetObject("ic03_vertexS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic04_boneI {
            get {
                object obj = ResourceManager.GetObject("ic04_boneI", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic05_faceS {
            get {
                object obj = ResourceManager.GetObject("ic05_faceS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic06_normal {
            get {
                object obj = ResourceManager.GetObject("ic06_normal", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic07_normalS {
            get {
                object obj = ResourceManager.GetObject("ic07_normalS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic08_body {
            get {
                // Keys are matched case-sensitively as written, so ic08_body must match the ResX
                // entry name exactly.
                object obj = ResourceManager.GetObject("ic08_body", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic09_solidBody {
            get {
                object obj = ResourceManager.GetObject("ic09_solidBody", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic10_joint {
            get {
                object obj = ResourceManager.GetObject("ic10_joint", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic11_weight {
            get {
                object obj = ResourceManager.GetObject("ic11_weight", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic13_mmd {
            get {
                object obj = ResourceManager.GetObject("ic13_mmd", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic14_handle {
            get {
                object obj = ResourceManager.GetObject("ic14_handle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        public static System.Drawing.Bitmap ic15_4g {
            get {
                object obj = ResourceManager.GetObject("ic15_4g", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///    System.Byte[] 型のローカライズされたリソースを検索します。
        /// </summary>
        public static byte[] PmdEffectFix {
            get {
                // Byte-array entries come back as stored. Nothing here interprets their contents,
                // so callers decide how the bytes are read.
                object obj = ResourceManager.GetObject("PmdEffectFix", resourceCulture);
                return ((byte[])(obj));
            }
        }

        /// <summary>
        ///    System.Byte[] 型のローカライズされたリソースを検索します。
        /// </summary>
        public static byte[] PmdEffectSF {
            get {
                // Each call repeats the lookup instead of keeping the array in a field, so callers
                // that read this often should hold on to the result.
                object obj = ResourceManager.GetObject("PmdEffectSF", resourceCulture);
                return ((byte[])(obj));
            }
        }

        /// <summary>
        ///    System.Byte[] 型のローカライズされたリソースを検索します。
        /// </summary>
        public static byte[] texCopy {
            get {
                // Follows the same pattern as the other byte-array getters. An entry under texCopy
                // that is not a byte array throws InvalidCastException here.
                object obj = ResourceManager.GetObject("texCopy", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
