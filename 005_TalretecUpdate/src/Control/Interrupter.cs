/*
 * A process-wide pause and stop gate for worker threads. Hold closes a shared manual-reset event,
 * Continue reopens it, and WaitInterrupter blocks a caller until it is open. Once SetAbort raises
 * the abort flag, Hold, Continue and waiting are skipped until SetContinue clears the flag.
 * IsRunConditoinOK and IsAbortedRun_WithEvent pass the gate and then report the flag.
 */
using System.Threading;

namespace Talretec.Update.Control
{
  internal class Interrupter
  {
    bool m_abort;
    ManualResetEvent[] m_interrutpEvent = new ManualResetEvent[]{  new ManualResetEvent(true) };

    static readonly int m_indexHold = 0;

    static Interrupter m_this = new Interrupter();

    private Interrupter()
    {
      m_interrutpEvent[m_indexHold].Set();
    }

    public static void Hold()
    {
      if ( !IsAbort() ) {
        m_this.m_interrutpEvent[m_indexHold].Reset();
      }
    }

    public static void Continue()
    {
      if ( !IsAbort() ) {
        m_this.m_interrutpEvent[m_indexHold].Set();
      }
    }

    public static void SetContinue()
    {
      m_this.m_abort = false;
    }

    public static void WaitInterrupter()
    {
      if ( !IsAbort() ) {
        WaitHandle.WaitAny( m_this.m_interrutpEvent );
      }
    }

    public static void SetAbort()
    {
      //  Abort시 Hold되어 있던 쓰레드도 강제 진행한다.
      Continue();

      m_this.m_abort = true;
    }

    public static bool IsAbort()
    {
      return m_this.m_abort;
    }

    public static bool IsRunConditoinOK()
    {
      // Blocks while held; SetAbort opens the gate before raising the flag, so threads blocked
      // here are released.
      WaitInterrupter();

      if ( IsAbort() ) {
        return false;
      }

      return true;
    }

    public static bool IsAbortedRun_WithEvent()
    {
      if ( !IsRunConditoinOK() ) {
        UpdateLog.WriteLog( "[Abort]", "Abort" );
        return true;
      }

      return false;
    }
  }//  Interrupter
}//  Talretec.Update.Control
