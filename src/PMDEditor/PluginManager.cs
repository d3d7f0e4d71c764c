/*
 * Sets up the plugin host for the editor, then loads plugin assemblies from a folder, adds their
 * menu items and runs them. The constructor shares the host's builder through PEStaticBuilder
 * statics and records the PEPlugin assembly version and path in a system connector. It also
 * gathers the bridge's connectors into one PEConnector for the host. FindPlugins fills two
 * parallel arrays, where m_plugins[i] describes m_modules[i], and RegisterMenu and RunBootupPlugin
 * both read them, so FindPlugins has to run first. Dispose releases the loaded modules.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using PEPlugin;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin.Info;

using SlimDX;
using SlimDX.Direct3D9;


namespace PMDEditor
{
	public class PluginManager : IDisposable
	{
		public ToolStripMenuItem m_parentMenu;
		public PEPluginHost m_host;
		public PluginInfo[] m_plugins; //!< プラグイン情報
		public IPEPlugin[] m_modules; //!< プラグイン本体
		public PESystemConnector m_system; // システム情報

		public IPEPlugin[] Modules
		{
			get { return m_modules; }
		}


		//! Slimdx.dllのパスの指定
		public static string SlimDXAssemblyPath
		{
			get; 
			set;
		}


		//! コンストラクタ
		public PluginManager( PluginBridge bridge )
		{
			// When the library is locked, the constructor sets nothing, so m_host, m_system and
			// the static builders stay null.
			if( PMDEditorLibClass.IsLocked() ) return;

			// Host
			m_host = new PEPluginHost();
			// StaticBuilder
			PEPlugin.PEStaticBuilder.Builder		= m_host.Builder;
			// Publishing the builder through statics lets code that has no reference to the host
			// reach it.
			PEPlugin.PEStaticBuilder.ShortBuilder	= m_host.Builder.SC;
			PEPlugin.PEStaticBuilder.Pmx			= m_host.Builder.Pmx;
			// システム情報
			m_system = new PESystemConnector();
			// Only the referenced assembly named PEPlugin is used, and loading it gives its
			// Location on disk.
			AssemblyName[] anames = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
			foreach( AssemblyName aname in anames ){
				if( aname.Name == "PEPlugin" ) {
					m_system.PluginVersion = aname.Version;
					m_system.AssemblyPath = Assembly.Load( aname ).Location;
				}
			}
			m_system.SDXAssemblyPath = "";
			// SDXAssemblyPath stays empty unless the static path is set and the file exists.
			if( SlimDXAssemblyPath != null && File.Exists(SlimDXAssemblyPath) ) m_system.SDXAssemblyPath = SlimDXAssemblyPath;
			// Connector
			PEConnector connector = new PEConnector();
			connector.SetPmdConnector( bridge.PmdConnector );
			connector.SetPmxConnector( bridge.PmxConnector );
			connector.SetFormConnector( bridge.FormConnector );
			connector.SetViewConnector( bridge.ViewConnector );
			// The system connector is this manager's own, so later changes such as PluginFolder
			// show through the host.
			connector.SetSystemConnector( m_system );
			// Vme.PEVMEの設定
			PEPlugin.Vme.PEVme.ViewConnector = connector.View.PMDView;

			m_host.SetConnector( connector );
		}



		//! プラグインを検索する
		/*! 指定されたフォルダにプラグイン.dllを探して,見つかったら dllをロードしてインスタンス化する
		 */ 
		public void FindPlugins( string folder)
		{
			m_system.PluginFolder = folder;
			// Each info object is turned into exactly one module at the same index, which keeps
			// the two arrays aligned.
			m_plugins = PluginInfo.FindPEPlugins( folder );
			int n = m_plugins.Length;
			m_modules = new IPEPlugin[ n ];
			for( int i = 0; i < n; i++ ) {
				m_modules[i] = m_plugins[i].CreatePEInstance();
			}
		}

		//! メニューにプラグイン名を登録する
		/*! \param  parentMenu メニューの親
		 */ 
		public void RegisterMenu( ToolStripMenuItem parentMenu )
		{
			// Nothing is registered before FindPlugins has filled both arrays.
			if( m_plugins == null || m_modules == null ) return;

			m_parentMenu = parentMenu;

			// nbtn counts only the plugins that get an item, so item names run MenuItem_Plugin0,
			// 1, 2 with no gaps.
			int nbtn = 0;
			int n = m_plugins.Length;
			// submenus[i] is the menu that receives the item for plugin i.
			ToolStripMenuItem[] submenus = CreateSubMenus( parentMenu );	// サブメニューを作る
			for( int i = 0; i < n; i++ )
			{
				IPEPlugin mi = m_modules[i];
				if( mi.Option.RegisterMenu == true ) // メニュー登録するか
				{
					// ボタンタイトル
					string buttonText = "";
					// If RegisterMenuText is empty, the plugin's Name is used as the item text.
					if( mi.Option.RegisterMenuText != "" )
						buttonText = mi.Option.RegisterMenuText;
					else
						buttonText = mi.Name;

					// mi and dllPath are declared inside the loop, so each click handler captures
					// its own plugin and path.
					string dllPath = m_plugins[i].AssemblyPath;
					// メニューアイテムの登録
					ToolStripMenuItem item = new ToolStripMenuItem();
					item.Name = "MenuItem_Plugin" + (nbtn++).ToString();
					item.AutoSize = true;
					item.Text = buttonText;
					item.Click += delegate( object sender, EventArgs e )
					{
						try{
							// The click handler passes bootUp false, because this run starts from
							// the menu.
							mi.Run( new PERunArgs( false, dllPath, m_host ) );
						}catch( Exception exc ){
							MessageBox.Show( exc.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning );
						}
					};
					// The item goes under the plugin's subfolder menu, or under the root menu when
					// the plugin has no subfolder.
					submenus[i].DropDownItems.Add( item );
				}
			}
		}

		public ToolStripMenuItem[] CreateSubMenus( ToolStripMenuItem rootMenu )
		{
			if( m_plugins == null || m_modules == null ) return null;

			int n = m_plugins.Length;
			var menus = new ToolStripMenuItem[n];
			// This counter is separate from the one in RegisterMenu, so folder menus are numbered
			// from 0 by themselves.
			int nbtn = 0;

			for( int i = 0; i < n; i++ ) {
				PluginInfo info	= m_plugins[i];
				if( info.SubFolderName == "" ) {
					menus[i] = rootMenu;
				}else{
					// SubFolderName is split on the path separator with empty parts dropped, so
					// "a\\\\b\\" becomes the nested menus a then b.
					string[] folders = info.SubFolderName.Split( new char[]{ Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries );

					var parentMenu = rootMenu;
					for( int j = 0; j < folders.Length; j++ ) {
						string name = folders[j];
						// An existing child with the same text is reused, so plugins in one folder
						// share one submenu.
						var menu = ContainsMenuText( parentMenu, name );
						if( menu == null ){
							var newMenu = new ToolStripMenuItem();
							newMenu.Name = "MenuItem_Plugin_SubItems" + (nbtn++).ToString();
							newMenu.AutoSize = true;
							newMenu.Text = name;
							parentMenu.DropDownItems.Add( newMenu );
							menu = newMenu;
						}
						parentMenu = menu;
					}

					menus[i] = parentMenu;
				}
			}

			return menus;
		}

		/// <summary>
		/// Returns the first drop-down item whose Text matches, or null; a match that is not a
		/// ToolStripMenuItem makes the cast throw InvalidCastException.
		/// </summary>
		public ToolStripMenuItem ContainsMenuText( ToolStripMenuItem menu, string text )
		{
			int n = menu.DropDownItems.Count;
			for( int i = 0; i < n; i++ ) {
				if( menu.DropDownItems[i].Text == text ) return (ToolStripMenuItem)menu.DropDownItems[i];
			}
			return null;
		}



		/// プラグイン起動関数
		//! 起動時実行のプラグインを起動する
		/// 基本的に *.dllから PE.IPEPluginを取得してその関数を実行する
		public void RunBootupPlugin()
		{
			if( m_modules == null ) return;
			int n = m_modules.Length;
			for( int i = 0; i < n; i++ ) {
				// Bootup plugins run in array order, each with bootUp true.
				if( m_modules[i].Option.Bootup ) RunPlugin( i, true ); // 起動
			}
		}

		//! プラグインを起動する
		public void RunPlugin( int index, bool bootUp )
		{
			try{
				// An index out of range raises an exception inside the try, so it is shown in the
				// message box and not thrown on.
				m_modules[index].Run( new PERunArgs( bootUp, m_plugins[index].AssemblyPath, m_host ) );
			}catch( Exception exc ){
				MessageBox.Show( exc.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}


		//! プラグインを起動する
		public void RunPlugin( PluginInfo info, bool bootUp )
		{
			try{
				// A new instance is created here, separate from the one stored in m_modules.
				IPEPlugin plugin = info.CreatePEInstance();
				plugin.Run( new PERunArgs( bootUp, info.AssemblyPath, m_host ) );
			}catch( Exception exc ){
				MessageBox.Show( exc.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		//! プラグインを起動する2
		/*! PEPluginインタフェースをもつオブジェクトを直接指定して起動する
		 */ 
		public void RunPlugin( IPEPlugin plugin, string asmPath, bool bootUp )
		{
			try{
				plugin.Run( new PERunArgs( bootUp, asmPath, m_host ) );
			}catch( Exception exc ){
				MessageBox.Show( exc.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}


		public void Dispose()
		{
			if( m_modules == null ) return;
			int n = m_modules.Length;
			// Each slot is set to null after disposal, so a second Dispose skips it.
			for( int i = 0; i < n; i++ ) {
				if( m_modules[i] != null ) {
					m_modules[i].Dispose();
					m_modules[i] = null;
				}
			}
		}
	}
}
