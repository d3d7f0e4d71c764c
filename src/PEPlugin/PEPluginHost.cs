/*
 * Gives plugins one host object that exposes a builder, created in the constructor, and a
 * connector, supplied later through SetConnector. The connector class collects five
 * sub-connectors, each set through its own setter and read back through a matching property. Every
 * setter has to run before the matching property is read, because until then the property returns
 * null.
 */
using System;
using PEPlugin;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin.View;
using PEPlugin.Form;
using SlimDX;
using SlimDX.Direct3D9;

namespace PEPlugin
{
	#region PEPluginHostクラス実装
	//! プラグインホストクラス
	public class PEPluginHost : IPEPluginHost
	{
		/// constructor ----------------------
		public PEPluginHost()
		{
			// builder
			m_builder = new PEBuilder();
		}


		/// プラグインの起動時にホストフラグを立てる設定をする
		public void SetBootupFlag( bool flag )
		{
			// The flag is only stored; nothing in these two classes reads it back.
			m_bootup = flag;
		}
		//! ホストコネクタのセット
		public void SetConnector( IPEConnector connector )
		{
			// Connector returns null until this has been called, and a second call replaces the
			// first connector.
			m_connector = connector;
		}

		/// property -------------------
		//! ホスト名
		public String Name
		{ get{ return "PMDEditor_PluginHost";} }
		/// <summary>
		/// Name and Version are fixed strings, the same for every host instance.
		/// </summary>
		public String Version
		{ get{ return "1.0";} }
		//! ビルダーインタフェースの取得
		public IPEBuilder Builder { get{ return m_builder; } }
		//! コネクタインタフェースの取得
		public IPEConnector Connector { get{ return m_connector; } }

		/// member ---------------------
		public IPEBuilder m_builder;
		/// <summary>
		/// These fields are public, so code can also write them directly and skip the setters.
		/// </summary>
		public IPEConnector m_connector;
		public bool m_bootup;
	}
	#endregion


	#region PEConnectorクラス実装
	//! バスコネクタクラス
	public class PEConnector : IPEConnector
	{
		/// member -----------------------
		public PEPlugin.Pmx.IPXPmxConnector m_pmx;
		/// <summary>
		/// Each field stays null until its setter runs.
		/// </summary>
		public PEPlugin.Pmd.IPEPmdConnector m_pmd;
		public PEPlugin.Form.IPEFormConnector m_form;
		public PEPlugin.View.IPEViewConnector m_view;
		public IPESystemConnector m_system;

		/// public_method -------------------------
		public PEConnector() { ; }

		/// <summary>
		/// None of the setters checks for null, so passing null clears the connector.
		/// </summary>
		public void SetPmxConnector( IPXPmxConnector pmx ){ m_pmx = pmx; }
		public void SetPmdConnector( IPEPmdConnector pmd ){ m_pmd = pmd; }
		public void SetFormConnector( IPEFormConnector form ){ m_form = form; }
		public void SetViewConnector( IPEViewConnector view ){ m_view = view; }
		public void SetSystemConnector( IPESystemConnector system ){ m_system = system; }
		


		/// property -------------------
		//! PmxConnectorインタフェースの取得
		public IPXPmxConnector Pmx { get{ return m_pmx; } }
		//! PmdConnectorインタフェースの取得
		public IPEPmdConnector Pmd { get{ return m_pmd; } }
		//! PEFormインタフェースの取得
		public IPEFormConnector Form { get{ return m_form; } }
		//! PEViewインタフェースの取得
		public IPEViewConnector View { get{ return m_view; } }
		//! システムインタフェースの取得
		public IPESystemConnector System { get{ return m_system; } }
	}

	#endregion
}
