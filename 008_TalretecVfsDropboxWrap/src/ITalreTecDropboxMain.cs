using System.Runtime.InteropServices;

namespace Talretec.Vfs.DropboxWrap
{
    [ComVisible(true)]
    [Guid("581B705D-43B9-4DE0-A054-9DAF852E07D1")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITalretecDropboxMain
	{
        /// <summary>
        /// 드롭박스를 오픈합니다.
        /// </summary>
        /// <returns></returns>
        bool Open();

        /// <summary>
        /// 드롭박스를 닫습니다.
        /// </summary>
        void Close();

        /// <summary>
        /// 드롭박스가 오픈되어있는지 확인합니다.
        /// </summary>
        /// <returns></returns>
        bool IsOpen();

        /// <summary>
        /// Window의 Handle을 지정합니다.
        /// </summary>
        /// <param name="handle"></param>
        void SeParentWin32Handle(long handle);

        /// <summary>
		/// 드롭박스의 계정 정보를 반환합니다.
		/// </summary>
		/// <returns></returns>
        string GetAccountEMail();

        /// <summary>
        /// 드롭박스에서 발생한 마지막 오류 메시지를 반환합니다.
        /// </summary>
        /// <returns></returns>
        string GetLastErrorMessage();

        /// <summary>
        /// 웹에서 사용하는 루트 URL을 반환합니다.
        /// </summary>
        /// <returns></returns>
        string GetRootURL();

        /// <summary>
        /// path에 해당하는 항목(폴더 또는 파일)이 존재하는지 확인합니다.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool IsExist(string path);

        /// <summary>
        /// 현재 디렉토리 인터페이스를 반환합니다.
        /// </summary>
        /// <returns></returns>
        ITalretecDropboxCurrent GetCurrent();

        /// <summary>
        /// 파일 전송용 인터페이스를 반환합니다.
        /// </summary>
        /// <returns></returns>
        ITalretecDropboxFileTransfer GetFileTransfer();
    }
}
