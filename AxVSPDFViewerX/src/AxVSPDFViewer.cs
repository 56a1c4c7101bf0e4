/*
 * Hosts a COM PDF viewer ActiveX control in Windows Forms by deriving from AxHost and exposing the
 * control's properties, methods and events as ordinary .NET members. AxHost calls AttachInterfaces
 * to cast the created COM object to IVSPDFViewer and store it in ocx. It calls CreateSink and
 * DetachSink to connect and disconnect an event multicaster through a connection point cookie.
 * Each wrapped property and method except Enabled first checks ocx, throws
 * InvalidActiveXStateException when it is null, and otherwise forwards the call unchanged; the
 * only conversion is for colors, between System.Drawing.Color and OLE color values. The internal
 * Raise methods fire the public events, and the multicaster is built with a reference to this
 * host.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using VSPDFViewerX;
using AxVSPDFViewerX;
using Microsoft.Win32;
namespace AxVSPDFViewerX
{
/// <summary>
/// The CLSID here matches the string passed to the base constructor, and AxHost uses that class ID
/// to create the COM object. DesignTimeVisible lets the designer show the control.
/// </summary>
[ClsidAttribute("{bdf3e9d2-5f7a-4f4a-a914-7498c862ea6a}")]
[DesignTimeVisibleAttribute(true)]
public class AxVSPDFViewer : AxHost
{
    
		/// <summary>
		/// Typed view of the live COM object. It is null until AttachInterfaces succeeds, and it
		/// stays null if GetOcx or the cast throws, because that failure is swallowed. Every
		/// guarded member tests this field before forwarding.
		/// </summary>
		private IVSPDFViewer ocx;
    /// <summary>
    /// Sink object for the control's outgoing event calls, created with a reference to this host.
    /// CreateSink assigns it before the cookie, so it can exist even when the connection attempt
    /// fails.
    /// </summary>
    private AxVSPDFViewerEventMulticaster eventMulticaster;

    /// <summary>
    /// Connection point registration that ties eventMulticaster to the control's IVSPDFViewerEvents
    /// source; DetachSink disconnects it. It stays null if the connection attempt in CreateSink
    /// throws.
    /// </summary>
    private AxHost.ConnectionPointCookie cookie;
    

    /// <summary>
    /// The base constructor receives the class ID without braces; it is the same GUID as the
    /// ClsidAttribute. No other setup happens here, so ocx and the sink are filled in later by the
    /// AxHost overrides below.
    /// </summary>
    public AxVSPDFViewer() : 
            base("bdf3e9d2-5f7a-4f4a-a914-7498c862ea6a")
    {
    }

    
		#region IVSPDFViewer Members

		/// <summary>
		/// Guard pattern used by nearly every wrapper below. A null ocx means the COM object was
		/// never attached, so the getter throws InvalidActiveXStateException naming the property
		/// and PropertyGet, not a NullReferenceException. DesignerSerializationVisibility.Hidden
		/// keeps the designer from writing this value into generated form code.
		/// </summary>
		[DispId(222)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int CurrentPage
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("CurrentPage", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.CurrentPage;
			}
			// Setters use the same guard with PropertySet, so the exception tells the caller
			// whether a read or a write hit an unattached control.
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("CurrentPage", AxHost.ActiveXInvokeKind.PropertySet);
				}
				// The page number goes to the control as given. This wrapper does no range check
				// against pageCount, so out-of-range values are handled, or not, by the control
				// itself.
				this.ocx.CurrentPage = value;
			}
		}

		/// <summary>
		/// The TxVSZoomMode enum comes straight from the interop types and is passed through
		/// without translation, so its members are exactly the control's values.
		/// </summary>
		[DispId(259)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual TxVSZoomMode ZoomMode
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("ZoomMode", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.ZoomMode;
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("ZoomMode", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.ZoomMode = value;
			}
		}

                /// <summary>
                /// A negative dispatch ID such as -501 is a stock OLE one, here the back color.
                /// ComAliasName marks the COM type as an unsigned 32-bit OLE color, which is why
                /// the getter and setter convert through AxHost's color helpers.
                /// </summary>
                [ComAliasNameAttribute("System.UInt32")]
                [DispId(-501)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Color Color
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("Color", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				// GetColorFromOleColor turns the 0x00BBGGRR OLE value into a Color. For example,
				// 0x000000FF comes back as red, because OLE keeps red in the low byte.
				return GetColorFromOleColor(this.ocx.Color);
			}
			set
			{
                if ((ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("Color", AxHost.ActiveXInvokeKind.PropertySet);
				}
                // Reverse conversion: Color.Red becomes 0x000000FF. System colors are mapped to
                // OLE system-color values rather than to their current RGB values.
                ocx.Color = GetOleColorFromColor(value);
			}
		}

		/// <summary>
		/// Enabled is the one wrapped property that never throws. -514 is the stock enabled
		/// dispatch ID, and Browsable(false) hides this override from the property grid.
		/// </summary>
		[Browsable(false)]
		[DispId(-514)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override bool Enabled
		{
			get
			{
				// Reads from the control only when it is attached and AxHost's PropsValid reports
				// its properties usable. Otherwise it falls back to the host's stored value, so
				// reading Enabled before the control exists is allowed.
				if (((this.ocx != null) && this.PropsValid()))
				{
					return this.ocx.Enabled;
				}
				return base.Enabled;
			}
			set
			{
				// The host's value is set first and unconditionally, so a value assigned before
				// creation is kept on the host. The control receives it only if ocx is already
				// attached, and nothing in this property pushes it later.
				base.Enabled = value;
				if ((this.ocx != null))
				{
					this.ocx.Enabled = value;
				}
			}
		}

		/// <summary>
		/// CtlVisible maps to the control's own Visible property, which is separate from the host's
		/// Control.Visible; in this code, setting one never changes the other.
		/// </summary>
		[Browsable(false)]
		[DispId(277)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CtlVisible
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("CtlVisible", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.Visible;
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("CtlVisible", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.Visible = value;
			}
		}

		/// <summary>
		/// Zoom is a plain int forwarded unchanged. How it interacts with ZoomMode is decided
		/// inside the control, not here.
		/// </summary>
		[DispId(216)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int Zoom
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("Zoom", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.Zoom;
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("Zoom", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.Zoom = value;
			}
		}

		/// <summary>
		/// Read-only, with no setter, so assignments fail at compile time. When no control is
		/// attached it throws rather than returning zero.
		/// </summary>
		[DispId(201)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int pageCount
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("pageCount", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.pageCount;
			}
		}

		[DispId(211)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual TxVSViewerTool ViewerTool
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("ViewerTool", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.ViewerTool;
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("ViewerTool", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.ViewerTool = value;
			}
		}

		[DispId(208)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool enableHyperlinks
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("enableHyperlinks", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.enableHyperlinks;
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("enableHyperlinks", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.enableHyperlinks = value;
			}
		}

		[DispId(213)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool enablePopupWindows
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("enablePopupWindows", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.enablePopupWindows;
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("enablePopupWindows", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.enablePopupWindows = value;
			}
		}

		[DispId(214)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool canPrint
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("canPrint", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.canPrint;
			}
		}

		[DispId(220)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool canCopy
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("canCopy", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.canCopy;
			}
		}

		/// <summary>
		/// The selection enum is returned exactly as the control reports it, with no caching, so
		/// each read makes a fresh COM call.
		/// </summary>
		[DispId(221)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual TxVSPDFSelection Selection
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("Selection", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.Selection;
			}
		}

		[DispId(224)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string SelectedText
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("SelectedText", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.SelectedText;
			}
		}

		/// <summary>
		/// Read-only here. A file name enters the control through Load, not through this property.
		/// </summary>
		[DispId(231)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string Filename
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("Filename", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.Filename;
			}
		}

		/// <summary>
		/// The four currentView values are read separately, each with its own COM call, so a caller
		/// reading all four gets them at slightly different moments.
		/// </summary>
		[DispId(232)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual double currentViewX
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("currentViewX", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.currentViewX;
			}
		}

		[DispId(233)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual double currentViewY
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("currentViewY", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.currentViewY;
			}
		}

		[DispId(234)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual double currentViewWidth
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("currentViewWidth", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.currentViewWidth;
			}
		}

		[DispId(235)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual double currentViewHeight
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("currentViewHeight", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.currentViewHeight;
			}
		}

		/// <summary>
		/// Browsable(false) keeps this COM object out of the property grid. The VSPDFPrinter
		/// returned is the control's own object, handed back without wrapping.
		/// </summary>
		[Browsable(false)]
		[DispId(251)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual VSPDFPrinter printer
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("printer", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.printer;
			}
		}

		/// <summary>
		/// Property form of the current page size. The pageWidth and pageHeight methods further
		/// down are separate calls that also go straight to the control.
		/// </summary>
		[DispId(252)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual double currentPageWidth
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("currentPageWidth", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.currentPageWidth;
			}
		}

		[DispId(253)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual double currentPageHeight
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("currentPageHeight", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.currentPageHeight;
			}
		}

		[DispId(256)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool disableScrollbars
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("disableScrollbars", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.disableScrollbars;
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("disableScrollbars", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.disableScrollbars = value;
			}
		}

		[DispId(257)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual TxVSViewMode viewMode
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("viewMode", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.viewMode;
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("viewMode", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.viewMode = value;
			}
		}

		[DispId(258)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool disablePanning
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("disablePanning", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.disablePanning;
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("disablePanning", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.disablePanning = value;
			}
		}

		/// <summary>
		/// Read-only int. Rotation changes go through rotatePage or rotatePageEx below.
		/// </summary>
		[DispId(262)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int currentPageRotation
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("currentPageRotation", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.currentPageRotation;
			}
		}

		[DispId(266)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string PageOfString
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("PageOfString", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.PageOfString;
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("PageOfString", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.PageOfString = value;
			}
		}

		[DispId(274)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool disableCache
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("disableCache", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.disableCache;
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("disableCache", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.disableCache = value;
			}
		}

		/// <summary>
		/// Same OLE color conversion as Color, in both directions.
		/// </summary>
		[DispId(275)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
                [ComAliasNameAttribute("System.UInt32")]
		public virtual Color ColorTo
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("ColorTo", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return GetColorFromOleColor(this.ocx.ColorTo);
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("ColorTo", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.ColorTo = GetOleColorFromColor(value);
			}
		}

                [ComAliasNameAttribute("System.UInt32")]
		[DispId(276)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Color PageBorderColor
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("PageBorderColor", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return GetColorFromOleColor(this.ocx.PageBorderColor);
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("PageBorderColor", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.PageBorderColor = GetOleColorFromColor(value);
			}
		}

                [ComAliasNameAttribute("System.UInt32")]
		[DispId(278)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Color PageShadowColor
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("PageShadowColor", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return GetColorFromOleColor(this.ocx.PageShadowColor);
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("PageShadowColor", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.PageShadowColor = GetOleColorFromColor(value);
			}
		}

		/// <summary>
		/// Read-only flag taken directly from the control; the wrapper keeps no copy of it.
		/// </summary>
		[DispId(280)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool Changed
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("Changed", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.Changed;
			}
		}

		[DispId(281)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool HighlightFormFields
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("HighlightFormFields", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.HighlightFormFields;
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("HighlightFormFields", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.HighlightFormFields = value;
			}
		}

		[DispId(283)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool disableFormEditing
		{
			get
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("disableFormEditing", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.disableFormEditing;
			}
			set
			{
				if ((this.ocx == null))
				{
					throw new AxHost.InvalidActiveXStateException("disableFormEditing", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.disableFormEditing = value;
			}
		}

		/// <summary>
		/// Method guards use MethodInvoke as the invoke kind. The file name and save mode go to the
		/// control unchanged, and nothing here catches a COM failure, so it reaches the caller as
		/// an interop exception.
		/// </summary>
		public virtual void Save(string filename, TxVSPDFSaveMode mode)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("Save", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.Save(filename, mode);
		}

		public virtual bool HasFormFields()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("HasFormFields", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _HasFormFields = this.ocx.HasFormFields();
			return _HasFormFields;
		}

		/// <summary>
		/// The int handle and the six doubles reach the control unchanged. The wrapper converts
		/// nothing, so the caller must supply them in whatever form the control expects.
		/// </summary>
		public virtual void paintToDC(int dC, double em11, double em12, double em21, double em22, double dx, double dy)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("paintToDC", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.paintToDC(dC, em11, em12, em21, em22, dx, dy);
		}

		public virtual void rotatePage(bool clockWise)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("rotatePage", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.rotatePage(clockWise);
		}

		public virtual void rotatePageEx(bool clockWise, TxVSPDFRotateAngle rotateAngle)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("rotatePageEx", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.rotatePageEx(clockWise, rotateAngle);
		}

		/// <summary>
		/// The bool returned by the control is passed back as is; the name is not checked here.
		/// </summary>
		public virtual bool navigateNamedDest(string name)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("navigateNamedDest", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _navigateNamedDest = this.ocx.navigateNamedDest(name);
			return _navigateNamedDest;
		}

		/// <summary>
		/// rx and ry are ref parameters, so the caller must initialize them, and the values the
		/// control writes flow back into the caller's variables.
		/// </summary>
		public virtual void paperToScreen(double x, double y, ref int rx, ref int ry)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("paperToScreen", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.paperToScreen(x, y, ref rx, ref ry);
		}

		/// <summary>
		/// Opposite direction with the same ref contract: integer inputs, with double results
		/// written back into rx and ry.
		/// </summary>
		public virtual void screenToPaper(int x, int y, ref double rx, ref double ry)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("screenToPaper", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.screenToPaper(x, y, ref rx, ref ry);
		}

		public virtual VSPDFDoc getPdfDocument()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("getPdfDocument", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			VSPDFDoc _getPdfDocument = this.ocx.getPdfDocument();
			return _getPdfDocument;
		}

		public virtual void paintPageToDC(int dC, double em11, double em12, double em21, double em22, double dx, double dy, int pageNumber)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("paintPageToDC", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.paintPageToDC(dC, em11, em12, em21, em22, dx, dy, pageNumber);
		}

		/// <summary>
		/// matchCase and bottomUp go through unchanged. This entry point is separate from
		/// findTextFirst and findTextNext below, and this class keeps no state shared between them.
		/// </summary>
		public virtual bool findText(string text, bool matchCase, bool bottomUp)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("findText", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _findText = this.ocx.findText(text, matchCase, bottomUp);
			return _findText;
		}

                /// <summary>
                /// The two handles are unsigned 32-bit values, as the interface declares them, and
                /// are passed on unchecked.
                /// </summary>
                public virtual void setCustomScrollBars(uint horzHandle, uint vertHandle)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("setCustomScrollBars", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.setCustomScrollBars(horzHandle, vertHandle);
		}

		public virtual VSPDFVisiblePages getVisiblePages()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("getVisiblePages", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			VSPDFVisiblePages _getVisiblePages = this.ocx.getVisiblePages();
			return _getVisiblePages;
		}

		/// <summary>
		/// Unlike paperToScreen, this uses out parameters, so rx and ry need no initial value, and
		/// the page number is given explicitly.
		/// </summary>
		public virtual void pagePaperToScreen(int pageNum, double x, double y, out int rx, out int ry)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("pagePaperToScreen", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.pagePaperToScreen(pageNum, x, y, out rx, out ry);
		}

		/// <summary>
		/// All twelve arguments reach the control as given. Apart from the attachment check, this
		/// method adds nothing, so the caller alone is responsible for the buffer values.
		/// </summary>
		public virtual void paintPageToBitmapScan(int width, int height, int stride, TxVSPDFPixelFormat pixelFormat, uint scan0, double em11, double em12, double em21, double em22, double dx, double dy, int pageNumber)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("paintPageToBitmapScan", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.paintPageToBitmapScan(width, height, stride, pixelFormat, scan0, em11, em12, em21, em22, dx, dy, pageNumber);
		}

		public virtual string getOcxVersion()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("getOcxVersion", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			string _getOcxVersion = this.ocx.getOcxVersion();
			return _getOcxVersion;
		}

		public virtual void CopySelectionToClipboard()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("CopySelectionToClipboard", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.CopySelectionToClipboard();
		}

		public virtual double pageWidth()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("pageWidth", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			double _pageWidth = this.ocx.pageWidth();
			return _pageWidth;
		}

		public virtual double pageHeight()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("pageHeight", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			double _pageHeight = this.ocx.pageHeight();
			return _pageHeight;
		}

		/// <summary>
		/// stream is typed object and is handed to the interop call as is. The int result is the
		/// control's status and is returned without interpretation.
		/// </summary>
		public virtual int LoadStream(object stream, string password)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("LoadStream", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			int _LoadStream = this.ocx.LoadStream(stream, password);
			return _LoadStream;
		}

		/// <summary>
		/// The rectangle values go through unchanged; no clamping to the page size happens in this
		/// wrapper.
		/// </summary>
		public virtual void zoomTo(double x, double y, double width, double height)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("zoomTo", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.zoomTo(x, y, width, height);
		}

		public virtual void scrollTo(double x, double y)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("scrollTo", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.scrollTo(x, y);
		}

		public virtual void scroll(double dx, double dy)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("scroll", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.scroll(dx, dy);
		}

		/// <summary>
		/// Same contract as LoadStream and Load: the data and password pass through, and the
		/// control's int status comes back unchanged.
		/// </summary>
		public virtual int loadString(string data, string password)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("loadString", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			int _loadString = this.ocx.loadString(data, password);
			return _loadString;
		}

		/// <summary>
		/// The wrapper keeps no nesting count for beginUpdate and endUpdate, so matching each begin
		/// with an end is left to the caller. An exception thrown between the two calls leaves them
		/// unbalanced unless the caller uses try/finally.
		/// </summary>
		public virtual void beginUpdate()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("beginUpdate", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.beginUpdate();
		}

		public virtual void endUpdate()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("endUpdate", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.endUpdate();
		}

		public virtual void CopyPageToClipboard()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("CopyPageToClipboard", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.CopyPageToClipboard();
		}

		/// <summary>
		/// print, print2 and print3 forward to three separate control methods with growing argument
		/// lists. They share no code here, so changing one wrapper does not affect the others.
		/// </summary>
		public virtual bool print2(string printerName, string pageRange, bool fitPrinterMargins, bool orientationLandscape)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("print2", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _print2 = this.ocx.print2(printerName, pageRange, fitPrinterMargins, orientationLandscape);
			return _print2;
		}

		/// <summary>
		/// Returns the control's bool result; the wrapper itself shows no dialog.
		/// </summary>
		public virtual bool printWithDialog(bool fitPrinterMargins)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("printWithDialog", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _printWithDialog = this.ocx.printWithDialog(fitPrinterMargins);
			return _printWithDialog;
		}

		public virtual bool print3(string printerName, string pageRange, bool fitPrinterMargins, bool orientationLandscape, int paperSize)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("print3", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _print3 = this.ocx.print3(printerName, pageRange, fitPrinterMargins, orientationLandscape, paperSize);
			return _print3;
		}

		/// <summary>
		/// This getter and the document-information getters after it each make one COM call and
		/// return the string unchanged.
		/// </summary>
		public virtual string getPageText()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("getPageText", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			string _getPageText = this.ocx.getPageText();
			return _getPageText;
		}

		public virtual string getAuthor()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("getAuthor", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			string _getAuthor = this.ocx.getAuthor();
			return _getAuthor;
		}

		public virtual string getTitle()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("getTitle", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			string _getTitle = this.ocx.getTitle();
			return _getTitle;
		}

		public virtual string getKeywords()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("getKeywords", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			string _getKeywords = this.ocx.getKeywords();
			return _getKeywords;
		}

		public virtual string getSubject()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("getSubject", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			string _getSubject = this.ocx.getSubject();
			return _getSubject;
		}

		public virtual string getProducer()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("getProducer", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			string _getProducer = this.ocx.getProducer();
			return _getProducer;
		}

		public virtual string getCreator()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("getCreator", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			string _getCreator = this.ocx.getCreator();
			return _getCreator;
		}

		public virtual bool saveGraphicToolSelectionToBitmap(string filename)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("saveGraphicToolSelectionToBitmap", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _saveGraphicToolSelectionToBitmap = this.ocx.saveGraphicToolSelectionToBitmap(filename);
			return _saveGraphicToolSelectionToBitmap;
		}

		/// <summary>
		/// The resolution value is forwarded with no range check. savePageAsBitmap further down is
		/// the counterpart without a resolution argument.
		/// </summary>
		public virtual bool savePageAsBitmapDPI(string bitmapFileName, int dPI)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("savePageAsBitmapDPI", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _savePageAsBitmapDPI = this.ocx.savePageAsBitmapDPI(bitmapFileName, dPI);
			return _savePageAsBitmapDPI;
		}

		/// <summary>
		/// Load returns the control's int status unchanged; what each value means is defined by the
		/// control.
		/// </summary>
		public virtual int Load(string name, string password)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("Load", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			int _Load = this.ocx.Load(name, password);
			return _Load;
		}

		public virtual void NavigateVisitedBack()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("NavigateVisitedBack", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.NavigateVisitedBack();
		}

		public virtual void Clear()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("Clear", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.Clear();
		}

		/// <summary>
		/// Returns whatever outline object the control yields for the one given. How the start or
		/// the end of the list is signaled is up to the control.
		/// </summary>
		public virtual VSPDFViewerOutline nextOutline(VSPDFViewerOutline outline)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("nextOutline", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			VSPDFViewerOutline _nextOutline = this.ocx.nextOutline(outline);
			return _nextOutline;
		}

		public virtual void navigateOutline(VSPDFViewerOutline outline)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("navigateOutline", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.navigateOutline(outline);
		}

		public virtual bool print(string printerName, string pageRange, bool fitPrinterMargins)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("print", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _print = this.ocx.print(printerName, pageRange, fitPrinterMargins);
			return _print;
		}

		public virtual bool IsPasswordOK(string filename, string password)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("IsPasswordOK", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _IsPasswordOK = this.ocx.IsPasswordOK(filename, password);
			return _IsPasswordOK;
		}

		public virtual bool savePageAsBitmap(string bitmapFileName)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("savePageAsBitmap", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _savePageAsBitmap = this.ocx.savePageAsBitmap(bitmapFileName);
			return _savePageAsBitmap;
		}

		/// <summary>
		/// Both strings go to the control unchanged, and its bool result is passed back; nothing is
		/// stored on the wrapper.
		/// </summary>
		public virtual bool setActivationCode(string serial, string registrationEmail)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("setActivationCode", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _setActivationCode = this.ocx.setActivationCode(serial, registrationEmail);
			return _setActivationCode;
		}

		public virtual bool findTextFirst(string searchString, bool matchCase)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("findTextFirst", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _findTextFirst = this.ocx.findTextFirst(searchString, matchCase);
			return _findTextFirst;
		}

		/// <summary>
		/// findTextNext takes no arguments, and this wrapper stores no search state, so anything it
		/// continues from is held inside the control.
		/// </summary>
		public virtual bool findTextNext()
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("findTextNext", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			bool _findTextNext = this.ocx.findTextNext();
			return _findTextNext;
		}

		public virtual void navigate(TxVSPDFPageNavigation navigation)
		{
			if ((this.ocx == null))
			{
				throw new AxHost.InvalidActiveXStateException("navigate", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.navigate(navigation);
		}

                /// <summary>
                /// Each event below is paired with an internal Raise method, so only code in this
                /// assembly can fire it. The sender argument is forwarded as given, not replaced
                /// with this control.
                /// </summary>
                public event System.EventHandler OnZoomChanged;
                /// <summary>
                /// With no subscribers the null check makes the call do nothing; the trailing
                /// return has no effect.
                /// </summary>
                internal void RaiseOnOnZoomChanged(object sender, System.EventArgs e)
                {
                    if ((OnZoomChanged != null))
                    {
                        OnZoomChanged(sender, e);
                    }
                    return;
                }
                public event System.EventHandler OnClick;
                internal void RaiseOnOnClick(object sender, System.EventArgs e)
                {
                    if ((OnClick != null))
                    {
                        OnClick(sender, e);
                    }
                    return;
                }
                public event System.EventHandler OnDblClick;
                internal void RaiseOnOnDblClick(object sender, System.EventArgs e)
                {
                    if ((OnDblClick != null))
                    {
                        OnDblClick(sender, e);
                    }
                    return;
                }
                /// <summary>
                /// Events that carry data use the interop handler and argument types, so every
                /// subscriber receives the same argument object the caller of the Raise method
                /// built.
                /// </summary>
                public event IVSPDFViewerEvents_OnKeyPressEventHandler OnKeyPress;
                internal void RaiseOnOnKeyPress(object sender, IVSPDFViewerEvents_OnKeyPressEvent e)
                {
                    if ((OnKeyPress != null))
                    {
                        OnKeyPress(sender, e);
                    }
                    return;
                }
                public event System.EventHandler OnPageChange;
                internal void RaiseOnOnPageChange(object sender, System.EventArgs e)
                {
                    if ((OnPageChange != null))
                    {
                        OnPageChange(sender, e);
                    }
                    return;
                }
                public event IVSPDFViewerEvents_OnOpenPasswordEventHandler OnOpenPassword;
                internal void RaiseOnOnOpenPassword(object sender, IVSPDFViewerEvents_OnOpenPasswordEvent e)
                {
                    if ((OnOpenPassword != null))
                    {
                        OnOpenPassword(sender, e);
                    }
                    return;
                }
                public event IVSPDFViewerEvents_OnPrintProgressEventHandler OnPrintProgress;
                internal void RaiseOnOnPrintProgress(object sender, IVSPDFViewerEvents_OnPrintProgressEvent e)
                {
                    if ((OnPrintProgress != null))
                    {
                        OnPrintProgress(sender, e);
                    }
                    return;
                }
                public event IVSPDFViewerEvents_OnHyperlinkEventHandler OnHyperlink;
                internal void RaiseOnOnHyperlink(object sender, IVSPDFViewerEvents_OnHyperlinkEvent e)
                {
                    if ((OnHyperlink != null))
                    {
                        OnHyperlink(sender, e);
                    }
                    return;
                }
                public event IVSPDFViewerEvents_OnContextPopupEventHandler OnContextPopup;
                internal void RaiseOnOnContextPopup(object sender, IVSPDFViewerEvents_OnContextPopupEvent e)
                {
                    if ((OnContextPopup != null))
                    {
                        OnContextPopup(sender, e);
                    }
                    return;
                }
                public event IVSPDFViewerEvents_OnCustomPaintEventHandler OnCustomPaint;
                internal void RaiseOnOnCustomPaint(object sender, IVSPDFViewerEvents_OnCustomPaintEvent e)
                {
                    if ((OnCustomPaint != null))
                    {
                        OnCustomPaint(sender, e);
                    }
                    return;
                }
                public event IVSPDFViewerEvents_OnLinkLoadFileEventHandler OnLinkLoadFile;
                internal void RaiseOnOnLinkLoadFile(object sender, IVSPDFViewerEvents_OnLinkLoadFileEvent e)
                {
                    if ((OnLinkLoadFile != null))
                    {
                        OnLinkLoadFile(sender, e);
                    }
                    return;
                }
                /// <summary>
                /// OnBeforeScroll and OnAfterScroll are independent plain events, and nothing in
                /// this class orders or pairs them.
                /// </summary>
                public event System.EventHandler OnBeforeScroll;
                internal void RaiseOnOnBeforeScroll(object sender, System.EventArgs e)
                {
                    if ((OnBeforeScroll != null))
                    {
                        OnBeforeScroll(sender, e);
                    }
                    return;
                }
                public event System.EventHandler OnAfterScroll;
                internal void RaiseOnOnAfterScroll(object sender, System.EventArgs e)
                {
                    if ((OnAfterScroll != null))
                    {
                        OnAfterScroll(sender, e);
                    }
                    return;
                }
                /// <summary>
                /// OnMouseMove is a plain EventHandler event, so it carries no position data, and
                /// it is separate from the host's own MouseMove event.
                /// </summary>
                public event System.EventHandler OnMouseMove;
                internal void RaiseOnOnMouseMove(object sender, System.EventArgs e)
                {
                    if ((OnMouseMove != null))
                    {
                        OnMouseMove(sender, e);
                    }
                    return;
                }
                public event IVSPDFViewerEvents_OnSearchTextProgressEventHandler OnSearchTextProgress;
                internal void RaiseOnOnSearchTextProgress(object sender, IVSPDFViewerEvents_OnSearchTextProgressEvent e)
                {
                    if ((OnSearchTextProgress != null))
                    {
                        OnSearchTextProgress(sender, e);
                    }
                    return;
                }
                /// <summary>
                /// OnHyperlink2 has its own handler and argument types and is raised independently
                /// of OnHyperlink.
                /// </summary>
                public event IVSPDFViewerEvents_OnHyperlink2EventHandler OnHyperlink2;
                internal void RaiseOnOnHyperlink2(object sender, IVSPDFViewerEvents_OnHyperlink2Event e)
                {
                    if ((OnHyperlink2 != null))
                    {
                        OnHyperlink2(sender, e);
                    }
                    return;
                }
		#endregion 

		/// <summary>
		/// AxHost calls this to hook up events. The multicaster is built first; then
		/// ConnectionPointCookie looks up the IVSPDFViewerEvents connection point on ocx and
		/// advises the multicaster on it. This depends on AttachInterfaces having already set ocx,
		/// and with ocx null the cookie constructor throws.
		/// </summary>
		protected override void CreateSink()
		{
			// Create and hook-up the event hander...
			//
			try
			{
                eventMulticaster = new AxVSPDFViewerEventMulticaster(this);
                // Any exception here is swallowed by the empty catch. The cookie keeps its
                // previous value, the control's events never reach this host, and no error is
                // reported.
                this.cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(VSPDFViewerX.IVSPDFViewerEvents));
			}
			catch (Exception)
			{
			}
			
		}

		/// <summary>
		/// Disconnect unadvises the multicaster so the control stops calling it. If CreateSink
		/// never set cookie, the call throws on null and the empty catch hides that, so detaching
		/// without a connection fails silently.
		/// </summary>
		protected override void DetachSink()
		{
			// detach event responder...
			//
			try
			{
				this.cookie.Disconnect();
			}
			catch (Exception)
			{
			}
			
		}

		protected override void AttachInterfaces()
		{
			// attach to ActiveX interfaces...
			//
			try
			{
				// GetOcx returns the underlying COM object, and the cast obtains IVSPDFViewer from
				// it. If the cast throws, the catch swallows it, ocx stays null, and every guarded
				// member throws InvalidActiveXStateException.
				this.ocx = ((IVSPDFViewer)(this.GetOcx()));
			}
			catch (Exception)
			{
			}
			
		}
}
}
