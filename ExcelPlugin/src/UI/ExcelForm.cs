/*
 * Hosts an ActiveX office viewer that shows an Excel workbook and keeps its sheet, zoom and scroll
 * in step with ExcelSourceMeta values. Init copies the given values into fields, and OnInited
 * opens the downloaded file. The DocumentOpened handler then applies the zoom, selects A1,
 * captures the Excel application, pane and sheet list, reports the sheet count and releases the
 * cross-process mutex; last, it scrolls and activates the saved sheet. The public setters apply a
 * value in the viewer and, on failure, send the previous value back as a source change. On Excel
 * 14 or later, a named mutex lets only one process open its document at a time.
 */
#pragma warning disable 1591
namespace ExcelPlugin.UI {
    using System;

    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using global::ExcelPlugin.Common;
    using Microsoft.Office.Interop.Excel;    
    using Interfaces;
    using Plugins.SourceCreation;

    public class ExcelForm : Plugins.UI.BasePluginForm    
    {        
        private AxEDOfficeLib.AxEDOffice axEDOffice1;
        /// <summary>
        /// Null for Excel below 14. Otherwise it is shared with the process entry point, taken in
        /// OnInited, and released once the document has opened or an error occurs.
        /// </summary>
        private System.Threading.Mutex _excelMutex = null;        
        private Microsoft.Office.Interop.Excel.Application _application = null;
        /// <summary>
        /// Captured in DocumentOpened; the Excel 14+ scroll path uses it, so a scroll before the
        /// document opens fails and is sent back.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Pane _activePane = null;
        /// <summary>
        /// One-based sheet list, filled when the document opens; CurrentList indexes it directly.
        /// </summary>
        private Sheets _sheets;
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExcelForm));
            this.axEDOffice1 = new AxEDOfficeLib.AxEDOffice();
            ((System.ComponentModel.ISupportInitialize)(this.axEDOffice1)).BeginInit();
            this.SuspendLayout();
            // 
            // axEDOffice1
            // 
            this.axEDOffice1.Enabled = true;
            this.axEDOffice1.Location = new System.Drawing.Point(0, 0);
            this.axEDOffice1.Name = "axEDOffice1";
            this.axEDOffice1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axEDOffice1.OcxState")));
            this.axEDOffice1.Size = new System.Drawing.Size(284, 262);
            this.axEDOffice1.TabIndex = 1;
            // 
            // ExcelForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            _controlWrapper.Controls.Add(this.axEDOffice1);
            this.Name = "ExcelForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExcelForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.axEDOffice1)).EndInit();
            this.ResumeLayout(false);
        }
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        // Текущая страница документа
        private int _currentList = 1; 

        // Количество страниц в документе
        private int _listsCount = 0;

        // Текущий масштаб
        private int _currentZoom = 100;

        // Позиция прокутки документа
        private ExcelSourceMeta.ScrollPosition _scrollPosition = new ExcelSourceMeta.ScrollPosition { X = 0, Y = 0 };
        

        
        /// <summary>
        /// Initializes a new instance of the ExcelForm class.
        /// </summary>
        public ExcelForm(System.Threading.Mutex excelMutex)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            
            this._excelMutex = excelMutex;
            

			try
			{
                // The viewer stays hidden until OnInited shows it with the document; the menu bar
                // and toolbars are turned off so only the sheet view is offered.
                this.axEDOffice1.Visible = false;

				this.axEDOffice1.LicenseName = "Example Licensee";
				this.axEDOffice1.LicenseCode = "YOUR-LICENSE-CODE";

                this.axEDOffice1.ShowMenubar(false);
                this.axEDOffice1.Toolbars = false;
            }
            catch (Exception e)
            {
                // Setup failures are only logged, so the form is still built.
                logger.ErrorException("Проблемы при работе с officeviewer.", e);
            }
            catch
            {
                logger.Error("Проблемы COM при работе с officeviewer");
            }			
        }


        /// <summary>
        /// Обработка ошибок
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        protected override void Error(string message, Exception ex)
        {
            base.Error(message, ex);

            // Освободить mutex
            try
            {
                // Releasing here lets processes waiting in OnInited continue after a failure; the
                // empty catch absorbs the throw when this thread does not hold the mutex.
                if (_excelMutex != null)
                {
                    _excelMutex.ReleaseMutex();
                }
            }
            catch
            {
            }
        }

        protected override SourceCreator CreateSourceCreator()
        {
            return new SourceCreation.ExcelSourceCreator();
        }

        /// <summary>
        /// Copies only the values present in the meta into the fields, before base.Init, so missing
        /// ones keep the defaults: sheet 1, zoom 100, count 0 and scroll 0x0.
        /// </summary>
        public override void Init(ISourceMeta source)
        {
            var m = (ExcelSourceMeta)source;
            if (m.CurrentList != null) _currentList = (int)m.CurrentList;
            if (m.CurrentZoom != null) _currentZoom = (int)m.CurrentZoom;
            if (m.ListsCount != null) _listsCount = (int)m.ListsCount;
            if (m.ScrollPosition1 != null) _scrollPosition = m.ScrollPosition1;

            base.Init(source);
        }

        

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        protected override void OnInited(string pathToDownloadedFile)
        {
            try
            {
                var ver = Common.GetExcelVersion();
                // This test matches the one Main uses to create the mutex, and both read the
                // cached version, so the two agree on whether a mutex exists.
                if (ver >= 14)
                {
                    // Ожидать разрешения об открытии документа
                    _excelMutex.WaitOne();
                }
                
                axEDOffice1.Visible = true;
                axEDOffice1.Dock = DockStyle.Fill;
                // The handler is attached before OpenExcel so that it is in place for any open
                // event raised during that call.
                axEDOffice1.DocumentOpened += axEDOffice1_DocumentOpened;
                axEDOffice1.OpenExcel(pathToDownloadedFile);                
            }
            catch (Exception e)
            {
                // Goes through Error, not just the logger, so the mutex is released when opening
                // fails.
                Error("Проблемы при работе с officeviewer.", e);
            }
            catch
            {
                logger.Error("Проблемы COM при работе с officeviewer");
            }
            
            // Runs whether or not opening succeeded.
            base.OnInited(pathToDownloadedFile);

        }

        private void axEDOffice1_DocumentOpened(object sender, EventArgs e)
        {
            // Nothing is applied after an earlier error, and Error has then already released the
            // mutex.
            if (!WasError())
            {
                // Zoom goes through the viewer control alone, so it takes effect even when the
                // Excel object access below fails.
                CurrentZoom = _currentZoom;
                // A sheet without cells, e.g. a chart sheet, has no A1 to select; the sheet count,
                // the mutex release, scroll and sheet below still follow.
                try
                {
                    // The active sheet and its Range are reached by late binding on the runtime
                    // types, with Type.Missing filling Range's optional second cell argument.
                    var app = axEDOffice1.GetApplication();
                    Type appType = app.GetType();
                    var activeSheet = appType.InvokeMember("ActiveSheet", System.Reflection.BindingFlags.GetProperty, null,
                                                      app, null);

                    Type sheetType = activeSheet.GetType();

                    string range = "A1";

                    var oRng = sheetType.InvokeMember("Range", System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
                                               activeSheet, new object[]
                                                                	{
                                                                		range,
                                                                		System.Type.Missing
                                                                	}
                        );

                    sheetType.InvokeMember("Select", System.Reflection.BindingFlags.InvokeMethod, null,
                                    oRng, null);
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error selecting A1 in Excel.", ex);
                }

                try
                {
                    this._application = (Microsoft.Office.Interop.Excel.Application)axEDOffice1.GetApplication();
                    this._activePane = ((_Application)this._application).ActiveWindow.ActivePane;
                    // Get the Sheets collection
                    this._sheets = ((_Application)_application).Worksheets;

                    // Reports the real sheet count and the sheet about to be shown to the other
                    // side; the count is not stored in _listsCount.
                    this.SendSourceChangeCommand(new ExcelSourceMeta
                    {
                        ListsCount = ((_Application)_application).Worksheets.Count,
                        CurrentList = _currentList
                    });


                    // Released once the workbook is open and the application captured, so the next
                    // waiting process may open its document while this one scrolls.
                    try
                    {
                        if (_excelMutex != null)
                        {
                            _excelMutex.ReleaseMutex();
                        }
                    }
                    catch
                    { }

                    // Scroll runs after the pane is captured, because the Excel 14+ branch uses
                    // _activePane. The workbook opens at the top left, so the saved position is
                    // scrolled to from there.
                    var scrollPosition = _scrollPosition;
                    // With the position reset to 0x0, the setter's delta is the whole saved value:
                    // 30x120 scrolls 3 to the right and 12 down.
                    _scrollPosition = new ExcelSourceMeta.ScrollPosition { X = 0, Y = 0 };
                    this.ScrollPosition = scrollPosition;

                    // Sheets are numbered from 1, so a saved 0 becomes the first sheet.
                    if (_currentList == 0) _currentList = 1;
                    this.CurrentList = _currentList;
                }
                catch (Exception ex)
                {
                    // A failure here can leave _sheets or _activePane unset, so later sheet and
                    // scroll changes then fail and are sent back.
                    logger.ErrorException("Error sending Excel meta.", ex);
                }
            }
        }

        /// <summary>
        /// Прокрутка документа
        /// </summary>
        public ExcelSourceMeta.ScrollPosition ScrollPosition
        {
            get
            {
                return _scrollPosition;
            }
            set
            {
                try
                {
                    object horizonScrollLeft = 0;
                    object horizonScrollRight = 0;
                    // Each axis moves by its difference from the last applied position, divided by
                    // 10 with integer truncation. From X 0 to 35 gives 3 to the right, from 35 to
                    // 0 gives 3 to the left, and a difference under 10 scrolls nothing.
                    if (value.X - _scrollPosition.X > 0)
                        horizonScrollRight = (value.X - _scrollPosition.X)/10;
                    else
                        if (value.X - _scrollPosition.X < 0)
                            horizonScrollLeft = (_scrollPosition.X - value.X)/10;

                    object verticalScrollUp = 0;
                    object verticalScrollDown = 0;
                    if (value.Y - _scrollPosition.Y > 0)
                        verticalScrollDown = (value.Y - _scrollPosition.Y)/10;
                    else
                        if (value.Y - _scrollPosition.Y < 0)
                            verticalScrollUp = (_scrollPosition.Y - value.Y)/10;

                    var ver = Common.GetExcelVersion();
                    // Excel 14 or later scrolls the pane captured at open; older versions fetch
                    // the application from the viewer's active document on each call.
                    if (ver >= 14)
                        _activePane.SmallScroll(verticalScrollDown, verticalScrollUp, horizonScrollRight, horizonScrollLeft);
                    else
                    {
                        var doc = axEDOffice1.ActiveDocument();
                        Type docType = doc.GetType();                        

                        var application = (Microsoft.Office.Interop.Excel.Application)docType.InvokeMember("Application", System.Reflection.BindingFlags.GetProperty, null,
                                                  doc, null);
                        application.ActiveWindow.ActivePane.SmallScroll(verticalScrollDown, verticalScrollUp, horizonScrollRight, horizonScrollLeft);
                    }               

                    // The new position is stored only after the scroll call returns, and it is
                    // stored even when the delta rounded to zero.
                    _scrollPosition = value;
                }
                catch (Exception ex)
                {
                    // On failure the last applied position is sent back, so the other side matches
                    // what is shown.
                    this.SendSourceChangeCommand(new ExcelSourceMeta {ScrollPosition1 = _scrollPosition});                    
                    logger.ErrorException("Error while Scrolling Excel.", ex);
                    
                }
            }
        }

        /// <summary>
        /// Текущая страница документа
        /// </summary>
        public int CurrentList
        {
            get
            {                
                return _currentList;
            }
            // The number is kept only after the viewer has shown that sheet; on failure the
            // previous value is sent back.
            set
            {
                // _sheets is one-based and null until the document opens, so an earlier call, or a
                // number outside 1 to the sheet count, ends in the catch.
                try
                {
                    ((_Worksheet)_sheets[value]).Activate();
                    _currentList = value;
                }
                catch (Exception ex)
                {
                    this.SendSourceChangeCommand(new ExcelSourceMeta {CurrentList = _currentList});
                    logger.ErrorException("Error while changing current Excel sheet.", ex);
                }
            }
        }

        /// <summary>
        /// Текущий масштаб
        /// </summary>
        public int CurrentZoom
        {
            get
            {                
                return _currentZoom;
            }
            set
            {
                try
                {
                    // _currentZoom changes only when the viewer accepted the value.
                    axEDOffice1.ViewZoomTo(-1, value);
                    _currentZoom = value;
                }
                catch (Exception ex)
                {
                    // Sending the old zoom back is guarded, so a failure there neither escapes the
                    // setter nor skips the log line.
                    try
                    {
                        this.SendSourceChangeCommand(new ExcelSourceMeta {CurrentZoom = _currentZoom});   
                    }
                    catch
                    {
                        
                    }
                    
                    logger.ErrorException("Error while changing current Excel document zoom.", ex);

                    
                }
            }
        }

        /// <summary>
        /// Количество страниц в документе
        /// </summary>
        public int ListsCount
        {
            // Set only through Init; the count read when the document opens is sent out but not
            // kept here.
            get
            {                
                return _listsCount;
            }            
        }
        /// <summary>
        /// Событие при закрытии формы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExcelForm_FormClosing(object sender, FormClosingEventArgs e)
        {            
            try
            {
                // Closes the document in the viewer as the form closes, then clears the field.
                axEDOffice1.CloseDoc(false);               
                axEDOffice1 = null;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Проблемы при работе с officeviewer.", ex);
            }
            catch
            {
                logger.Error("Проблемы COM при работе с officeviewer");
            }
        }
    }
}
#pragma warning restore 1591
