/*
 * Runs inside a plugin process and answers the main process's contract calls against the one form
 * handed over by SetForm, so SetForm must come before any call that touches form. Each incoming
 * sourceType is turned into an ISourceMeta by a source creator that is made lazily, and that meta
 * is then applied to the form. The Sync variants that use Invoke block the calling thread until
 * the UI thread has run the work. The Async variants queue the work with BeginInvoke and return at
 * once. Subclasses supply the creator and may override how changes, the handle, the preview and
 * the description are handled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Interfaces;
using Persistence.XSD;
using Plugins.UI;
using Visualization;

namespace Plugins.ProcessCommunication {
	/// <summary>
	/// The plugin process's side of PluginProcessContract. Calls arrive on WCF threads and the work
	/// on the form is marshalled to its UI thread.
	/// </summary>
	public abstract class PluginProcessCommunicateController : PluginProcessContract {
		protected Form form;

		private ISourceCreator _sourceCreator;

		internal void SetForm(Form pluginForm) {
			form = pluginForm;
		}

		protected abstract ISourceCreator CreateSourceCreator();

		private ISourceMeta CreateSourceMeta(sourceType source) {
			// The creator is made on first use, so a subclass's CreateSourceCreator runs only when
			// the first source arrives; every later call reuses that creator.
			if (_sourceCreator == null) _sourceCreator = CreateSourceCreator();
			return _sourceCreator.CreateSource(source);
		}

		/// <summary>
		/// Applies the fields every source has; a field the change does not carry stays as it is.
		/// </summary>
		protected virtual void SourceChange(ISourceMeta sourceMeta) {
			if (sourceMeta.Size != null) form.Size = sourceMeta.Size.Value;
			var pluginForm = form as BasePluginForm;
			// Size is the only field that applies to any Form; the fields below exist only on
			// BasePluginForm, so for any other form the method stops here.
			if (pluginForm == null) return;
			if (sourceMeta.XYPosition != null) {
				// XYPosition is relative to the virtual screen's top-left corner, which can be
				// negative; e.g. a virtual origin of (-1920, 0) with X 100 gives left -1820.
				var left = SystemInformation.VirtualScreen.Location.X + sourceMeta.XYPosition.Value.X;
				var top = SystemInformation.VirtualScreen.Location.Y + sourceMeta.XYPosition.Value.Y;
				pluginForm.SetInitialPositionLeft(left);
				pluginForm.SetInitialPositionTop(top);
				pluginForm.Location = new Point(left, top);
			}
			if (sourceMeta.MediaSize != null) pluginForm.MediaSize = sourceMeta.MediaSize.Value;
			if (sourceMeta.RGBXYPosition != null) pluginForm.RgbPosition = sourceMeta.RGBXYPosition.Value;
			if (sourceMeta.RGBSize != null) pluginForm.RgbSize = sourceMeta.RGBSize.Value;
			if (sourceMeta.ShowHeader != null) pluginForm.ShowHeader = sourceMeta.ShowHeader.Value;
			if (sourceMeta.HeaderText != null) pluginForm.HeaderText = sourceMeta.HeaderText;
		}

		public void Init(sourceType source) {
			var sourceMeta = CreateSourceMeta(source);
			// Invoke waits until the form's Init has run on the UI thread, so this call returns
			// only after the form has been set up.
			form.Invoke(new Action(() => ((IPluginForm)form).Init(sourceMeta)));
		}

		public bool isShown() {
			var pluginForm = form as BasePluginForm;
			// A BasePluginForm reports its own isShown flag; any other form falls back to Visible.
			return pluginForm != null ? pluginForm.isShown : form.Visible;
		}

		public void SourceChangeAsync(sourceType source) {
			var sourceMeta = CreateSourceMeta(source);
			// The meta is built on the calling thread before queuing, so the UI thread only
			// applies it.
			form.BeginInvoke(new Action(() => SourceChange(sourceMeta)));
		}

		public void SourceChangeSync(sourceType source) {
			var sourceMeta = CreateSourceMeta(source);
			form.Invoke(new Action(() => SourceChange(sourceMeta)));
		}

		public void CloseSourceAsync() {
			form.BeginInvoke(new Action(((IPluginForm)form).CloseApp));
		}

		public void CloseSourceSync() {
			((IPluginForm)form).CloseApp();
		}

		public void BringSourceOnTopAsync() {
			form.BeginInvoke(new Action(BringOnTop));
		}

		public void BringSourceOnTopSync() {
			form.Invoke(new Action(BringOnTop));
		}

		private void BringOnTop() {
			form.TopMost = true;
			form.BringToFront();
		}

		/// <summary>
		/// The empty body is enough: a call that returns without a fault shows the channel is
		/// alive.
		/// </summary>
		public void Ping() {
		}

		public virtual int GetFormHandle() {
			// Handle is read on the UI thread because reading it can create the window.
			return (int)form.Invoke(new Func<int>(() => form.Handle.ToInt32()));
		}

		public virtual byte[] GetPreviewImage() {
			// By default there is no preview.
			return null;
		}

		public virtual SourceDescription GetSourceDescription() {
			return (SourceDescription)form.Invoke(new Func<SourceDescription>(() =>
				new SourceDescription { Size = form.Size, XYPosition = form.Location }));
		}
	}
}
