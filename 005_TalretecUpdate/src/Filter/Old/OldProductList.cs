/*
 * Builds the old-style product list from a package INI. Each product named in the Product section
 * becomes an OldProductItem, and only items that pass VerifyConfig are kept. WriteUpdateVersion
 * records each kept item's INI version in its registry key.
 */
using Microsoft.Win32;
using Talretec.Win32;
using Talretec.Update.Protocol;
using Talretec.Update.Util;

namespace Talretec.Update.Filter.Old
{
	/// <summary>
	/// Summary description for OldProductList.
	/// </summary>
	internal class OldProductList : Filter.ProductListBase
	{
		public OldProductList(ProtocolBase protocol, string packageName, string iniPath, string downloadRoot)
		{
			//패키지 이름과.
			//주 정보 파일의 경로.
			//다운로드 받을 폴더를 받아온다.

			PackageName = packageName;
			DownloadRoot = downloadRoot;

			//ini INSTALL 섹션에서 가장높은 인덱스를 얻어온다.
			int count = INIManager.GetInt(_IniPackage.Section.Product.ToString(), 
				_IniPackage.Key.Count.ToString(), 0, iniPath);

			//리스트에 아이템 추가하기
			for(int i=0; i<count; i++)
			{

				string key = INIManager.GetString(_IniPackage.Section.Product.ToString(),
					_IniPackage.Key.Product.ToString()+i.ToString(), "", iniPath);

				// Items that fail the version or server-file check are dropped, so the list can be
				// shorter than Count, or empty.
				OldProductItem item = new OldProductItem(key, 0, iniPath);
				if (item.VerifyConfig(protocol))
				{
					Add(item);
				}
			}
		}

		public override int GetPossibleBeginDelta()
		{
			return 0;
		}
		public override int GetPossibleEndDelta()
		{
			return 0;
		}

		public override void WriteUpdateVersion()
		{
			foreach (OldProductItem item in this)
			{
				RegistryKey key = null;
				RegistryConfig.OpenWriteUpdateHKLM(ref key, item.GetProductName());
				if(key != null)
				{
					// Stored as a DWORD. If the writable key cannot be opened, the item is skipped
					// silently.
					key.SetValue(_RegistryProduct_Old.Key.ProductVersion.ToString(), item.ProductVersion
						, Microsoft.Win32.RegistryValueKind.DWord);
					key.Close();
				}
			}
		}
	}
}
