using System;
using System.Collections;
using Talretec.Update.Filter;
using Talretec.Update.Util;

namespace Talretec.Update.Control.Prepare
{
	/// <summary>
	/// Summary description for CheckDiskSpace.
	/// </summary>
	internal class CheckDiskSpace
	{
		#region Public Methods

		public CheckDiskSpace()
		{
		}
		public bool IsOK()
		{
			foreach (DriveInformation item in m_disk)
			{
				System.IO.DriveInfo info = new System.IO.DriveInfo(item.DriveName);
				if (info == null)
				{ 
					return false; 
				}
				if (info.TotalFreeSpace <= item.RequirementSize)
				{
					return false;
				}
			}
			return true;
		}
		public void AddTarget(object obj)
		{
			if (obj == null)
			{
				return;
			}
			IPrdocutItemBase item = obj as IPrdocutItemBase;
			if (item != null)
			{
				ResearchItem(item);
			}
		}

		#endregion
		#region Private Methods


		private void ResearchItem(Filter.IPrdocutItemBase item)
		{
			//다운로드 파일 추가.
			if (item.IsRemoveMark())
			{
				return;
			}

			long minimumSpace = 0;

			//다운로드 폴더 검사
			DriveInformation download = GetDisk(Path.GetDownloadTempPath()); 

			//다운로드하는 곳은 넉넉하게 50퍼 더한다.
			minimumSpace = (long)(item.GetDownloadSize() * 1.5);
			download.RequirementSize += (item.GetDownloadSize() + minimumSpace);

			string path = item.GetInstalledPath();

			//신규이고, 미설치이면, 다운로드 폴더의 흔적만 더하면 된다.
			if (item.IsNewReleae() && !item.IsInstalled())
			{
				download.RequirementSize += minimumSpace;
				return;
			}
			
			//설치되어있으면, 다운로드 폴더와 설치 폴더를 합친다.
			if (!path.Equals(String.Empty))
			{
				DriveInformation install = GetDisk(path);
				install.RequirementSize += minimumSpace;
			}
			//설치되어 있지 않는 경우 
			//new는 이미 처리되었으므로 , 아무 값이 없다. 강제 업그레이드인 경우
			else
			{
				download.RequirementSize += minimumSpace;
			}
		}

		/// <param name="path">
		/// 경로 이름 예) c:\hi
		/// </param>
		private DriveInformation GetDisk(string path)
		{
			foreach (DriveInformation item in m_disk)
			{
				if (item.IsEqualDrive(path))
				{
					return item;
				}
			}
			DriveInformation info = new DriveInformation(path);
			m_disk.Add(info);
			return info;
		}

		private class DriveInformation
		{
			#region Public Methods
			public string DriveName 
			{
				get
				{
					return m_drive;
				}
			}

			public long RequirementSize;
			public DriveInformation(string drive)
			{
				//드라이브 문자 1자만 남긴다.
				if (1 < drive.Length)
				{
					drive = drive.Remove(1);
				}
				m_drive = drive;
			}

			public bool IsEqualDrive(string path)
			{
				//파일 이름만있는 경우 
				if(path == String.Empty)
				{
					return false;
				}

				//나머지가 길다면 1자 처리
				if (1 < path.Length)
				{
					path = path.Remove(1);
				}

				if (m_drive.ToLower() != path.ToLower())
				{
					return false;
				}
				return true;
			}

			#endregion
			#region Private Methods

			#endregion
			#region Private Fields
			private string m_drive;
			#endregion
		}

		#endregion
		#region Private Fields

		private ArrayList m_disk = new ArrayList();

		#endregion
	}
}
