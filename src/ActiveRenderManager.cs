/*
 * Keeps a list of per-frame callbacks; each ActiveRenderUpdate call runs them with elapsed
 * seconds, drops those that return true, and asks the main window to render.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace MindTexPro
{
	public class ActiveRenderManager
	{
		public delegate bool activeRenderProcess(double dt); //return true to remove process after completion

		public List<activeRenderProcess> activeRenderProcessList = new List<activeRenderProcess>();

		public Stopwatch stopwatch = new Stopwatch();
		public double lastMs;

		public bool enabled { get { return activeRenderProcessList.Count > 0; } }

		public ActiveRenderManager()
		{
			stopwatch.Start();
			lastMs = stopwatch.ElapsedMilliseconds;
		}

		public void ActiveRenderUpdate()
		{
			// Milliseconds since lastMs, converted to seconds below; 1500 ms gives a dt of 1.5.
			double dt = stopwatch.ElapsedMilliseconds - lastMs;
			dt /= 1000;

			if (activeRenderProcessList.Count == 0) { return; }

			for (int i = 0; i < activeRenderProcessList.Count; i++)
			{
				if (activeRenderProcessList[i].Invoke(dt)) //if returns true, remove
				{
					activeRenderProcessList.RemoveAt(i);
					// Steps back so the element shifted into slot i is not skipped.
					i--;
				}
			}

			MindTexWindow.main.Render(true);
		}
	}
}
