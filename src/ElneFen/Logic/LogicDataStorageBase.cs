using UnityEngine;
using System.Xml;
using ElneFen.Data;
using System.IO;
using PelbeLor.Library;

namespace ElneFen.Logic
{
	/// <summary>
	/// Logic Data를 사용하기 위한 기본 클래스
	/// Prefab(TextAsset)을 통해 Data 파일을 참조하며(LogicDataTextLoader)
	/// Plist 형식으로 처리한다
	/// </summary>
	public abstract class LogicDataStorageBase : ILogicDataStorage
	{
		/// <summary>
		/// Load Data from plist
		/// </summary>
		/// <param name="plist"></param>
		public abstract void Load(PList plist);
		
		/// <summary>
		/// 로컬 데이터를 사용할 지에 대한 변수
		/// </summary>
		protected bool m_useLocalData = true;

		protected LogicDataStorageBase()
		{
		}

		/// <summary>
		/// This must be called before Load(string), since it chooses the loader; the default is
		/// true.
		/// </summary>
		protected void setDataType(bool useLocalData)
		{
			m_useLocalData = useLocalData;
		}

		/// <summary>
		/// 주어진 경로에 있는 TextAsset을 가져와서 로드시킨다
		/// Text Asset 로드 방식은 외부 참조 방식을 사용한다
		/// </summary>
		/// <param name="path">Path.</param>
		public void Load(string path)
		{
			LogicDataTextLoader loader;

			// Local data goes through TextResourcesLoader and the rest through
			// TextAssetBundleLoader; the path form depends on which one is used.
			if(m_useLocalData)
			{
				loader = new TextResourcesLoader ();
			}
			else
			{
				loader = new TextAssetBundleLoader();
			}

			var text = loader.LoadTextAsset (path);
			
			var txtAssetStream = new MemoryStream (text.bytes);
			
			var settings = new XmlReaderSettings ();
			// DTDs are allowed, which plist XML headers need, and XmlResolver is null so no
			// external entity or DTD is fetched.
			settings.ProhibitDtd = false;
			settings.XmlResolver = null;
			
			// This calls the subclass's abstract Load(PList), so the fields are set during
			// construction.
			Load (new PList (XmlReader.Create (txtAssetStream, settings)));
		}
		
		public void LoadFromTextAsset(TextAsset text)
		{
			var txtAssetStream = new MemoryStream (text.bytes);
			
			var settings = new XmlReaderSettings ();
			settings.ProhibitDtd = false;
			settings.XmlResolver = null;
			
			Load (new PList (XmlReader.Create (txtAssetStream, settings)));
		}
	}	

	/// <summary>
	/// 번들을 이용한 LogicData 로드 코드이나..
	/// 번들을 이용한 로드는 Async방식으로 할 수 밖에 없으니 사용할 상황은 없을 것이다
	/// </summary>
	public abstract class LogicDataStorageBaseForAssetBundle : ILogicDataStorage
	{
		/// <summary>
		/// The name of the bundle.
		/// </summary>
		protected string m_bundleName;
		/// <summary>
		/// Load Data from plist
		/// </summary>
		/// <param name="plist"></param>
		public abstract void Load(PList plist);

		protected LogicDataStorageBaseForAssetBundle()
		{

		}
		
		/// <summary>
		/// 주어진 경로에 있는 TextAsset을 가져와서 로드시킨다
		/// Text Asset 로드 방식은 외부 참조 방식을 사용한다
		/// </summary>
		/// <param name="assetName">The target asset name to load TextAsset</param>
		public void Load(string assetName)
		{
			// The bundle must already be loaded and m_bundleName set before this is called.
			var text = AssetBundleDownLoader.Instance.GetAsset<TextAsset>(m_bundleName, assetName);
			
			var txtAssetStream = new MemoryStream (text.bytes);
			
			var settings = new XmlReaderSettings ();
			settings.ProhibitDtd = false;
			settings.XmlResolver = null;
			
			Load (new PList (XmlReader.Create (txtAssetStream, settings)));
		}
		
		public void LoadFromTextAsset(TextAsset text)
		{
			var txtAssetStream = new MemoryStream (text.bytes);
			
			var settings = new XmlReaderSettings ();
			settings.ProhibitDtd = false;
			settings.XmlResolver = null;
			
			Load (new PList (XmlReader.Create (txtAssetStream, settings)));
		}
	}
}
