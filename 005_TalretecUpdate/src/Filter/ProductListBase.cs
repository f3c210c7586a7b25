/*
 * Abstract ArrayList of product items plus package-level values. Subclasses fill the list and
 * supply the delta bounds and the registry write-back.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using Talretec.Update.Util;
using Talretec.Win32;

namespace Talretec.Update.Filter
{
	/// <summary>
	/// Summary description for ProductListBase.
	/// </summary>
	public abstract class ProductListBase : ArrayList
	{
		#region Public Methods

		public string PackageName { get; protected set; }

		public string ReleaseProject { get; protected set; }
		
		public int ReleaseDelta { get; protected set; }

		public string DownloadRoot { get; protected set; }

		public abstract int GetPossibleBeginDelta();

		public abstract int GetPossibleEndDelta();

		public abstract void WriteUpdateVersion();

		public bool m_network_fail = false;

		/// <summary>
		/// Returns false unless a subclass overrides it.
		/// </summary>
		public virtual bool GetOnlySelfUpdate()
		{
			return false;
		}

		#endregion
		#region Protected Methods

		/// <summary>
		/// Defaults are empty names, delta 0 and the download temp path as download root; subclass
		/// constructors may overwrite them.
		/// </summary>
		protected ProductListBase()
		{
			PackageName = String.Empty;
			ReleaseProject = String.Empty;
			ReleaseDelta = 0;
			DownloadRoot = Path.GetDownloadTempPath();
		}

		#endregion
	}
}
