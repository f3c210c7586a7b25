/*
 * Example host of the update engine: it does the updater window's (007) part and no more. It creates
 * UpdateMain, prints each Notify event, and runs the commands typed on its input, one a line:
 *   check, autorun, list, installed, info, status, update, resume, rollback, selfupdate,
 *   pause, continue, abort, wait, clear, quit
 * "update" and "resume" run on a worker thread so that pause, continue and abort can be typed meanwhile;
 * "wait" waits for it. The engine reads its settings from the registry (MONO_REGISTRY_PATH).
 */
using System;
using System.Threading;
using Talretec.Update.Control;

namespace UpdateHost
{
	/// <summary>
	/// Reads commands until input ends or "quit". It runs at most one update job on a worker thread
	/// and joins it before exiting.
	/// </summary>
	class Program
	{
		static UpdateMain s_engine;
		/// <summary>
		/// Null when no job is running; Start and Wait are the only places that change it.
		/// </summary>
		static Thread s_worker;

		static void Main(string[] args)
		{
			s_engine = new UpdateMain();
			s_engine.Notify += delegate(UpdateControlEventArgs e)
			{
				// Progress notifications are skipped so that state changes stay readable.
				if (e.State != UpdateControlEventArgs.States.Progress)
					Console.WriteLine("notify: {0} {1} {2}", e.State, e.Result, e.Value);
			};
			Status();

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string command = line.Trim();
				if (command.Length == 0)
					continue;
				Console.WriteLine("> " + command);
				// After "quit", Main still waits for a running update before returning.
				if (command == "quit")
					break;
				// An exception from a command is printed and the loop goes on; exceptions on the
				// worker thread are not caught here.
				try
				{
					Run(command);
				}
				catch (Exception e)
				{
					Console.WriteLine("{0}: {1}", command, e.Message);
				}
			}
			Wait();
		}

		static void Run(string command)
		{
			switch (command)
			{
				// The list is printed after Research, so it shows the result of this check.
				case "check": Console.WriteLine("check: " + s_engine.Research()); List(); break;
				case "autorun": Console.WriteLine("autorun: " + s_engine.IsOccurUpdate()); break;
				case "list": List(); break;
				case "installed": Installed(); break;
				case "info": Info(); break;
				case "status": Status(); break;
				case "update": Start(Update); break;
				case "resume": Start(Resume); break;
				// Always-rollback mode is switched on before DoRollback is called.
				case "rollback": s_engine.SetAlwaysRollbackMode(true); Console.WriteLine("rollback: " + s_engine.DoRollback()); break;
				case "selfupdate": s_engine.SelfUpdate(false); Console.WriteLine("selfupdate: started"); break;
				case "pause": s_engine.HoldUpdate(); Console.WriteLine("paused"); break;
				// SetContinueUpdate is called before ContinueUpdate each time.
				case "continue": s_engine.SetContinueUpdate(); s_engine.ContinueUpdate(); Console.WriteLine("continued"); break;
				case "abort": s_engine.Abort(); Console.WriteLine("aborting"); break;
				case "wait": Wait(); break;
				case "clear": s_engine.Clear(); Console.WriteLine("cleared"); break;
				default: Console.WriteLine("unknown command: " + command); break;
			}
		}

		static void Update()
		{
			// RunUpdate is called only when preparation returns OK; any other result ends the job
			// after printing it.
			UpdateServerResult result = s_engine.IsPrepareDoUpdate();
			Console.WriteLine("prepare: " + result);
			if (result == UpdateServerResult.OK)
				Console.WriteLine("update: " + s_engine.RunUpdate());
		}

		static void Resume()
		{
			UpdateServerResult result = s_engine.IsResumeDoUpdate();
			Console.WriteLine("resume: " + result);
			if (result == UpdateServerResult.OK)
				Console.WriteLine("update: " + s_engine.RunUpdate());
		}

		static void Start(ThreadStart job)
		{
			// A new job first joins the previous one, so at most one worker runs, and the input
			// loop blocks until it ends.
			Wait();
			s_worker = new Thread(job);
			s_worker.Start();
		}

		static void Wait()
		{
			if (s_worker != null)
				s_worker.Join();
			// Clearing the field lets later calls and Main's final Wait pass straight through.
			s_worker = null;
		}

		static void Status()
		{
			Console.WriteLine("status: abnormal stop {0}, rollback {1}, aborted update {2}, admin {3}",
				s_engine.IsAbnormalStopped(), s_engine.IsRollbackStatus(), s_engine.IsAbortUpdate(), s_engine.IsAdmin());
		}

		static void List()
		{
			// Each package lists its products beneath it, each with old and new versions.
			foreach (UpdateItem package in s_engine.GetUpdateList())
			{
				Console.WriteLine("update: {0} ({1}) installed {2} new {3}", package.GetProduct(), package.GetName(),
					package.GetOldVersion(), package.GetNewVersion());
				foreach (UpdateItem product in package.GetProductList())
					Console.WriteLine("  product: {0} ({1}) {2} -> {3}", product.GetProduct(), product.GetName(),
						product.GetOldVersion(), product.GetNewVersion());
			}
		}

		static void Installed()
		{
			foreach (InstallItem package in s_engine.GetInstallList())
			{
				Console.WriteLine("installed: {0} {1}", package.GetPackageName(), package.GetUpdateInfoUri());
				// Products whose isShow returns false are marked "(hidden)" rather than skipped.
				foreach (Product product in package.GetProductList())
					Console.WriteLine("  product: {0} {1}{2}", product.GetProductName(), product.GetNewVersion(),
						product.isShow() ? "" : " (hidden)");
			}
		}

		static void Info()
		{
			IUpdateInfo info = s_engine.GetInformation();
			Console.WriteLine("front notice: {0}", info.GetFrontNotice());
			Console.WriteLine("front notice url: {0}", info.GetFrontNoticeUrl());
			Console.WriteLine("select notice url: {0}", info.GetSelectNoticeUrl());
			Console.WriteLine("end notice url: {0}", info.GetEndNoticeUrl());
		}
	}
}
