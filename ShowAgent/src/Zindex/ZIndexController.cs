/*
 * Keeps source windows stacked in z-index order from a dedicated STA thread. Once that thread's
 * hidden main form is shown, it creates forty invisible, zero-size top-most helper windows plus
 * one more for the drawing form, then starts a 300 ms timer. Other threads record each source's
 * z-index and window handle under a lock. Each tick copies both maps under the lock, makes every
 * helper top-most again, and places each source window after the helper whose slot equals the
 * source's rank in ascending z-index order. Start must be called before any ordering happens, and
 * Stop closes the main form, which ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using UITools;
using ShowAgent.UI;
using Persistence.XSD;

namespace ShowAgent.Zindex
{
	public class ZindexController
	{
		/// <summary>
		/// Only this many ranks can be ordered. A source ranked at 40 or higher has no helper, and
		/// the timer leaves it alone.
		/// </summary>
		private const int HelpersWindowsCount = 40;

		/// <summary>
		/// Slot index to helper window handle, filled once from the main form's Shown handler and
		/// read only through copies taken under _lock.
		/// </summary>
		private readonly Dictionary<int, IntPtr> _helpersWindowsHandles = new Dictionary<int, IntPtr>();
		private readonly object _lock = new object();
		/// <summary>
		/// Source id to z-index. It is guarded by _lock, and AddSource, SetZindex and the remove
		/// methods all write to it.
		/// </summary>
		private readonly Dictionary<string, int> _sourceIdToZindex = new Dictionary<string, int>();
		private readonly Dictionary<string, IntPtr> _sourceIdToHandle = new Dictionary<string, IntPtr>();
		/// <summary>
		/// Written on the controller thread before the timer starts, and only read from that
		/// thread's ticks.
		/// </summary>
		private IntPtr _drawingHelper = IntPtr.Zero;
        /// <summary>
        /// Set from the drawing thread's HandleCreated handler and read by the timer without a
        /// lock.
        /// </summary>
        private DrawingForm _drawingForm;

	    /// <summary>
	    /// Assigned on the controller thread. Stop returns early while it is still null.
	    /// </summary>
	    private Form _mainForm;

        public void SetDrawingForm(DrawingForm drawingForm)
        {
            _drawingForm = drawingForm;
        }

		public void Start()
		{
			// STA is required for the forms this thread creates.
			var thread = new Thread(ThreadZIndexProc);
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		private void ThreadZIndexProc()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
		    // With CatchException mode, an exception inside this thread's message loop, such as in
		    // a tick, goes to this empty handler and is dropped, and the loop keeps running.
		    Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs args)
		                                       {
		                                       };
            // This has to be set before the first form is created on the thread, which happens on
            // the next line.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
		    _mainForm = new ZindexHelperForm();

            var timer = new System.Windows.Forms.Timer
                            {Interval = 300};
		    timer.Tick += delegate
		                      {
		                          List<KeyValuePair<string, int>> sorted;
                                  Dictionary<string, IntPtr> idToHandle;
                                  Dictionary<int, IntPtr> helpersHandles;
		                          lock (_lock)
		                          {
		                              // OrderBy is stable, so sources with the same z-index keep
		                              // their dictionary enumeration order. For example, A=5, B=1,
		                              // C=3 gives B at rank 0, C at rank 1 and A at rank 2.
		                              sorted = _sourceIdToZindex.OrderBy(elem => elem.Value).ToList();
		                              idToHandle = _sourceIdToHandle.ToDictionary(entry => entry.Key, entry => entry.Value);
		                              helpersHandles = _helpersWindowsHandles.ToDictionary(entry => entry.Key,
                                                                                           entry => entry.Value);
		                          }
		                          // Helpers are made top-most in slot order, 0 first, to reset
		                          // their stacking before the sources are placed.
		                          for (int i = 0; i < helpersHandles.Count; i++)
		                          {
		                              WinAPI.MakeFormTopMost(helpersHandles[i]);
		                          }
		                          WinAPI.MakeFormTopMost(_drawingHelper);

                                  // The drawing form is placed only while it has a handle and is
                                  // visible. While ShowAgent has hidden it for video, only the
                                  // helper is raised.
                                  if (_drawingForm != null && _drawingForm.GetHandle().ToInt32() > 0 && _drawingForm.IsVisible())
                                  {
                                      WinAPI.InsertFormAfter(_drawingHelper, _drawingForm.GetHandle());
                                  }


		                          // Walks from the highest rank down. In the example above, A goes
		                          // after helper 2, then C after helper 1, then B after helper 0.
		                          for (int i = sorted.Count - 1; i >= 0; i--)
		                          {
		                              var sourceId = sorted[i].Key;
                                      // Skips ranks that have no helper, including every rank
                                      // before the helpers exist.
                                      if (!helpersHandles.ContainsKey(i))
		                              {
		                                  continue;
		                              }
                                      var helperHandle = helpersHandles[i];
                                      // A source whose shown event has not yet delivered a handle
                                      // keeps its rank, but nothing is moved for it.
                                      if (idToHandle.ContainsKey(sourceId))
		                              {
		                                  var handle = idToHandle[sourceId];
		                                  WinAPI.InsertFormAfter(helperHandle, handle);
		                              }
		                          }
		                      };

		    // Helpers are built only after the main form is shown, so their handles belong to this
		    // thread. The timer starts only after every helper handle has been stored.
		    _mainForm.Shown += delegate
		                                       {
		                                           var helpers = new Dictionary<int, IntPtr>();
		                                           for (var i = 0; i < HelpersWindowsCount; i++)
		                                           {
		                                               var helper = new ZindexHelperForm();
		                                               helper.Show();
		                                               helper.TopMost = true;
		                                               // Reading Handle is safe here, because the helper's
		                                               // SetVisibleCore has already created the handle.
		                                               helpers[i] = helper.Handle;
		                                           }
		                                           lock (_lock)
		                                           {
		                                               for (var i = 0; i < helpers.Count; i++)
		                                               {
		                                                   _helpersWindowsHandles[i] = helpers[i];
		                                               }
		                                           }
                                                   // A separate helper used as the anchor for the
                                                   // drawing form.
                                                   var drawingHelperForm = new ZindexHelperForm();
		                                           drawingHelperForm.Show();
		                                           drawingHelperForm.TopMost = true;
		                                           _drawingHelper = drawingHelperForm.Handle;

                                                   timer.Start();
		                                       };
			// Application.Run shows _mainForm, which leads to the Shown handler above.
			Application.Run(_mainForm);
		}

	    /// <summary>
	    /// A borderless form of zero size, placed at the far corner of the virtual screen and kept
	    /// out of the taskbar. It exists only so its window handle can be used in the stacking
	    /// order.
	    /// </summary>
	    private class ZindexHelperForm : Form
		{
			public ZindexHelperForm()
			{
			    Left = SystemInformation.VirtualScreen.Width;
			    Top = SystemInformation.VirtualScreen.Height;
			    Width = 0;
			    Height = 0;
				FormBorderStyle = FormBorderStyle.None;
				ShowInTaskbar = false;
			}

			/// <summary>
			/// The first show creates the handle but keeps the form hidden. Because a hidden form
			/// never raises Shown on its own, Shown is raised here whenever visibility is set to
			/// false.
			/// </summary>
			protected override void SetVisibleCore(bool value)
			{
				// Always call base method.
				if (!IsHandleCreated)
				{
					CreateHandle();
					// Make invisible always. 
					value = false;
				}
				base.SetVisibleCore(value);
				// Raise Shown event if we just "closed". 
				if (!value) OnShown(new EventArgs());
			}
		}


        public void Stop()
        {
            if (_mainForm == null)
            {
                return;
            }
            try
            {
                // The close is posted to the controller thread, which owns the form. Closing it
                // ends Application.Run there. Any exception from posting, such as when no handle
                // exists yet, is ignored.
                _mainForm.BeginInvoke(new Action(() => _mainForm.Close()));
            }
            catch (Exception)
            {
                //NOP
            }
        }

        public void RemoveAllSources()
        {
            lock (_lock)
            {
                // Helper windows are kept, so sources added later reuse the same slots.
                _sourceIdToHandle.Clear();
                _sourceIdToZindex.Clear();
            }
        }

        public void AddSource(sourceType source)
        {
            if (source == null || string.IsNullOrEmpty(source.id))
            {
                return;
            }
            int zindex;
            try
            {
                // First throws when there is no "zindex" work parameter. That exception, a null
                // work-parameter array, or a null, unparsable or overflowing value all fall back
                // to 0. For example, " 7 " trims and parses to 7.
                var zindexString = source.workparameters.First(a => a.name == "zindex").Value;
                zindex = int.Parse(zindexString.Trim());
            }
            catch (Exception)
            {
                zindex = 0;
            }
            SetZindex(source.id, zindex);
        }

        public void RemoveSource(string sourceId)
        {
            lock (_lock)
            {
                // Both entries are dropped, so the timer stops ordering this window from the next
                // tick.
                if (_sourceIdToHandle.ContainsKey(sourceId))
                    _sourceIdToHandle.Remove(sourceId);
                if (_sourceIdToZindex.ContainsKey(sourceId))
                    _sourceIdToZindex.Remove(sourceId);
            }
        }

        public void SetZindex(string sourceId, int zindex)
        {
            if (string.IsNullOrEmpty(sourceId))
                return;
            lock (_lock)
            {
                // Overwrites any earlier z-index. The new rank takes effect on the next tick.
                _sourceIdToZindex[sourceId] = zindex;
            }
        }

        public void SetHandle(string sourceId, IntPtr windowHandle)
        {
            // Ignores an empty id or a handle that is not positive, the same check ShowAgent makes
            // before calling this.
            if (string.IsNullOrEmpty(sourceId) || windowHandle.ToInt32() <= 0)
                return;
            lock (_lock)
            {
                _sourceIdToHandle[sourceId] = windowHandle;
            }
        }
	}
}
