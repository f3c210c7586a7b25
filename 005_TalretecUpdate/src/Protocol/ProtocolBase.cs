/*
 * The default behaviour of an update-server protocol. Each public method is virtual, and its body
 * only returns a fixed value or does nothing, so a derived protocol overrides just what it
 * supports. Initialize and the two download methods return Error_Fail_Protocol_Initialize, the
 * four Report methods return Error_Unknown_Update_Server, and IsExist reports false with length 0.
 * The CDN and version lookups return OK without writing their ref arguments, GetKey and
 * GetRegServerPath return "", and the setters do nothing. The protected constructor means
 * instances come only from derived classes. The parameterless Initialize forwards with an empty
 * product name, so overriding the one-argument form also serves callers of the other.
 */
using Talretec.Update.Control;

namespace Talretec.Update.Protocol
{
  class ProtocolBase
  {
    protected ProtocolBase() { }

    public virtual UpdateServerResult Initialize()
    {
      return Initialize("");
    }

    public virtual UpdateServerResult Initialize(string productName)
    {
      return UpdateServerResult.Error_Fail_Protocol_Initialize;
    }

    public virtual UpdateServerResult DownloadFile(string filepath, string localPath)
    {
      return UpdateServerResult.Error_Fail_Protocol_Initialize;
    }

    public virtual UpdateServerResult DeltaError_DownloadFile(string filepath, string localPath)
    {
      return UpdateServerResult.Error_Fail_Protocol_Initialize;
    }

    public virtual UpdateServerResult ReportNetfficeAuthStatus(string uniqueID, string serial, string netfficeID, int time)
    {
      return UpdateServerResult.Error_Unknown_Update_Server;
    }

    public virtual UpdateServerResult ReportPatchStatus(string uniqueID, string curPatch, bool status, int time)
    {
      return UpdateServerResult.Error_Unknown_Update_Server;
    }

    public virtual UpdateServerResult ReportDownloadStatus(string uniqueID, string curPatch, string newPatch, bool status, int time)
    {
      return UpdateServerResult.Error_Unknown_Update_Server;
    }

    public virtual UpdateServerResult ReportUpdateStatus(string uniqueID, string curPatch, string newPatch, bool status, int time)
    {
      return UpdateServerResult.Error_Unknown_Update_Server;
    }

    public virtual bool IsExist(string filepath)
    {
      return false;
    }

    public virtual bool IsExist(string filepath, out long length)
    {
      length = 0;
      return false;
    }

    public virtual void SetSubDirectory(string subDirectory) { }
    public virtual UpdateServerResult GetCDN(string productName, ref string cdnPath, ref string encodingKey, ref int delayTime) { return UpdateServerResult.OK; }
    public virtual void SetCDN(string cdnPath) { }
    public virtual string GetKey() { return ""; }
    public virtual void SetKey(string encodingKey) { }
    public virtual UpdateServerResult GetServerProductVersion(string urlServer, string product, ref string project, ref string delta, ref int delayTime) { return UpdateServerResult.OK; }
    public virtual UpdateServerResult GetServerProductUrl_Key_Version(string urlServer, string product, ref string project, ref string delta, ref string encodingkey, ref string cdnpath, ref int delayTime) { return UpdateServerResult.OK; }

    public virtual string GetRegServerPath()
    {
      return "";
    }
  }//  class
}//  Talretec.Update.Procotol
