using System;
using System.Runtime.InteropServices;

namespace Talretec.Vfs.DropboxWrap
{
    [ComVisible(true)]
    [Guid("6BEB94A6-F618-4110-BFF9-8946BC57FAEF")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITalretecDropboxCertify
	{
        /// <summary>
        /// 제품 인증을 받은 사용자는 제품 관련 정보를 받습니다.
        /// </summary>
        /// <param name="productInfo">제품 정보.</param>
        /// <returns></returns>
        bool SetValidProduct(string productInfo);

        /// <summary>
        /// 제품 사용이 완료되면 호출하세요
        /// </summary>
        /// <param name="productInfo"></param>
        void ClearValidProduct(string productInfo, string account);
    }
}
