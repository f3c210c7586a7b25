using System;
using System.Runtime.InteropServices;

namespace Talretec.Vfs.DropboxWrap
{
    [ComVisible(true)]
	[Guid("4BB71CC9-8C92-44B8-8FE8-BAF904FAC48A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITalretecDropboxCurrent
	{
        /// <summary>
        /// 현재 디렉토리를 지정합니다.
        /// </summary>
        /// <param name="path">지정할 디렉토리 경로.</param>
        /// <returns></returns>
        ITalretecDropboxItem SetCurrentPath(string path);

        /// <summary>
        /// 현재 디렉토리를 반환합니다.
        /// </summary>
        /// <returns></returns>
        string GetCurrentPath();

        /// <summary>
        /// 현재 디렉토리의 내용을 다시 읽어옵니다.
        /// </summary>
        void Refresh();

        /// <summary>
        /// 현재 디렉토리의 항목(폴더 및 파일) 개수를 반환합니다.
        /// </summary>
        /// <returns></returns>
        int GetItemCount();

        /// <summary>
        /// index로 지정된 항목(폴더 또는 파일)의 인터페이스를 반환합니다.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        ITalretecDropboxItem GetItemAt(int index);

        /// <summary>
        /// 지정된 경로에 해당하는 항목(폴더 또는 파일)의 인터페이스를 반환합니다.
        /// 경로는 현재 디렉토리로부터의 상대 경로이거나 절대 경로일 수 있습니다.
        /// 절대 경로인 경우 Current Path의 최상위 폴더로 되돌아갈 수 없습니다.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        ITalretecDropboxItem GetItemFromPath(string path);

        /// <summary>
        /// 현재 디렉토리에서 새 폴더를 생성합니다.
        /// 같은 이름의 폴더나 파일이 존재하는 경우 false를 반환합니다.
        /// </summary>
        /// <param name="newFolderName">생성할 폴더의 이름. 현재 디렉토리로부터의 상대, 절대 경로.</param>
        /// <returns></returns>
        bool CreateFolder(string newFolderName);

        /// <summary>
        /// deleteName에 해당하는 항목(폴더 또는 파일)을 삭제합니다.
        /// </summary>
        /// <param name="deleteName">지울 항목의 이름. 현재 디렉토리로부터의 상대, 절대 경료</param>
        /// <returns></returns>
        bool Delete(string deleteName);

        /// <summary>
        /// 항목을 새 이름으로 변경합니다.
        /// 경로는 현재 디렉토리로부터의 상대, 절대 경로일 수 있습니다.
        /// </summary>
        /// <param name="oldName">원래 이름. 경로 지정 가능.</param>
        /// <param name="newName">새 이름. 경로 지정 가능.</param>
        /// <returns></returns>
        bool Rename(string oldName, string newName);
    }
}
