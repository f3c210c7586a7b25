/*
 * Keeps an append-only undo journal for an update. Before a file is replaced it is moved or copied
 * to a backup path and "original::backup" is appended; a path with no backup is recorded bare so
 * it gets deleted, and when its folder is missing the topmost missing folder is recorded instead.
 * Registry values and keys are saved as multi-line blocks between the Begin.Reg and End.Reg
 * markers. Each record is also written alone to a .tmp file, so RecoverRecFile can re-append it if
 * the journal's last record differs. DoRollback replays the journal in written order, deleting new
 * items and restoring backups and registry entries.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Talretec.Update.Util;
using Path = Talretec.Update.Util.Path;

namespace Talretec.Update.Core
{
  internal class Rollback
  {
    /// <summary>
    /// Marker lines around a multi-line registry record; _GetLastRecord and DoRollback use them to
    /// tell registry blocks from one-line file records.
    /// </summary>
    const string BEGIN_REG = "<Begin.Reg>"; 
    const string END_REG = "<End.Reg>";

    string m_path = "";

    /// <summary>
    /// Backslash-terminated folders already recorded as missing; paths starting with one are
    /// skipped, because deleting that folder on rollback removes them too.
    /// </summary>
    ArrayList m_skipDirectory;    	
    /// <summary>
    /// Original paths journaled by this instance, so each appears at most once; registry records
    /// are deduplicated the same way in the next list.
    /// </summary>
    List<string> m_rollbackFile;
    List<string> m_rollbackRegistry;
    private string m_tmpRecFile;
    /// <summary>
    /// False only while _RecoverRecord re-appends a record, so the .tmp it recovers from is neither
    /// overwritten nor deleted meanwhile.
    /// </summary>
    private bool m_tmpSave;

    public Rollback( string downloadPath )
    {
      this.m_path = Path.AddBackslash( downloadPath ) + "TalretecUpdateRollback.rec";
      this.m_rollbackFile = new List<string>();

      this.m_tmpRecFile = m_path + ".tmp";
      this.m_tmpSave = true;

      this.m_rollbackRegistry = new List<string>();
    }

    ~Rollback()
    {
    }

    /// <summary>
    /// Returns true when a non-empty .tmp held a record, whether or not it had to be re-appended;
    /// an empty .tmp is just deleted.
    /// </summary>
    public bool RecoverRecFile()
    {
      //  tmp파일이 있는지 확인
      FileInfo fi = new FileInfo( this.m_tmpRecFile );
      if ( !fi.Exists ) {
        return false;
      }

      //  tmp파일이 크기가 0이면 false리턴
      if ( fi.Length == 0 ) {
        fi.Delete();
        return false;
      }

      bool ret = _RecoverRecord();

      fi.Delete();

      return ret;
    }

    bool _RecoverRecord()
    {
      // Example: the .tmp holds C:\App\a.dll::C:\Dl\bk\a.dll and the journal ends with another
      // line, so that record is appended to the journal.
      string oriRecord = _GetLastRecord( m_tmpRecFile );

      if ( oriRecord.Length == 0 ) {
        //  복구할 항목이 없는 경우 정상 종료
        return false;
      }

      string record = _GetLastRecord( m_path );

      if ( record.Length == 0 ||
        record != oriRecord ) {
        m_tmpSave = false;

        Record( oriRecord );

        m_tmpSave = true;
      }

      return true;
    }

    /// <summary>
    /// Returns the last record, either one line or a registry block whose lines from Begin.Reg
    /// through End.Reg are joined with "\n". That is the same shape AddRegistryValue builds, so
    /// _RecoverRecord can compare the two directly. An empty file yields "".
    /// </summary>
    string _GetLastRecord( string path )
    {
      StreamReader rollbackStream;
      string readLine;
      string lastRecord = "";

      bool bRegRecord = false;

      rollbackStream = new StreamReader( path, Encoding.Default );

      if ( rollbackStream != null ) {
        rollbackStream.BaseStream.Seek( 0, SeekOrigin.Begin );

        //  파일 끝까지 읽으며 마지막으로 기록된 레코드를 찾음
        while ( rollbackStream.Peek() > -1 ) {
          readLine = rollbackStream.ReadLine();

          if ( bRegRecord ) {
            lastRecord += "\n" + readLine;

            if ( readLine == END_REG ) {
              bRegRecord = false;
            }
          }
          else {
            lastRecord = readLine;

            if ( readLine == BEGIN_REG ) {
              bRegRecord = true;
            }
          }
        }

        rollbackStream.Close();
      }

      return lastRecord;
    }

    /// <summary>
    /// Opens without append, so the .tmp holds only the newest record. Callers write it before the
    /// journal line, so a stop between the two writes leaves a record RecoverRecFile can restore.
    /// </summary>
    private void TmpWriteLine( string str )
    {
      if ( !m_tmpSave ) {
        return;
      }

      StreamWriter writer;
      writer = new StreamWriter( m_tmpRecFile, false, System.Text.Encoding.Default );
      if ( null != writer ) {
        writer.WriteLine( str );
        writer.Close();
      }
    }

    public void ClearTmpRec()
    {
      if ( !m_tmpSave ) {
        return;
      }

      FileInfo fi = new FileInfo( m_tmpRecFile );
      if ( fi.Exists ) {
        fi.Delete();
      }
    }

    /// <summary>
    /// Records a path with no backup, which DoRollback deletes. If the path's folder is missing,
    /// only the topmost missing folder is recorded.
    /// </summary>
    void Add( string originalPath )
    {
      FileInfo fi= new FileInfo( originalPath );

      if ( !fi.Directory.Exists ) {
        RecordNoExistDirectory( fi.Directory );
        return;
      }

      if ( IsInSkipDirectory( originalPath ) ) {
        return;
      }

      RecordRollbackFile( originalPath, null );
    }

    //  rollback정보를 기록한다
    //  originalPath   : 원본파일
    //  rollbackpath   : 백업파일
    //  remain         : 리턴시 기존 파일을 유지하는가? false인 경우 rollbakcpath로 이동
    //                   true인 경우 복사 
    public void Add( string originalPath, string rollbackPath, bool remain )
    {
      //  백업파일이 없는 경우.
      if ( rollbackPath == null ) {
        Add( originalPath );
        return;
      }

      if ( rollbackPath.Length == 0 ) {
        Add( originalPath );
        return;
      }

      if ( IsInSkipDirectory( originalPath ) ) {
        return;
      }

      // Only an existing original gets a backup. If the backup file already exists, nothing is
      // moved, copied or recorded. A missing original falls back to a bare record.
      if ( File.Exists( originalPath ) ) {
        //  롤백 대상 파일이 존재하면
        if ( !File.Exists( rollbackPath ) ) {
          //  롤백파일이 없으면

          //  임시파일을 저장할 디렉토리 생성
          FileInfo rbfi = new FileInfo( rollbackPath );
          rbfi.Directory.Create();

          //  이동 또는 복사 수행
          if ( remain ) {
            File.Copy( originalPath, rollbackPath, true );
          }
          else {
            File.Move( originalPath, rollbackPath );
          }

          // Written after the move or copy, so a failing File.Copy or File.Move throws before
          // anything is journaled.
          RecordRollbackFile( originalPath, rollbackPath );
        }
      }
      else {
        Add( originalPath );
      }
    }

    /// <summary>
    /// Prefix test. Entries end with a backslash, so C:\App\new\ matches C:\App\new\x.dll but not
    /// C:\App\newer\x.dll.
    /// </summary>
    bool IsInSkipDirectory( string path )
    {
      if ( m_skipDirectory == null )
        return false;

      foreach ( string dir in m_skipDirectory ) {
        if ( path.IndexOf( dir ) == 0 ) {
          return true;
        }
      }

      return false;
    }

    void RecordRollbackFile( string originalPath, string rollbackPath )
    {
      if ( m_rollbackFile.Contains( originalPath ) ) {
        return;
      }

      m_rollbackFile.Add( originalPath );

      string record;
      if ( rollbackPath == null ) {
        record = string.Format( "{0}", originalPath );
      }
      else {
        record = string.Format( "{0}{1}{2}", originalPath, "::", rollbackPath );
      }

      StreamWriter rollbackStream;
      rollbackStream = new StreamWriter( m_path, true, System.Text.Encoding.Default );
      if ( null != rollbackStream ) {
        TmpWriteLine( record );
        rollbackStream.WriteLine( record );
        rollbackStream.Close();
      }
    }

    /// <summary>
    /// Walks up to the highest ancestor that is still missing. Example: for C:\App\new\sub where
    /// only C:\App exists, the loop passes sub and new, stops at App, and records C:\App\new.
    /// </summary>
    void RecordNoExistDirectory( DirectoryInfo current )
    {
      if ( current.Exists ) {
        return;
      }

      DirectoryInfo deleteRecordChildDir = current;
      do {
        if ( !current.Exists ) {
          deleteRecordChildDir = current;
          current = current.Parent;
        }
        else {
          current = null;
        }
      } while ( current != null );

      StreamWriter rollbackStream;
      rollbackStream = new StreamWriter( m_path, true, System.Text.Encoding.Default );
      if ( null != rollbackStream ) {
        TmpWriteLine( deleteRecordChildDir.FullName );
        rollbackStream.WriteLine( deleteRecordChildDir.FullName );
        rollbackStream.Close();
      }

      string deleteRecordChildDirFullName = Path.AddBackslash( deleteRecordChildDir.FullName );
      if ( null == m_skipDirectory ) {
        m_skipDirectory = new ArrayList();
      }

      m_skipDirectory.Add( deleteRecordChildDirFullName );
    }

    /// <summary>
    /// Appends without touching the dedup lists. It is only called from _RecoverRecord while
    /// m_tmpSave is false, so TmpWriteLine does nothing here.
    /// </summary>
    void Record( string value )
    {
      StreamWriter rollbackStream;
      rollbackStream = new StreamWriter( m_path, true, System.Text.Encoding.Default );
      if ( null != rollbackStream ) {
        TmpWriteLine( value );
        rollbackStream.WriteLine( value );
        rollbackStream.Close();
      }
    }

    void RecordRollbackRegistry( string record )
    {
      if ( m_rollbackRegistry.Contains( record ) ) {
        return;
      }

      m_rollbackRegistry.Add( record );

      StreamWriter rollbackStream;
      rollbackStream = new StreamWriter( m_path, true, System.Text.Encoding.Default );
      if ( null != rollbackStream ) {
        TmpWriteLine( record );
        rollbackStream.WriteLine( record );
        rollbackStream.Close();
      }
    }

    //  rollback 대상 레지스트리를 저장한다. 
    //  regkey    : rollback대사인 레지스트리의 키
    public void AddRegistry( RegistryKey regkey )
    {
      if ( regkey == null )
        return;

      foreach ( string value in regkey.GetValueNames() ) {
        AddRegistryValue( regkey, value );
      }

      foreach ( string s in regkey.GetSubKeyNames() ) {
        AddRegistrySubKey( regkey, s );
      }
    }

    public void AddRegistrySubKey( RegistryKey regkey, string subkey )
    {
      if ( regkey == null )
        return;

      // A subkey that doesn't exist yet is saved as a key-path-only block, which rollback turns
      // into deleting that key tree.
      RegistryKey subRegKey = regkey.OpenSubKey( subkey );
      if ( null == subRegKey ) {
        string record = BEGIN_REG + "\n" + regkey.ToString() + "\\" + subkey;
        record += ( "\n" + END_REG );
        RecordRollbackRegistry( record );
        return;
      }

      try {
        AddRegistry( subRegKey );
      }
      finally {
        subRegKey.Close();
      }
    }

    public void AddRegistryValue( RegistryKey regkey, string name )
    {
      if ( regkey == null )
        return;

      // DoNotExpandEnvironmentNames keeps %VAR% text as stored, so an expandable string is
      // restored literally rather than pre-expanded.
      object value = regkey.GetValue( name, null, RegistryValueOptions.DoNotExpandEnvironmentNames );
      string record;
      if ( null != value ) {
        //  binary and multi-string values are written as one line: base64, and the strings joined by '\0'
        if ( value is byte[] )
          value = Convert.ToBase64String( ( byte[] )value );
        else if ( value is string[] )
          value = string.Join( "\0", ( string[] )value );
        // Existing value block: key path, name, value and kind name. A missing value gets only key
        // and name below, which rollback turns into DeleteValue.
        record = BEGIN_REG;
        record += ( "\n" + regkey.ToString() );
        record += ( "\n" + name );
        record += ( "\n" + value );
        record += ( "\n" + regkey.GetValueKind( name ) );
        record += ( "\n" + END_REG );
        RecordRollbackRegistry( record );
        return;
      }

      record = BEGIN_REG;
      record += ( "\n" + regkey.ToString() );
      record += ( "\n" + name );
      record += ( "\n" + END_REG );
      RecordRollbackRegistry( record );
    }

    //  rollback used to general file and directory
    public void DoRollback()
    {
      //  Rollback 파일이 없는 경우 함수 종료
      if ( !File.Exists( m_path ) )
        return;

      StreamReader rollbackStream;
      rollbackStream = new StreamReader( m_path, Encoding.Default );
      try {
        rollbackStream.BaseStream.Seek( 0, SeekOrigin.Begin );

        //  파일 끝까지 읽으며 Rollback을 수행한다.
        while ( rollbackStream.Peek() > -1 ) {
          string readLine = rollbackStream.ReadLine();

          if ( readLine == BEGIN_REG ) {
            ApplyRolbackRegistry( rollbackStream );
          }
          else {
            ApplyRollback( readLine );
          }
        }
      }
      finally {
        rollbackStream.Close();
      }
    }

    //  read의 형식에 맞추어 Rollback
    void ApplyRollback( string readLine )
    {
      int index;
      string path = null;
      string orgpath = null;

      //  처리하는 파일에 백업본이 포함되어있는지 확인
      index = readLine.IndexOf( "::" );
      if ( index < 0 ) {
        //  백업본이 없는 경우
        if ( Directory.Exists( readLine ) ) {
          //  디렉토리 존재시 디렉토리 제거
          Path.UncheckReadonly( new DirectoryInfo( readLine ), true );
          Directory.Delete( readLine, true );
        }
        else if ( File.Exists( readLine ) ) {
          //  파일 존재시 파일 제거
          path = readLine;

          Path.UncheckReadonly( path );
          File.SetAttributes( path, FileAttributes.Normal );
          File.Delete( path );
        }
      }
      else {
        // Splits at the first "::". Example: C:\App\a.dll::C:\Dl\bk\a.dll gives path C:\App\a.dll
        // and orgpath, the backup, C:\Dl\bk\a.dll. If the backup is gone, nothing is done.
        path = readLine.Substring( 0, index );
        orgpath = readLine.Substring( index + string.Format( "{0}", "::" ).Length );

        //  백업본 존재시
        if ( File.Exists( orgpath ) ) {
          //  Rollback 대상 파일이 현재 일치파일에 포함되어 있지 않은 파일인 경우 삭제
          if ( File.Exists( path ) ) {
            Path.UncheckReadonly( path );
            File.SetAttributes( path, FileAttributes.Normal );
            File.Delete( path );
          }

          //  백업본으로 롤백한다.
          File.Move( orgpath, path );
        }
      }
    }

    void ApplyRolbackRegistry( StreamReader rollbackStream )
    {
      int line = 0;
      string readLine;

      //  기록 정보를 읽는다.
      string key = "";
      string name = "";
      string value = "";
      string kind = "";

      // Collects up to four lines before End.Reg. Extra lines only raise the count.
      while ( rollbackStream.Peek() > -1 ) {
        readLine = rollbackStream.ReadLine();
        if ( readLine == END_REG )
          break;

        switch ( line ) {
          case 0: { key = readLine; break; }
          case 1: { name = readLine; break; }
          case 2: { value = readLine; break; }
          case 3: { kind = readLine; break; }
        }

        ++line;
      }

      // A null key means an unknown hive, a key that can't be opened, or a key that no longer
      // exists, and the record is skipped.
      RegistryKey regkey = StringKeyToRegistryKey( key );
      if ( null == regkey )
        return;

      //  Rollback 수행
      --line;
      try {
        switch ( line ) {
          case 0: DeleteRegistryKey( regkey ); break;
          case 1: regkey.DeleteValue( name ); break;
          //  처리하는 변환시점에서는 value가 string 타입임을 전제하여 작업함
          case 2: regkey.SetValue( name, value ); break;
          case 3: {
            RegistryValueKind valueKind = StringToRegistryValueKind( kind );
            // Binary and MultiString are decoded from the base64 and "\0"-joined forms
            // AddRegistryValue wrote. Other kinds pass the text with the saved kind.
            if ( valueKind == RegistryValueKind.Binary )
              regkey.SetValue( name, Convert.FromBase64String( value ), valueKind );
            else if ( valueKind == RegistryValueKind.MultiString )
              regkey.SetValue( name, value.Split( '\0' ), valueKind );
            else
              regkey.SetValue( name, value, valueKind );
            break;
          }
        }
      }
      finally {
        regkey.Close();
      }
    }

    /// <summary>
    /// Matches the hive name at the start of the text produced by RegistryKey.ToString, strips it
    /// and the following backslash, and opens the rest writable. Example:
    /// HKEY_CURRENT_USER\Software\X opens Software\X under CurrentUser.
    /// </summary>
    RegistryKey StringKeyToRegistryKey( string key )
    {
      RegistryKey regkey = null;
      RegistryKey baseRegKey = null;

      if ( key.IndexOf( Registry.ClassesRoot.ToString() ) == 0 ) {
        baseRegKey = Registry.ClassesRoot;
      }
      else if ( key.IndexOf( Registry.CurrentConfig.ToString() ) == 0 ) {
        baseRegKey = Registry.CurrentConfig;
      }
      else if ( key.IndexOf( Registry.CurrentUser.ToString() ) == 0 ) {
        baseRegKey = Registry.CurrentUser;
      }
      else if ( key.IndexOf( Registry.DynData.ToString() ) == 0 ) {
        baseRegKey = Registry.DynData;
      }
      else if ( key.IndexOf( Registry.LocalMachine.ToString() ) == 0 ) {
        baseRegKey = Registry.LocalMachine;
      }
      else if ( key.IndexOf( Registry.PerformanceData.ToString() ) == 0 ) {
        baseRegKey = Registry.PerformanceData;
      }

      if ( null != baseRegKey ) {
        key = key.Remove( 0, baseRegKey.ToString().Length + 1 );
        regkey = baseRegKey.OpenSubKey( key, true );
      }

      return regkey;
    }

    /// <summary>
    /// A key can't delete itself, so the parent path is reopened and the child tree deleted from
    /// it. Example: HKEY_CURRENT_USER\Software\X reopens HKEY_CURRENT_USER\Software and deletes X.
    /// A path with no backslash is skipped.
    /// </summary>
    void DeleteRegistryKey( RegistryKey key )
    {
      string root;
      string keyname = "";

      root = key.ToString();
      int lastIndex = root.LastIndexOf( @"\" );
      if ( lastIndex <= 0 )
        return;

      keyname = root.Substring( lastIndex + 1 );
      key = StringKeyToRegistryKey( root.Remove( lastIndex ) );

      if ( null != key ) {
        key.DeleteSubKeyTree( keyname );
        key.Close();
      }
    }

    /// <summary>
    /// Parses the enum name written by AddRegistryValue, such as DWord; any name that fails to
    /// parse falls back to String.
    /// </summary>
    RegistryValueKind StringToRegistryValueKind( string kind )
    {
      Object result = null;

      try {
        result = Enum.Parse( typeof( RegistryValueKind ), kind );
      }
      catch {
        return RegistryValueKind.String;
      }

      if ( result != null && result.GetType() == typeof( RegistryValueKind ) ) {
        return ( RegistryValueKind )result;
      }

      return RegistryValueKind.String;
    }

  }//  class
}//  namespace
