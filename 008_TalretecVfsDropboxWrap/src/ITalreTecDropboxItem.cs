using System;
using System.Runtime.InteropServices;

namespace Talretec.Vfs.DropboxWrap
{
    [ComVisible(true)]
    [Guid("F209118F-D4CB-426B-9117-4615E9DAAD7C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITalretecDropboxItem
    {
        /// <summary>
        /// 항목의 이름을 반환합니다.
        /// </summary>
        /// <returns></returns>
        string GetName();


        /// <summary>
        /// 드롭박스 루트로부터의 경로를 반환합니다.
        /// </summary>
        /// <returns></returns>
        string GetPath();


        /// <summary>
        /// 웹 상의 URL을 반환합니다.
        /// </summary>
        /// <returns></returns>
        string GetURL();


        /// <summary>
        /// 폴더인지 파일인지 확인합니다.
        /// </summary>
        /// <returns></returns>
        bool IsFile();



        /// <summary>
        /// 항목(폴더 또는 파일)의 크기(바이트 단위)를 반환합니다.
        /// </summary>
        /// <returns></returns>
        long GetSize();

        /// <summary>
        /// 항목(폴더 또는 파일)의 최종 수정 시간을 문자열로 반환합니다.
        /// </summary>
        /// <returns></returns>
        string GetLastModifiedTime();
    }
}
